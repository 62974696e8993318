using System;
using System.Windows.Forms;

namespace Dratavo.FenlaLia.Shared
{
	/// <summary>
	/// Presents a raw handle as IWin32Window; the handle is stored as given, never checked, and
	/// never changes.
	/// </summary>
	public class WindowWrapper : IWin32Window
	{
		/// <summary>
		/// Initializes a new instance of WindowWrapper using the specified window handle
		/// </summary>
		public WindowWrapper(IntPtr handle)
		{
			_hwnd = handle;
		}

		private IntPtr _hwnd;
		#region IWin32Window Members

		/// <summary>
		/// Gets the window handle for the window implementing this method
		/// </summary>
		public IntPtr Handle
		{
			get { return _hwnd; }
		}

		#endregion
	}
}
