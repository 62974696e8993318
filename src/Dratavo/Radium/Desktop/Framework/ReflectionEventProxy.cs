/*
 * Funnels a reflected event whose handler takes (object, T) into one EventFired event. The
 * delegate is only built here, and attaching it to a source is left to readers of
 * EventHandlerDelegate. Each raise is re-sent with the stored key as EventName.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using Dratavo.Logging;

namespace Dratavo.Radium.Desktop.Framework
{
	public class ReflectionEventProxy<T> : IReflectionEventProxy
	{
		private static readonly MethodInfo _onEventMethodInfo;

		private readonly EventInfo _eventInfo;

		private readonly string _eventKey;

		private readonly Delegate _eventHandlerDelegate;

		public event EventHandler<EventProxyEventArgs> EventFired;

		[MethodImpl(MethodImplOptions.NoInlining)]
		public ReflectionEventProxy(EventInfo eventInfo, string key)
		{
			_eventInfo = eventInfo;
			_eventKey = key;
			// Fails if the event's handler type cannot bind to OnEvent(object, T).
			_eventHandlerDelegate = Delegate.CreateDelegate(eventInfo.EventHandlerType, this, _onEventMethodInfo);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		static ReflectionEventProxy()
		{
			_onEventMethodInfo = typeof(ReflectionEventProxy<T>).GetMethod("OnEvent");
		}

		public string EventName
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return _eventKey;
			}
		}

		public Delegate EventHandlerDelegate
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return _eventHandlerDelegate;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void OnEvent(object sender, T args)
		{
			try
			{
				// Copied to a local so that an unsubscribe between the null check and the call
				// cannot cause a null invocation.
				EventHandler<EventProxyEventArgs> eventFired = EventFired;
				if (eventFired != null)
				{
					eventFired(sender, new EventProxyEventArgs(_eventKey, args));
				}
			}
			catch (Exception ex)
			{
				// A subscriber's exception is logged here rather than thrown back into the code
				// that raised the event.
				Dratavo.Logging.Logger.Error(ex, null, null);
			}
		}
	}
}
