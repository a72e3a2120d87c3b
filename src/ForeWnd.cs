using System.Windows.Forms;

namespace AskForMetadata
{
	/// <summary>
	/// Owner for message boxes: a top-most window that is never shown, so that a message box
	/// that it owns stays in front.
	/// </summary>
	class ForeWnd : Form
	{
		public ForeWnd()
		{
			TopMost = true;
			ShowInTaskbar = false;
		}
	}
}
