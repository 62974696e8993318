/*
 * Adapts a WPF Window to Windows Forms IWin32Window by reading its handle once, at construction.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Forms;

namespace Dratavo.FenlaLia.Shared
{
	public class Wpf32Window : System.Windows.Forms.IWin32Window
	{
		public IntPtr Handle
		{
			get;
			private set;
		}

		public Wpf32Window(Window wpfWindow)
		{
			this.Handle = new WindowInteropHelper(wpfWindow).Handle;
		}
	}
}
