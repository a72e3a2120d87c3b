using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using AskForMetadata;
using Microsoft.Win32;
using PdfSharp.Pdf;
using PdfSharp.Pdf.Advanced;
using PdfSharp.Pdf.IO;
using Xunit;

// The forms share one registry key, so no two tests run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class AskForMetadataFormTests : IDisposable
{
	const string KeyPath = @"SOFTWARE\MAY Computer\AskForMetadata";
	readonly RegistryKey key = Registry.CurrentUser.CreateSubKey(KeyPath);
	readonly Dictionary<string, object> saved = new Dictionary<string, object>();
	readonly string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

	public AskForMetadataFormTests()
	{
		// Every value already under the key is kept here so that Dispose can put it back after a
		// test sets or deletes values.
		foreach (string name in key.GetValueNames()) saved[name] = key.GetValue(name);
		Directory.CreateDirectory(dir);
	}

	public void Dispose()
	{
		// All values go first, so values a test added do not survive; then the saved ones are
		// written back.
		foreach (string name in key.GetValueNames()) key.DeleteValue(name);
		foreach (KeyValuePair<string, object> value in saved) key.SetValue(value.Key, value.Value);
		Directory.Delete(dir, true);
	}

	static T Field<T>(Form form, string name) where T : Control
	{
		// Searches nested controls too; a missing name fails with an index exception, not a null.
		return (T)form.Controls.Find(name, true)[0];
	}

	static void Fill(Form form, string name, string vorname, string date, string beschr)
	{
		Field<TextBox>(form, "textBoxName").Text = name;
		Field<TextBox>(form, "textBoxVorname").Text = vorname;
		Field<TextBox>(form, "editDate").Text = date;
		Field<TextBox>(form, "textBoxBeschr").Text = beschr;
	}

	/// <summary>A one-page PDF; each entry of embeds is name tree key, file name and description.</summary>
	string MakePdf(params string[][] embeds)
	{
		string path = Path.Combine(dir, "printed.pdf");
		PdfDocument doc = new PdfDocument();
		doc.AddPage();
		PdfArray names = new PdfArray(doc);
		foreach (string[] embed in embeds)
		{
			PdfFileSpecification spec = new PdfFileSpecification(doc, new PdfEmbeddedFileStream(doc, new MemoryStream(new byte[] {1})), embed[1]);
			spec.Elements.SetString("/Desc", embed[2]);
			doc.Internals.AddObject(spec);
			// The name tree array alternates key string and file specification reference; Embeds
			// reads back only the odd positions.
			names.Elements.Add(new PdfString(embed[0]));
			names.Elements.Add(spec.Reference);
		}
		PdfDictionary files = new PdfDictionary(doc);
		files.Elements["/Names"] = names;
		PdfDictionary tree = new PdfDictionary(doc);
		tree.Elements["/EmbeddedFiles"] = files;
		doc.Internals.Catalog.Elements["/Names"] = tree;
		doc.Save(path);
		return path;
	}

	static void ClickOK(string path)
	{
		AskForMetadataForm form = new AskForMetadataForm(path);
		form.Show();
		Fill(form, "Muster", "Erika", "07.03.1985", "Röntgen Thorax");
		Field<Button>(form, "buttonOK").PerformClick();
		Assert.True(form.IsDisposed);
	}

	/// <summary>The file specifications that the tagged PDF embeds, opened with the plug-in's password.</summary>
	static List<PdfDictionary> Embeds(string path)
	{
		List<PdfDictionary> specs = new List<PdfDictionary>();
		PdfDocument doc = PdfReader.Open(path, "PDF_PASSWORD_PLACEHOLDER", PdfDocumentOpenMode.Import);
		PdfArray names = doc.Internals.Catalog.Elements.GetDictionary("/Names").Elements.GetDictionary("/EmbeddedFiles").Elements.GetArray("/Names");
		for (int i = 1; i < names.Elements.Count; i += 2) specs.Add(names.Elements.GetDictionary(i));
		return specs;
	}

	[Fact]
	public void OkEmbedsXmlSavesEncryptedAndWritesTrigger()
	{
		key.SetValue("StandortID", "Praxis 7");
		string path = MakePdf();
		ClickOK(path);

		// Opening without the password must fail, which shows the saved file is encrypted.
		Assert.Throws<PdfReaderException>(() => PdfReader.Open(path, PdfDocumentOpenMode.Import));
		PdfDictionary spec = Assert.Single(Embeds(path));
		Assert.Equal("Ask for Metadata Plugin", spec.Elements.GetString("/Desc"));
		XmlDocument xml = new XmlDocument();
		xml.Load(new MemoryStream(spec.Elements.GetDictionary("/EF").Elements.GetDictionary("/F").Stream.UnfilteredValue));
		Assert.Equal("Muster", xml.SelectSingleNode("/Dokument/Patient/Name").InnerText);
		Assert.Equal("Erika", xml.SelectSingleNode("/Dokument/Patient/Vorname").InnerText);
		Assert.Equal("07.03.1985", xml.SelectSingleNode("/Dokument/Patient/Geburtsdatum").InnerText);
		Assert.Equal("Arztbrief", xml.SelectSingleNode("/Dokument/Befund/Klassifikation").InnerText);
		Assert.Equal("Röntgen Thorax", xml.SelectSingleNode("/Dokument/Befund/Beschreibung").InnerText);
		Assert.Equal("Praxis 7", xml.SelectSingleNode("/Dokument/Befund/StandortID").InnerText);
		Assert.True(File.Exists(Path.Combine(dir, "printed.sem")));
		Assert.False(File.Exists(Path.Combine(Path.GetTempPath(), "printed.xml")));
	}

	[Fact]
	public void OkReplacesEarlierTagsAndKeepsOtherEmbeds()
	{
		// One earlier tag matches by file name, the other by description in different case; both
		// must go, while the unrelated embed stays.
		string path = MakePdf(new[] {"a", "askformetadata", "old tag"}, new[] {"b", "old.xml", "ASK FOR METADATA plugin"},
			new[] {"c", "notes.txt", "Notizen"});
		ClickOK(path);

		List<PdfDictionary> specs = Embeds(path);
		Assert.Equal(2, specs.Count);
		// Kept embeds come first and the new tag is appended last.
		Assert.Equal("Notizen", specs[0].Elements.GetString("/Desc"));
		Assert.Equal("Ask for Metadata Plugin", specs[1].Elements.GetString("/Desc"));
	}

	[Fact]
	public void OkWritesNoTriggerWhenTheLoadOrSaveFails()
	{
		string path = Path.Combine(dir, "printed.pdf");
		// Text that is not a PDF makes the load fail; the file must stay unchanged.
		File.WriteAllText(path, "no pdf");
		ClickOK(path);

		Assert.Equal("no pdf", File.ReadAllText(path));
		Assert.False(File.Exists(Path.Combine(dir, "printed.sem")));

		// A save that fails shows its error and writes no trigger file.
		path = MakePdf();
		List<Form> boxes = new List<Form>();
		// ClickOK blocks while the error box is modal; this UI timer runs inside that box's
		// message loop and closes it.
		Timer timer = new Timer {Interval = 100};
		timer.Tick += delegate
		{
			// ToList takes a copy because closing a form changes Application.OpenForms during
			// enumeration.
			foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => !(f is AskForMetadataForm)).ToList())
			{
				boxes.Add(box);
				box.Close();
			}
		};
		// A read handle that only shares reading makes the save fail.
		using (new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
		{
			timer.Start();
			ClickOK(path);
			timer.Dispose();
		}
		Assert.Single(boxes);
		Assert.False(File.Exists(Path.Combine(dir, "printed.sem")));
		Assert.False(File.Exists(Path.Combine(Path.GetTempPath(), "printed.xml")));
	}

	[Fact]
	public void OkIsEnabledOnlyForCompleteEntries()
	{
		using (AskForMetadataForm form = new AskForMetadataForm(MakePdf()))
		{
			Button ok = Field<Button>(form, "buttonOK");
			Fill(form, "Muster", "Erika", "07.03.1985", "Befund");
			Assert.True(ok.Enabled);
			// Single-digit parts, an impossible day and an empty date must all disable OK.
			foreach (string date in new[] {"7.3.1985", "31.02.1985", ""})
			{
				Field<TextBox>(form, "editDate").Text = date;
				Assert.False(ok.Enabled, date);
			}
			Field<TextBox>(form, "editDate").Text = "07.03.1985";
			// The combo box goes last: Mono raises no TextChanged when its text returns to the selected item.
			foreach (string name in new[] {"textBoxName", "textBoxVorname", "textBoxBeschr", "comboBoxClassif"})
			{
				Control field = Field<Control>(form, name);
				string text = field.Text;
				Assert.True(ok.Enabled, name);
				// A field holding only a blank counts as empty.
				field.Text = " ";
				Assert.False(ok.Enabled, name);
				field.Text = text;
			}
		}
	}

	/// <summary>Types into the box as a key press would: the box's key handling first, then the default insert.</summary>
	static string Type(TextBox box, string keys)
	{
		// OnKeyPress is protected, so it is called by reflection to run the box's own KeyPress
		// handling.
		MethodInfo onKeyPress = typeof(Control).GetMethod("OnKeyPress", BindingFlags.NonPublic | BindingFlags.Instance);
		foreach (char c in keys)
		{
			// Each key goes to the end of the text, as when typing in sequence.
			box.Select(box.Text.Length, 0);
			KeyPressEventArgs e = new KeyPressEventArgs(c);
			onKeyPress.Invoke(box, new object[] {e});
			if (!e.Handled) box.SelectedText = c.ToString();
		}
		return box.Text;
	}

	[Fact]
	public void DateFieldShapesTypedKeys()
	{
		using (AskForMetadataForm form = new AskForMetadataForm(MakePdf()))
		{
			TextBox date = Field<TextBox>(form, "editDate");
			// After two digits a dot is inserted before the third.
			Assert.Equal("12.3", Type(date, "123"));
			date.Text = "";
			// A dot after one digit pads it to "07.".
			Assert.Equal("07.", Type(date, "7."));
			// Letters and other signs are dropped.
			Assert.Equal("07.", Type(date, "x-"));
			// A typed dot where one belongs is kept once, and a fifth year digit is dropped.
			Assert.Equal("07.03.1985", Type(date, "03.19855"));
		}
	}

	[Fact]
	public void ClassificationsComeFromTheRegistry()
	{
		// With no value stored, the only choice is "Arztbrief" and it is preselected.
		key.DeleteValue("Classification strings", false);
		using (AskForMetadataForm form = new AskForMetadataForm(MakePdf()))
		{
			ComboBox box = Field<ComboBox>(form, "comboBoxClassif");
			Assert.Equal(new object[] {"Arztbrief"}, box.Items.Cast<object>());
			Assert.Equal(0, box.SelectedIndex);
		}
		// A string array is stored as a multi-string value; its first entry is preselected.
		key.SetValue("Classification strings", new[] {"Befund", "Labor"});
		using (AskForMetadataForm form = new AskForMetadataForm(MakePdf()))
		{
			ComboBox box = Field<ComboBox>(form, "comboBoxClassif");
			Assert.Equal(new object[] {"Befund", "Labor"}, box.Items.Cast<object>());
			Assert.Equal("Befund", box.Text);
		}
	}

	[Fact]
	public void PlacementUsesTheWorkingAreaAndSavesMoves()
	{
		Rectangle area = Screen.PrimaryScreen.WorkingArea;
		key.DeleteValue("Last position X", false);
		key.DeleteValue("Last position Y", false);
		using (AskForMetadataForm form = new AskForMetadataForm(MakePdf()))
		{
			// With no saved position the form sits at the bottom right of the working area.
			Assert.Equal(new Point(area.Right - form.Width, area.Bottom - form.Height), form.Location);
		}
		// A saved position that would push the form past the right or bottom edge is pulled back
		// inside.
		key.SetValue("Last position X", area.Right - 10);
		key.SetValue("Last position Y", area.Bottom - 10);
		using (AskForMetadataForm form = new AskForMetadataForm(MakePdf()))
		{
			Assert.Equal(new Point(area.Right - form.Width, area.Bottom - form.Height), form.Location);
		}
		key.SetValue("Last position X", area.Left - 50);
		key.SetValue("Last position Y", area.Top - 50);
		using (AskForMetadataForm form = new AskForMetadataForm(MakePdf()))
		{
			Assert.Equal(area.Location, form.Location);
			// A move is written at once, not only when the form closes.
			form.Location = new Point(area.Left + 30, area.Top + 40);
			Assert.Equal(area.Left + 30, key.GetValue("Last position X"));
			Assert.Equal(area.Top + 40, key.GetValue("Last position Y"));
		}
	}

	[Fact]
	public void AboutShowsTitleAndVersion()
	{
		using (Form host = new Form())
		{
			AboutCtrl about = new AboutCtrl();
			host.Controls.Add(about);
			about.ApplicationTitle = "Ask for Metadata";
			about.ApplicationVersion = "1.2.0.0";
			Assert.Equal("Ask for Metadata", Field<Label>(host, "LAppTitle").Text);
			Assert.Equal("v. 1.2.0.0", Field<Label>(host, "LAppVers").Text);
			about.ApplicationVersion = "";
			// An empty version shows a single blank instead of "v. ".
			Assert.Equal(" ", Field<Label>(host, "LAppVers").Text);
		}
	}
}
