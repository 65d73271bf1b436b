/*
 * Stores a native window handle unchanged and returns it through Handle, so Windows Forms can use
 * the host window as a dialog owner.
 */
#region Namespaces

using System;
using System.Windows.Forms;

#endregion

namespace Jalteren.LanroviaHelpers.Windows
{
	internal class WindowWrapper : System.Windows.Forms.IWin32Window, System.IDisposable
	{
		protected IntPtr m_hwnd;

		#region Constructors

		public WindowWrapper(IntPtr handle)
		{
			m_hwnd = handle;
		}

		/// <summary>
		/// The wrapper never closes the window, so ownership of the handle stays with the caller.
		/// </summary>
		public WindowWrapper(int handle)
		{
			m_hwnd = new IntPtr(handle);
		}
		~WindowWrapper()
		{
		}

		#endregion

		#region IDisposable Members

		/// <summary>
		/// Frees nothing; it only keeps the finalizer from running.
		/// </summary>
		public void Dispose()
		{
			GC.SuppressFinalize(this);
		}

		#endregion

		#region IWin32Window Members

		public IntPtr Handle
		{
			get { return m_hwnd; }
		}

		#endregion
	}
}
