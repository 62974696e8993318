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
			// Indexer assignment replaces any adapter already registered under the same endpoint
			// instead of throwing.
			_adapterInfos[endpoint] = adapter;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public IServiceCallResult Call(string endpoint, IDictionary<string, object> data)
		{
			try
			{
				// Empty segments are dropped, so "/a//b/" resolves the same as "a/b"; segments
				// after the second are ignored.
				string[] array = endpoint.Split('/').Where((string p) => !string.IsNullOrWhiteSpace(p)).ToArray();
				string text = array.FirstOrDefault();
				if (text == null)
				{
					throw new Exception(string.Format("RD0", endpoint));
				}
				// Adapter lookup is case-sensitive because the dictionary uses the default
				// comparer.
				IDesktopAdapterInfo valueOrDefault = _adapterInfos.GetValueOrDefault(text);
				if (valueOrDefault == null)
				{
					throw new Exception(string.Format("RD59", text));
				}
				string text2 = array.Skip(1).FirstOrDefault();
				if (text2 == null)
				{
					throw new Exception(string.Format("RD118", endpoint));
				}
				object data2 = valueOrDefault.Call(text2, data);
				return ServiceCallResult.Success(data2);
			}
			catch (Exception ex)
			{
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
