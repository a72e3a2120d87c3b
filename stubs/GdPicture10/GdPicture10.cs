// Stand-in for the GdPicture10 PDF SDK, which no registry serves. It holds only the members that
// AskForMetadata calls and hands the PDF work on to PDFsharp.
using System.IO;
using PdfSharp.Pdf;
using PdfSharp.Pdf.Advanced;
using PdfSharp.Pdf.IO;
using PdfSharp.Pdf.Security;

namespace GdPicture10
{
	public enum GdPictureStatus
	{
		OK,
		GenericError,
		WrongState
	}

	/// <summary>
	/// The values are the permission bits of the PDF /P entry.
	/// </summary>
	public enum PdfRight
	{
		PdfRightCanPrint = 4,
		PdfRightCanCopy = 16,
		PdfRightCanModify = 8,
		PdfRightCanAddNotes = 32,
		PdfRightCanFillFields = 256,
		PdfRightCanCopyAccess = 512,
		PdfRightCanAssemble = 1024,
		PdfRightCanPrintFull = 2048
	}

	public enum PdfEncryption
	{
		PdfEncryption128BitRC4
	}

	public class LicenseManager
	{
		/// <summary>
		/// The stand-in holds no keys, so every key is refused. Nothing in it depends on a key.
		/// </summary>
		public bool RegisterKEY(string key)
		{
			return false;
		}
	}

	public class GdPicturePDF
	{
		private PdfDocument doc = null;

		/// <summary>
		/// The file is always read into memory, so it can be saved to the same path.
		/// </summary>
		public GdPictureStatus LoadFromFile(string path, bool loadInMemory)
		{
			try
			{
				doc = PdfReader.Open(new MemoryStream(File.ReadAllBytes(path)), PdfDocumentOpenMode.Modify);
				return GdPictureStatus.OK;
			}
			catch
			{
				doc = null;
				return GdPictureStatus.GenericError;
			}
		}

		/// <summary>
		/// The flat /Names array of the catalog's EmbeddedFiles name tree: pairs of name and file
		/// specification. With create it is added where it is missing, else null is returned.
		/// </summary>
		private PdfArray EmbeddedFiles(bool create)
		{
			PdfDictionary parent = doc.Internals.Catalog;
			foreach (string key in new string[] {"/Names", "/EmbeddedFiles"})
			{
				PdfDictionary child = parent.Elements.GetDictionary(key);
				if (child == null)
				{
					if (!create) return null;
					child = new PdfDictionary(doc);
					parent.Elements[key] = child;
				}
				parent = child;
			}
			PdfArray names = parent.Elements.GetArray("/Names");
			if (names == null && create)
			{
				names = new PdfArray(doc);
				parent.Elements["/Names"] = names;
			}
			return names;
		}

		private PdfDictionary FileSpec(int index)
		{
			return EmbeddedFiles(false).Elements.GetDictionary(2 * index + 1);
		}

		public int GetEmbeddedFileCount()
		{
			PdfArray names = EmbeddedFiles(false);
			return names == null ? 0 : names.Elements.Count / 2;
		}

		public string GetEmbeddedFileName(int index)
		{
			PdfDictionary spec = FileSpec(index);
			string name = spec.Elements.GetString("/UF");
			return name.Length > 0 ? name : spec.Elements.GetString("/F");
		}

		public string GetEmbeddedFileDescription(int index)
		{
			return FileSpec(index).Elements.GetString("/Desc");
		}

		public GdPictureStatus DeleteEmbeddedFile(int index)
		{
			PdfArray names = EmbeddedFiles(false);
			names.Elements.RemoveAt(2 * index + 1);
			names.Elements.RemoveAt(2 * index);
			return GdPictureStatus.OK;
		}

		/// <summary>
		/// The file's bytes are read now. The title is the entry's key in the name tree, the file
		/// specification holds the file's name and the description.
		/// </summary>
		public GdPictureStatus EmbedFile(string path, string title, string description)
		{
			PdfEmbeddedFileStream data = new PdfEmbeddedFileStream(doc, new MemoryStream(File.ReadAllBytes(path)));
			PdfFileSpecification spec = new PdfFileSpecification(doc, data, Path.GetFileName(path));
			spec.Elements.SetString("/Desc", description);
			doc.Internals.AddObject(spec);
			PdfArray names = EmbeddedFiles(true);
			names.Elements.Add(new PdfString(title));
			names.Elements.Add(spec.Reference);
			return GdPictureStatus.OK;
		}

		/// <summary>
		/// Rights of the loaded document; a document without encryption grants all of them.
		/// </summary>
		public bool GetRight(PdfRight right)
		{
			PdfDictionary handler = doc.SecurityHandler;
			return !handler.Elements.ContainsKey("/P") || (handler.Elements.GetInteger("/P") & (int)right) != 0;
		}

		public GdPictureStatus SaveToFile(string path, PdfEncryption encryption, string userPassword, string ownerPassword,
			bool canPrint, bool canCopy, bool canModify, bool canAddNotes,
			bool canFillFields, bool canCopyAccess, bool canAssemble, bool canPrintFull)
		{
			if (doc == null) return GdPictureStatus.WrongState;
			bool[] granted = {canPrint, canCopy, canModify, canAddNotes, canFillFields, canCopyAccess, canAssemble, canPrintFull};
			PdfRight[] rights = {PdfRight.PdfRightCanPrint, PdfRight.PdfRightCanCopy, PdfRight.PdfRightCanModify, PdfRight.PdfRightCanAddNotes,
				PdfRight.PdfRightCanFillFields, PdfRight.PdfRightCanCopyAccess, PdfRight.PdfRightCanAssemble, PdfRight.PdfRightCanPrintFull};
			// The bits that the PDF reserves are set, the permission bits only where granted.
			int permissions = unchecked((int)0xFFFFF0C0);
			for (int i = 0; i < rights.Length; i++)
			{
				if (granted[i]) permissions |= (int)rights[i];
			}
			PdfStandardSecurityHandler handler = doc.SecurityHandler;
			handler.UserPassword = userPassword;
			handler.OwnerPassword = ownerPassword;
			handler.SetEncryptionToV2With128Bits();
			handler.Elements.SetInteger("/P", permissions);
			doc.Save(path);
			return GdPictureStatus.OK;
		}

		public GdPictureStatus CloseDocument()
		{
			if (doc != null) doc.Dispose();
			doc = null;
			return GdPictureStatus.OK;
		}
	}
}
