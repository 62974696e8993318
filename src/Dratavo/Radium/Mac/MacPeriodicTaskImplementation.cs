/*
 * Supplies the Mac behaviour for the periodic task timer. Idle time comes from IdleDetection, and
 * the announcement and game cache checks run only while MacReachabilityManager reports both the
 * service host and the network reachable.
 */
using System;
using Dratavo.Common.Base;

namespace Dratavo.Radium.Mac
{
	public class MacPeriodicTaskImplementation : BasePeriodicTaskImplementation
	{
		public MacPeriodicTaskImplementation()
		{
			// Initialize returns early after its first call, so constructing this more than once
			// registers the hosts only once.
			BaseSingleton<MacReachabilityManager>.Instance.Initialize();
		}

		public override TimeSpan GetIdleTime()
		{
			return IdleDetection.Instance.GetIdleTime();
		}

		protected override void DoAnnouncementCheck()
		{
			if (BaseSingleton<MacReachabilityManager>.Instance.IsMacReachable())
			{
				base.DoAnnouncementCheck();
			}
		}

		protected override void DoCheckForGameCacheUpdate()
		{
			if (BaseSingleton<MacReachabilityManager>.Instance.IsMacReachable())
			{
				base.DoCheckForGameCacheUpdate();
			}
		}

		protected override void DoDetermineIsIdle()
		{
			TimeSpan idle = IdleDetection.Instance.GetIdleTime();
			OnIdleTimeUpdated(idle);
		}
	}
}
