/*
 * Tracks how long it has been since the user's last mouse or keyboard input. The single static
 * instance installs local and global event monitors on the UI context. Every matching event,
 * whether in this app or another, calls SetIdle(false), which resets the last-input time.
 * GetIdleTime returns the time elapsed since then, and the periodic tasks read it from there.
 */
using System;
using Dratavo.Logging;
using AppKit;
using Dratavo.Common.Base;
using Dratavo.Common;
using Foundation;

namespace Dratavo.Radium.Mac
{
	public class IdleStateNotification
	{
		// The idle state has been entered.
		public static string IdleStateEnter = "NotifyIdleStateEnter";

		// The idle state has been exited.
		public static string IdleStateExit = "NotifyIdleStateExit";
	}

	public class IdleDetection : NSObject
	{
		private static readonly LogCategory Logger = new LogCategory("Idle Detection") { BetaLevel = LogLevel.DEBUG };
		private static readonly IdleDetection _instance = new IdleDetection();
		public static IdleDetection Instance { get { return _instance; } }

		private DateTime _lastIdleTime = DateTime.Now;
		private bool _idleState;

		private NSObject _localEventMonitor;
		private NSObject _globalEventMonitor;    //!< An event processor that is everywhere.

		public IdleDetection()
		{
			// Installing the monitors is posted to the UI context, so until Initialize runs, idle
			// time counts from the field's initial value.
			AppHelper.BeginInvoke(Initialize);
		}

		void Initialize()
		{
			NSEventMask mask = NSEventMask.LeftMouseDown
				| NSEventMask.LeftMouseUp
				| NSEventMask.RightMouseDown
				| NSEventMask.RightMouseUp
				| NSEventMask.MouseMoved
				| NSEventMask.KeyDown
				| NSEventMask.KeyUp
				| NSEventMask.FlagsChanged
				| NSEventMask.OtherMouseDown
				| NSEventMask.OtherMouseUp;

			// The local handler returns the event unchanged, so the app still receives it.
			_localEventMonitor = NSEvent.AddLocalMonitorForEventsMatchingMask(mask, LocalEventHandler);
			_globalEventMonitor = NSEvent.AddGlobalMonitorForEventsMatchingMask(mask, GlobalEventHandler);

			_lastIdleTime = DateTime.Now;
			Logger.Debug("Idle Detection has been initialized.");
		}

		public void Start()
		{

		}

		private static NSEvent LocalEventHandler(NSEvent keyEvent)
		{
			Instance.SetIdle(false);
			return keyEvent;
		}

		private static void GlobalEventHandler(NSEvent keyEvent)
		{
			Instance.SetIdle(false);
		}

		//! @brief Marks the IdleDetection class as being in the idle state.
		//! @param idle true if idle, false otherwise.
		private void SetIdle(bool idle)
		{
			// NotifyIdleState is called only when the state changes; repeated calls with the same
			// value just update the fields.
			if (idle)
			{
				if (!_idleState)
				{
					Logger.Debug("Idle set to true.");
					NotifyIdleState(true);
				}
				_idleState = true;
			}
			else
			{
				if (_idleState)
				{
					Logger.Debug("Idle set to false.");
					NotifyIdleState(false);
				}
				_lastIdleTime = DateTime.Now;
				_idleState = false;
			}
		}

		private void ResetIdleTimer()
		{

		}

		private void StartIdleTimer()
		{

		}

		private void StopIdleTimer()
		{

		}

		public TimeSpan GetIdleTime()
		{
			// For example, last input at 10:00:00 and a call at 10:02:30 gives 2 minutes 30
			// seconds.
			return DateTime.Now - _lastIdleTime;
		}

		private void NotifyIdleState(bool idle)
		{
		}

	}
}
