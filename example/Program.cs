// Does the document host's part, which is not available here: with a PDF path it shows the
// plug-in's dialog for that PDF, without one the host's about window with the plug-in's AboutCtrl.
using System;
using System.Reflection;
using System.Windows.Forms;
using AskForMetadata;

static class Program
{
	[STAThread]
	static void Main(string[] args)
	{
		if (args.Length > 0)
		{
			Application.Run(new AskForMetadataForm(args[0]));
			return;
		}
		Assembly plugin = typeof(AboutCtrl).Assembly;
		AboutCtrl about = new AboutCtrl();
		about.ApplicationTitle = ((AssemblyTitleAttribute)Attribute.GetCustomAttribute(plugin, typeof(AssemblyTitleAttribute))).Title;
		about.ApplicationVersion = plugin.GetName().Version.ToString();
		Form host = new Form();
		host.Text = "About";
		host.ClientSize = about.Size;
		host.Controls.Add(about);
		Application.Run(host);
	}
}
