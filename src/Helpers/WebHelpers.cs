using System;

namespace Jalteren.Helpers
{
	internal sealed class WebHelpers
	{
		private WebHelpers() { }

		/// <summary>
		/// Opens a URL in the default web browser.
		/// </summary>
		public static void NavigateToURL(string url)
		{
			Jalteren.Helpers.WinAPIHelpers.ShellExecute(
				System.IntPtr.Zero,
				null,
				url,
				null,
				null,
				(System.IntPtr)WinAPIHelpers.SW_SHOWNORMAL);
		}
	}
}
