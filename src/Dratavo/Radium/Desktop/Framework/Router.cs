/*
 * Maps endpoint names to adapter catalogues and turns a path-like endpoint into an action call.
 * The outcome is always wrapped in a success or failure result rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Dratavo.Common.Extensions;

namespace Dratavo.Radium.Desktop.Framework
{
	public class Router
	{
		private readonly Dictionary<string, IDesktopAdapterInfo> _adapterInfos;

		public IDesktopAdapterInfo[] AdapterInfos
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return _adapterInfos.Values.ToArray();
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Add(string endpoint, IDesktopAdapterInfo adapter)
		{
			// Assigning through the indexer replaces any adapter already stored under this key.
			// Call compares the key with the first path segment, so a key containing slashes is
			// never matched.
			_adapterInfos[endpoint] = adapter;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public IServiceCallResult Call(string endpoint, IDictionary<string, object> data)
		{
			try
			{
				// Empty segments are dropped, so "/Files/Open" and "Files//Open/" both give
				// adapter Files and action Open. Any segments after the second are ignored.
				string[] segments = endpoint.Split('/').Where((string p) => !string.IsNullOrWhiteSpace(p)).ToArray();
				string adapterName = segments.FirstOrDefault();
				if (adapterName == null)
				{
					throw new Exception(string.Format("RD0", endpoint));
				}
				IDesktopAdapterInfo adapterInfo = _adapterInfos.GetValueOrDefault(adapterName);
				if (adapterInfo == null)
				{
					throw new Exception(string.Format("RD59", adapterName));
				}
				string methodName = segments.Skip(1).FirstOrDefault();
				if (methodName == null)
				{
					throw new Exception(string.Format("RD118", endpoint));
				}
				return ServiceCallResult.Success(adapterInfo.Call(methodName, data));
			}
			catch (Exception ex)
			{
				// Every failure, including a null endpoint or an action that throws, is logged and
				// returned as a failed result.
				Dratavo.Logging.Logger.Error(string.Format("RD210", endpoint), ex);
				return ServiceCallResult.Failed(ex);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public Router()
		{
			_adapterInfos = new Dictionary<string, IDesktopAdapterInfo>();
		}
	}
}
