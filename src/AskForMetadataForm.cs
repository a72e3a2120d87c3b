/*
 * A dialog that collects patient and finding data for one PDF and stores it inside that PDF. The
 * constructor reads the classification list and the last window position from a per-user registry
 * key, and OnMove keeps that position updated. The text-change handlers call EnableOK, so OK is
 * enabled only for complete input with a valid date. On OK, the form builds XML with GetXml and
 * embeds it as a temporary file, replacing earlier entries. It then saves through SaveWithPsw and
 * writes a trigger file beside the PDF.
 */
using System;
using System.IO;
using System.Xml;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using GdPicture10;
using Microsoft.Win32;

namespace AskForMetadata
{
	/// <summary>
	/// Summary description for AskForMetadata.
	/// </summary>
	public class AskForMetadataForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.GroupBox groupBoxPatient;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.TextBox textBoxVorname;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TextBox textBoxName;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.GroupBox groupBoxBefund;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.TextBox textBoxBeschr;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.ComboBox comboBoxClassif;
		private System.Windows.Forms.Button buttonCancel;
		private System.Windows.Forms.Button buttonOK;
		private EditDate editDate;
		/// <summary>
		/// Per-user registry key opened in the constructor. It is read for classifications,
		/// position and StandortID, and written by OnMove.
		/// </summary>
		private Microsoft.Win32.RegistryKey appReg = null;
		private string pdfPath = "";
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		public AskForMetadataForm(string path)
		{
			// 
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			appReg = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\MAY Computer\AskForMetadata");
			// When the value is missing, the list falls back to one built-in entry, so the combo
			// box normally has an item to preselect.
			string[] items = (string[])appReg.GetValue("Classification strings", new string[] {"Arztbrief"});
			int i;
			for (i = 0; i < items.Length; i++)
			{
				comboBoxClassif.Items.Add(items[i]);
			}
			if (comboBoxClassif.Items.Count> 0) comboBoxClassif.SelectedIndex = 0;
			pdfPath = path;
			// find out last position
			int lastX, lastY;
			// -12345 marks a position that was never saved; in that case the form goes to the
			// bottom-right corner of the working area.
			lastX = (int) appReg.GetValue("Last position X", -12345);
			lastY = (int) appReg.GetValue("Last position Y", -12345);
			StartPosition = FormStartPosition.Manual;
			Rectangle workingArea = Screen.GetWorkingArea(this);
			if (lastX == -12345 || lastY == -12345)
			{
				lastX = workingArea.Right - this.RestoreBounds.Width;
				lastY = workingArea.Bottom - this.RestoreBounds.Height;
			}
			// Clamps right and bottom first, then left and top, so a form larger than the area
			// ends aligned to its top-left corner. Example: area 0..1280 wide, form 400 wide,
			// saved X 1000 gives 1000+400 > 1280, so X becomes 880.
			if (lastX + this.RestoreBounds.Width > workingArea.Right)
			{
				lastX = workingArea.Right - this.RestoreBounds.Width;
			}
			if (lastY + this.RestoreBounds.Height > workingArea.Bottom) lastY = workingArea.Bottom - this.RestoreBounds.Height;
			if (lastX < workingArea.Left)
			{
				lastX = workingArea.Left;
			}
			if (lastY < workingArea.Top)
			{
				lastY = workingArea.Top;
			}
			this.Location = new Point(lastX, lastY);
		}

		protected override void OnMove(System.EventArgs e)
		{
			base.OnMove(e);
			// Saves only in the normal window state, and only for positions no more than one form
			// size outside the working area, so the next constructor starts from the last accepted
			// spot.
			if (appReg != null && WindowState == FormWindowState.Normal)
			{
				Rectangle workingArea = Screen.GetWorkingArea(this);
				if (Location.X > -this.Width && Location.X < workingArea.Width + this.Width
					&& Location.Y > -this.Height && Location.Y < workingArea.Height + this.Height)
				{
					appReg.SetValue("Last position X", Location.X);
					appReg.SetValue("Last position Y", Location.Y);
				}
			}
		}

		protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
		{
			// Each channel is two thirds back color and one third white; for example, R=240 gives
			// (480+255)/3 = 245. The gradient therefore runs from a lighter tint at the top-left
			// to the back color at the bottom-right.
			Color lightColor = Color.FromArgb((2 * BackColor.R + 255) / 3, (2 * BackColor.G + 255) / 3, (2 * BackColor.B + 255) / 3);
			using (System.Drawing.Drawing2D.LinearGradientBrush brush = new System.Drawing.Drawing2D.LinearGradientBrush(this.ClientRectangle,
				lightColor, BackColor, System.Drawing.Drawing2D.LinearGradientMode.ForwardDiagonal))
			{
				e.Graphics.FillRectangle(brush, this.ClientRectangle);
			}
		}

		private void buttonCancel_Click(object sender, System.EventArgs e)
		{
			Close();
		}

		private string GetXml()
		{
			// Builds Dokument with a Patient element (Name, Vorname, Geburtsdatum) and a Befund
			// element. Befund holds the classification, description, StandortID from the registry
			// (empty if absent), machine name, user name, and creation date and time taken from
			// one DateTime.Now reading.
			XmlDocument doc = new XmlDocument();
			XmlElement root = doc.CreateElement("Dokument");
			XmlElement patient = doc.CreateElement("Patient");
			XmlElement nameEl = doc.CreateElement("Name");
			nameEl.InnerText = textBoxName.Text;
			XmlElement vornameEl = doc.CreateElement("Vorname");
			vornameEl.InnerText = textBoxVorname.Text;
			XmlElement geb = doc.CreateElement("Geburtsdatum");
			geb.InnerText = editDate.Text;
			XmlElement befund = doc.CreateElement("Befund");
			XmlElement klassif = doc.CreateElement("Klassifikation");
			klassif.InnerText = comboBoxClassif.Text;
			XmlElement beschr = doc.CreateElement("Beschreibung");
			beschr.InnerText = textBoxBeschr.Text;
			XmlElement orgId = doc.CreateElement("StandortID");
			orgId.InnerText = (string) appReg.GetValue("StandortID", "");
			XmlElement wsName = doc.CreateElement("WSName");
			wsName.InnerText = Environment.MachineName;
			XmlElement userName = doc.CreateElement("UserName");
			userName.InnerText = Environment.UserName;
			DateTime now = DateTime.Now;
			XmlElement erstDatum = doc.CreateElement("ErstellungsDatum");
			erstDatum.InnerText = now.ToString("dd.MM.yyyy");
			XmlElement erstZeit = doc.CreateElement("ErstellungsZeit");
			erstZeit.InnerText = now.ToString("HH:mm:ss");

			befund.AppendChild(klassif);
			befund.AppendChild(beschr);
			befund.AppendChild(orgId);
			befund.AppendChild(wsName);
			befund.AppendChild(userName);
			befund.AppendChild(erstDatum);
			befund.AppendChild(erstZeit);

			patient.AppendChild(nameEl);
			patient.AppendChild(vornameEl);
			patient.AppendChild(geb);

			root.AppendChild(patient);
			root.AppendChild(befund);

			doc.AppendChild(root);
			return doc.OuterXml;
		}

		/// <summary>
		/// Returns the save's status; a save that throws leaves WrongState.
		/// </summary>
		private GdPictureStatus SaveWithPsw(string pdfPath, GdPicturePDF pdf)
		{
			// Reads the permission flags of the loaded document, so the save with 128-bit RC4
			// encryption keeps the same rights.
			bool allowPrinting = pdf.GetRight(PdfRight.PdfRightCanPrint);
			bool allowCopy = pdf.GetRight(PdfRight.PdfRightCanCopy);
			bool allowMod = pdf.GetRight(PdfRight.PdfRightCanModify);
			bool allowAnnotation = pdf.GetRight(PdfRight.PdfRightCanAddNotes);
			bool allowForms = pdf.GetRight(PdfRight.PdfRightCanFillFields);
			bool allowExtract = pdf.GetRight(PdfRight.PdfRightCanCopyAccess);
			bool allowAssemble = pdf.GetRight(PdfRight.PdfRightCanAssemble);
			bool allowPrintHQ = pdf.GetRight(PdfRight.PdfRightCanPrintFull);
			GdPictureStatus rv = GdPictureStatus.WrongState;
			try
			{
				rv = pdf.SaveToFile(pdfPath, PdfEncryption.PdfEncryption128BitRC4, "PDF_PASSWORD_PLACEHOLDER", "",
					allowPrinting, allowCopy, allowMod, allowAnnotation,
					allowForms, allowExtract, allowAssemble, allowPrintHQ);
			}
			catch
			{
			}
			return rv;
		}

		private void buttonOK_Click(object sender, System.EventArgs e)
		{
			GdPicture10.LicenseManager lic = new GdPicture10.LicenseManager();
			lic.RegisterKEY("LICENSE_KEY_PLACEHOLDER_1");
			lic.RegisterKEY("LICENSE_KEY_PLACEHOLDER_2");
			lic.RegisterKEY("LICENSE_KEY_PLACEHOLDER_3");

			GdPicturePDF pdf = new GdPicturePDF();
			GdPictureStatus stat = pdf.LoadFromFile(pdfPath, true);
			// If the PDF fails to load, nothing is written and the form simply closes without a
			// message.
			if (stat == GdPictureStatus.OK)
			{
				string xmlStr = GetXml();
				int count = pdf.GetEmbeddedFileCount();
				int i;
				// Walks backwards so that deleting an entry does not shift the indexes still to be
				// visited. An entry is removed when its name or description matches one of the
				// plugin's values, ignoring case, before the new XML is embedded.
				for (i = count - 1; i >= 0; i--)
				{
					string name = pdf.GetEmbeddedFileName(i);
					string descr = pdf.GetEmbeddedFileDescription(i);
					if (name.ToUpper() == "ASKFORMETADATA" || descr.ToUpper() == "ASK FOR METADATA PLUGIN")
					{
						pdf.DeleteEmbeddedFile(i);
					}
				}

				// The temporary XML is named after the PDF, e.g. scan.pdf gives scan.xml in the
				// temp folder; an existing file of that name is replaced.
				string path = System.IO.Path.GetTempPath() + System.IO.Path.GetFileNameWithoutExtension(pdfPath) + ".xml";
				try
				{
					if (System.IO.File.Exists(path)) System.IO.File.Delete(path);
					StreamWriter sw;
					sw = new StreamWriter(path);
					sw.WriteLine(xmlStr);
					sw.Close();
					if (System.IO.File.Exists(path))
					{
						pdf.EmbedFile(path, "Ask for Metadata Plugin", "Ask for Metadata Plugin");
					}
					// The PDF is saved and closed before the trigger file is written, so an
					// existing .sem file follows a finished save. A failed save writes none.
					GdPictureStatus saved = SaveWithPsw(pdfPath, pdf);
					if (saved != GdPictureStatus.OK) throw new IOException("Das PDF konnte nicht gespeichert werden: " + saved);
					pdf.CloseDocument();
					System.IO.File.Delete(path);
					// Replaces the last three characters of the path, so it assumes a three-letter
					// extension: scan.pdf becomes scan.sem.
					string semPath = pdfPath.Substring(0, pdfPath.Length - 3) + "sem";
					if (System.IO.File.Exists(semPath)) System.IO.File.Delete(semPath);
					sw = new StreamWriter(semPath);
					sw.WriteLine("Ask for metadata trigger.");
					sw.Close();
				}
				catch (Exception ex)
				{
					// Any failure while embedding, saving or writing the trigger closes the
					// document, removes the temporary XML and shows the message. The form closes
					// afterwards either way.
					pdf.CloseDocument();
					if (System.IO.File.Exists(path)) System.IO.File.Delete(path);
					MessageBox.Show(ex.Message);
				}
			}
			Close();
		}

		private void EnableOK()
		{
			// OK requires a non-blank name, first name, description and classification, plus a
			// date in exactly dd.MM.yyyy form. The date is checked even after a text field fails;
			// "1.2.2020" fails while "01.02.2020" passes.
			bool yes = true;
			if (textBoxName.Text.Trim().Length == 0)
			{
				yes = false;
			}
			else if (textBoxVorname.Text.Trim().Length == 0)
			{
				yes = false;
			}
			else if (textBoxBeschr.Text.Trim().Length == 0)
			{
				yes = false;
			}
			else if (comboBoxClassif.Text.Trim().Length == 0)
			{
				yes = false;
			}
			try
			{
				DateTime.ParseExact(editDate.Text, "dd.MM.yyyy", null);
			}
			catch
			{
				yes = false;
			}
			buttonOK.Enabled = yes;

		}
		private void textBoxName_TextChanged(object sender, System.EventArgs e)
		{
			EnableOK();
		}

		private void textBoxVorname_TextChanged(object sender, System.EventArgs e)
		{
			EnableOK();
		}

		private void textBoxBeschr_TextChanged(object sender, System.EventArgs e)
		{
			EnableOK();
		}

		private void comboBoxClassif_TextChanged(object sender, System.EventArgs e)
		{
			EnableOK();
		}

		private void editDate_TextChanged(object sender, System.EventArgs e)
		{
			EnableOK();
		}
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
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

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AskForMetadataForm));
			this.groupBoxPatient = new System.Windows.Forms.GroupBox();
			this.editDate = new EditDate();
			this.label3 = new System.Windows.Forms.Label();
			this.textBoxVorname = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.textBoxName = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.groupBoxBefund = new System.Windows.Forms.GroupBox();
			this.textBoxBeschr = new System.Windows.Forms.TextBox();
			this.label5 = new System.Windows.Forms.Label();
			this.comboBoxClassif = new System.Windows.Forms.ComboBox();
			this.label4 = new System.Windows.Forms.Label();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.buttonOK = new System.Windows.Forms.Button();
			this.groupBoxPatient.SuspendLayout();
			this.groupBoxBefund.SuspendLayout();
			this.SuspendLayout();
			// 
			// groupBoxPatient
			// 
			this.groupBoxPatient.BackColor = System.Drawing.Color.Transparent;
			this.groupBoxPatient.Controls.Add(this.editDate);
			this.groupBoxPatient.Controls.Add(this.label3);
			this.groupBoxPatient.Controls.Add(this.textBoxVorname);
			this.groupBoxPatient.Controls.Add(this.label2);
			this.groupBoxPatient.Controls.Add(this.textBoxName);
			this.groupBoxPatient.Controls.Add(this.label1);
			resources.ApplyResources(this.groupBoxPatient, "groupBoxPatient");
			this.groupBoxPatient.Name = "groupBoxPatient";
			this.groupBoxPatient.TabStop = false;
			// 
			// editDate
			// 
			resources.ApplyResources(this.editDate, "editDate");
			this.editDate.Name = "editDate";
			this.editDate.TextChanged += new System.EventHandler(this.editDate_TextChanged);
			// 
			// label3
			// 
			resources.ApplyResources(this.label3, "label3");
			this.label3.BackColor = System.Drawing.Color.Transparent;
			this.label3.Name = "label3";
			// 
			// textBoxVorname
			// 
			resources.ApplyResources(this.textBoxVorname, "textBoxVorname");
			this.textBoxVorname.Name = "textBoxVorname";
			this.textBoxVorname.TextChanged += new System.EventHandler(this.textBoxVorname_TextChanged);
			// 
			// label2
			// 
			resources.ApplyResources(this.label2, "label2");
			this.label2.BackColor = System.Drawing.Color.Transparent;
			this.label2.Name = "label2";
			// 
			// textBoxName
			// 
			resources.ApplyResources(this.textBoxName, "textBoxName");
			this.textBoxName.Name = "textBoxName";
			this.textBoxName.TextChanged += new System.EventHandler(this.textBoxName_TextChanged);
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.BackColor = System.Drawing.Color.Transparent;
			this.label1.Name = "label1";
			// 
			// groupBoxBefund
			// 
			this.groupBoxBefund.BackColor = System.Drawing.Color.Transparent;
			this.groupBoxBefund.Controls.Add(this.textBoxBeschr);
			this.groupBoxBefund.Controls.Add(this.label5);
			this.groupBoxBefund.Controls.Add(this.comboBoxClassif);
			this.groupBoxBefund.Controls.Add(this.label4);
			resources.ApplyResources(this.groupBoxBefund, "groupBoxBefund");
			this.groupBoxBefund.Name = "groupBoxBefund";
			this.groupBoxBefund.TabStop = false;
			// 
			// textBoxBeschr
			// 
			resources.ApplyResources(this.textBoxBeschr, "textBoxBeschr");
			this.textBoxBeschr.Name = "textBoxBeschr";
			this.textBoxBeschr.TextChanged += new System.EventHandler(this.textBoxBeschr_TextChanged);
			// 
			// label5
			// 
			resources.ApplyResources(this.label5, "label5");
			this.label5.BackColor = System.Drawing.Color.Transparent;
			this.label5.Name = "label5";
			// 
			// comboBoxClassif
			// 
			this.comboBoxClassif.FormattingEnabled = true;
			resources.ApplyResources(this.comboBoxClassif, "comboBoxClassif");
			this.comboBoxClassif.Name = "comboBoxClassif";
			this.comboBoxClassif.TextChanged += new System.EventHandler(this.comboBoxClassif_TextChanged);
			// 
			// label4
			// 
			resources.ApplyResources(this.label4, "label4");
			this.label4.BackColor = System.Drawing.Color.Transparent;
			this.label4.Name = "label4";
			// 
			// buttonCancel
			// 
			this.buttonCancel.BackColor = System.Drawing.Color.Transparent;
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			resources.ApplyResources(this.buttonCancel, "buttonCancel");
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.UseVisualStyleBackColor = false;
			this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
			// 
			// buttonOK
			// 
			this.buttonOK.BackColor = System.Drawing.Color.Transparent;
			resources.ApplyResources(this.buttonOK, "buttonOK");
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.UseVisualStyleBackColor = false;
			this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
			// 
			// AskForMetadataForm
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.buttonOK);
			this.Controls.Add(this.groupBoxBefund);
			this.Controls.Add(this.groupBoxPatient);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "AskForMetadataForm";
			this.ShowInTaskbar = false;
			this.TopMost = true;
			this.groupBoxPatient.ResumeLayout(false);
			this.groupBoxPatient.PerformLayout();
			this.groupBoxBefund.ResumeLayout(false);
			this.groupBoxBefund.PerformLayout();
			this.ResumeLayout(false);
		}
		#endregion
	}
	
	/// <summary>
	/// Text box for dates in dd.MM.yyyy form that filters and reshapes key presses. Control
	/// characters and space pass through untouched.
	/// </summary>
	class EditDate : TextBox
	{
		protected override void OnKeyPress(KeyPressEventArgs e)
		{
			if (e.KeyChar > ' ')
			{
				if (e.KeyChar != '.' && (e.KeyChar < '0' || e.KeyChar > '9'))
				{
					e.Handled = true;
				}
				else if (this.Text.Length > 9)
				{
					// Ten characters fill dd.MM.yyyy, so further digits and dots are dropped.
					e.Handled = true;
				}
				else
				{
					string left, right;
					left = this.Text.Substring(0, this.SelectionStart);
					right = "";
					if (this.Text.Length > this.SelectionStart)
					{
						right = this.Text.Substring(this.SelectionStart);
					}

					// A digit typed right after the day or month gets the separator inserted
					// first, e.g. "12" plus 3 becomes "12.3", and the caret moves to the end.
					if ((left.Length == 2 || left.Length == 5) && e.KeyChar != '.')
					{
						this.Text = left + "." + e.KeyChar + right;
						this.Select(this.Text.Length, 0);
						e.Handled = true;
					}

					// A dot after a single day or month digit pads that digit with a zero: "5"
					// plus a dot becomes "05." with the caret after the dot. If that digit is 0,
					// the dot is dropped instead. A dot is kept as typed only after two or five
					// characters and is dropped everywhere else.
					if (e.KeyChar == '.')
					{
						if (left.Length == 1 || left.Length == 4)
						{
							if (this.Text[left.Length - 1] > '0')
							{
								this.Text = left.Substring(0, left.Length - 1) + '0' + left[left.Length - 1] + '.' + right;
								this.Select(left.Length + 2, 0);
							}
							e.Handled = true;
						}
						else if (left.Length != 2 && left.Length != 5)
						{
							e.Handled = true;
						}
					}
				}
			}
		}
	}
}
