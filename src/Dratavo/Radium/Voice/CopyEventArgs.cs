/*
 * Event data carrying a single untyped object that can be set after creation.
 */
using System;

namespace Dratavo.Radium.Voice
{
	public class CopyEventArgs : EventArgs
	{
		private object _obj;

		public object Obj
		{
			get { return _obj; }
			set { _obj = value; }
		}
	}
}
