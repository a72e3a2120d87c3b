/*
 * A user control that shows an application title and version beside a logo image, plus two links:
 * one to a web address and one to a mail address. The ApplicationTitle and ApplicationVersion
 * setters store their value and call SetLabels at once. The Load handler calls SetLabels again, so
 * the labels always match the stored fields. Each link handler passes its label text to the shell
 * and reports any failure in a message box.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using GdPicture10;
using Microsoft.Win32;

namespace AskForMetadata
{
	/// <summary>
	/// Summary description for AboutCtrl.
	/// </summary>
	public class AboutCtrl : System.Windows.Forms.UserControl
	{
		private System.Windows.Forms.PictureBox pbLogo;
		private System.Windows.Forms.LinkLabel lkMay;
		private System.Windows.Forms.LinkLabel lkAt;
		private System.Windows.Forms.Label label15;
		private System.Windows.Forms.Label lAppVersion;
		private System.Windows.Forms.Label lAppNameV;
		private System.Windows.Forms.PictureBox pictBox;
		private System.Windows.Forms.LinkLabel LLMay;
		private System.Windows.Forms.LinkLabel LLPrinter;
		private System.Windows.Forms.Label LAppTitle;
		private System.Windows.Forms.Label LAppVers;
		private string applicationTitle = "";
		private string applicationVersion = "";
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		public AboutCtrl()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

		/// <summary>
		/// Copies both fields into the visible labels. Null becomes empty, and empty text is shown
		/// as a single space. The version gets a prefix, so "1.2" shows as "v. 1.2".
		/// </summary>
		private void SetLabels()
		{
			if (applicationTitle == null) applicationTitle = "";
			if (applicationVersion == null) applicationVersion = "";
			if (applicationTitle.Length > 0)
			{
				LAppTitle.Text = applicationTitle;
			}
			else
			{
				LAppTitle.Text = " ";
			}
			if (applicationVersion.Length > 0)
			{
				LAppVers.Text = "v. " + applicationVersion;
			}
			else
			{
				LAppVers.Text = " ";
			}
		}

		public string ApplicationTitle
		{
			get {return applicationTitle;}
			set 
			{
				applicationTitle = value;
				SetLabels();
			}
		}

		public string ApplicationVersion
		{
			get {return applicationVersion;}
			set 
			{
				applicationVersion = value;
				SetLabels();
			}
		}

		private void LLPrinter_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			try
			{
				if (LLPrinter.Text.ToLower().IndexOf("http://") < 0)
				{
					System.Diagnostics.Process.Start("http://" + LLPrinter.Text);
				}
				else
				{
					System.Diagnostics.Process.Start(LLPrinter.Text);
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(new ForeWnd(), ex.Message, Properties.Resources.pluginTitle);
			}
		}

		private void LLMay_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			try
			{
				// Same pattern as the web link: the mail text is prefixed unless it already
				// contains the prefix.
				if (LLMay.Text.ToLower().IndexOf("mailto: ") < 0)
				{
					System.Diagnostics.Process.Start("mailto: " + LLMay.Text);
				}
				else
				{
					System.Diagnostics.Process.Start(LLMay.Text);
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(new ForeWnd(), ex.Message, Properties.Resources.pluginTitle);
			}
		}

		private void AboutCtrl_Load(object sender, System.EventArgs e)
		{
			// Because this runs on load, the designer texts of the title and version labels are
			// replaced even when neither property was set, leaving both as a single space.
			SetLabels();
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.pbLogo = new System.Windows.Forms.PictureBox();
            this.lkMay = new System.Windows.Forms.LinkLabel();
            this.lkAt = new System.Windows.Forms.LinkLabel();
            this.label15 = new System.Windows.Forms.Label();
            this.lAppVersion = new System.Windows.Forms.Label();
            this.lAppNameV = new System.Windows.Forms.Label();
            this.pictBox = new System.Windows.Forms.PictureBox();
            this.LLMay = new System.Windows.Forms.LinkLabel();
            this.LLPrinter = new System.Windows.Forms.LinkLabel();
            this.LAppTitle = new System.Windows.Forms.Label();
            this.LAppVers = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.pbLogo)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictBox)).BeginInit();
            this.SuspendLayout();
            // 
            // pbLogo
            // 
            this.pbLogo.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.pbLogo.Location = new System.Drawing.Point(21, 17);
            this.pbLogo.Margin = new System.Windows.Forms.Padding(4);
            this.pbLogo.Name = "pbLogo";
            this.pbLogo.Size = new System.Drawing.Size(100, 98);
            this.pbLogo.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pbLogo.TabIndex = 9;
            this.pbLogo.TabStop = false;
            // 
            // lkMay
            // 
            this.lkMay.AutoSize = true;
            this.lkMay.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F);
            this.lkMay.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.lkMay.Location = new System.Drawing.Point(384, 84);
            this.lkMay.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lkMay.Name = "lkMay";
            this.lkMay.Size = new System.Drawing.Size(137, 24);
            this.lkMay.TabIndex = 10;
            this.lkMay.TabStop = true;
            this.lkMay.Text = "www.northwind.example";
            // 
            // lkAt
            // 
            this.lkAt.AutoSize = true;
            this.lkAt.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F);
            this.lkAt.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.lkAt.Location = new System.Drawing.Point(140, 50);
            this.lkAt.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lkAt.Name = "lkAt";
            this.lkAt.Size = new System.Drawing.Size(155, 24);
            this.lkAt.TabIndex = 7;
            this.lkAt.TabStop = true;
            this.lkAt.Text = "www.docsoft.example";
            // 
            // label15
            // 
            this.label15.AutoSize = true;
            this.label15.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F);
            this.label15.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.label15.Location = new System.Drawing.Point(140, 86);
            this.label15.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label15.Name = "label15";
            this.label15.Size = new System.Drawing.Size(225, 20);
            this.label15.TabIndex = 8;
            this.label15.Text = "(c) by Northwind Systems";
            // 
            // lAppVersion
            // 
            this.lAppVersion.AutoSize = true;
            this.lAppVersion.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold);
            this.lAppVersion.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.lAppVersion.Location = new System.Drawing.Point(226, 17);
            this.lAppVersion.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lAppVersion.Name = "lAppVersion";
            this.lAppVersion.Size = new System.Drawing.Size(73, 20);
            this.lAppVersion.TabIndex = 6;
            this.lAppVersion.Text = "Version";
            // 
            // lAppNameV
            // 
            this.lAppNameV.AutoSize = true;
            this.lAppNameV.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold);
            this.lAppNameV.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.lAppNameV.Location = new System.Drawing.Point(140, 17);
            this.lAppNameV.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lAppNameV.Name = "lAppNameV";
            this.lAppNameV.Size = new System.Drawing.Size(78, 20);
            this.lAppNameV.TabIndex = 6;
            this.lAppNameV.Text = "AppTitle";
            // 
            // pictBox
            // 
            this.pictBox.Image = global::AskForMetadata.Properties.Resources.logo_edoc;
            this.pictBox.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.pictBox.Location = new System.Drawing.Point(0, 3);
            this.pictBox.Name = "pictBox";
            this.pictBox.Size = new System.Drawing.Size(75, 80);
            this.pictBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pictBox.TabIndex = 14;
            this.pictBox.TabStop = false;
            // 
            // LLMay
            // 
            this.LLMay.AutoSize = true;
            this.LLMay.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F);
            this.LLMay.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.LLMay.Location = new System.Drawing.Point(89, 81);
            this.LLMay.Name = "LLMay";
            this.LLMay.Size = new System.Drawing.Size(119, 18);
            this.LLMay.TabIndex = 15;
            this.LLMay.TabStop = true;
            this.LLMay.Text = "support@northwind.example";
            this.LLMay.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.LLMay_LinkClicked);
            // 
            // LLPrinter
            // 
            this.LLPrinter.AutoSize = true;
            this.LLPrinter.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F);
            this.LLPrinter.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.LLPrinter.Location = new System.Drawing.Point(89, 55);
            this.LLPrinter.Name = "LLPrinter";
            this.LLPrinter.Size = new System.Drawing.Size(122, 18);
            this.LLPrinter.TabIndex = 12;
            this.LLPrinter.TabStop = true;
            this.LLPrinter.Text = "www.docsoft.example";
            this.LLPrinter.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.LLPrinter_LinkClicked);
            // 
            // LAppTitle
            // 
            this.LAppTitle.AutoSize = true;
            this.LAppTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold);
            this.LAppTitle.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.LAppTitle.Location = new System.Drawing.Point(89, 3);
            this.LAppTitle.Name = "LAppTitle";
            this.LAppTitle.Size = new System.Drawing.Size(210, 16);
            this.LAppTitle.TabIndex = 11;
            this.LAppTitle.Text = "eDoc Plugin AskForMetadata";
            // 
            // LAppVers
            // 
            this.LAppVers.AutoSize = true;
            this.LAppVers.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold);
            this.LAppVers.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.LAppVers.Location = new System.Drawing.Point(89, 29);
            this.LAppVers.Name = "LAppVers";
            this.LAppVers.Size = new System.Drawing.Size(61, 16);
            this.LAppVers.TabIndex = 16;
            this.LAppVers.Text = "Version";
            // 
            // AboutCtrl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.LAppVers);
            this.Controls.Add(this.pictBox);
            this.Controls.Add(this.LLMay);
            this.Controls.Add(this.LLPrinter);
            this.Controls.Add(this.LAppTitle);
            this.Margin = new System.Windows.Forms.Padding(2);
            this.Name = "AboutCtrl";
            this.Size = new System.Drawing.Size(420, 125);
            this.Load += new System.EventHandler(this.AboutCtrl_Load);
            ((System.ComponentModel.ISupportInitialize)(this.pbLogo)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictBox)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

		}
		#endregion
	}
}
