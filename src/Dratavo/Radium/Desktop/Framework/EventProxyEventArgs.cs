/*
 * Event data holding the name of the event that fired and its argument object. The argument is
 * kept untyped so that one handler can receive events with any argument type; both values are set
 * only by the constructor.
 */
using System;
using System.Runtime.CompilerServices;

namespace Dratavo.Radium.Desktop.Framework
{
	public class EventProxyEventArgs : EventArgs
	{
		public string EventName
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get;
			[MethodImpl(MethodImplOptions.NoInlining)]
			private set;
		}

		public object Args
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get;
			[MethodImpl(MethodImplOptions.NoInlining)]
			private set;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public EventProxyEventArgs(string eventName, object args)
		{
			EventName = eventName;
			Args = args;
		}
	}
}
