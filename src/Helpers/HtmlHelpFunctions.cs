using System;
using System.Windows.Forms;

namespace Jalteren.Helpers
{
	internal sealed class HtmlHelpFunctions
	{
		private HtmlHelpFunctions() {}

		/// <summary>
		/// Shows an HTML Help file through the shell's handler for .chm files, at the topic when
		/// one is given.
		/// </summary>
		public static void DisplayHtmlHelp(Control parent, string helpFile, string topic)
		{
			if (topic.Length == 0)
				WinAPIHelpers.ShellExecute(parent.Handle, "open", helpFile, null, null, (IntPtr)WinAPIHelpers.SW_SHOWNORMAL);
			else
				WinAPIHelpers.ShellExecute(parent.Handle, "open", "hh.exe", helpFile + "::/" + topic, null, (IntPtr)WinAPIHelpers.SW_SHOWNORMAL);
		}
	}
}
