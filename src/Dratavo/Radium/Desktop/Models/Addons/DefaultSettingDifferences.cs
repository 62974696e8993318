/*
 * Three Json.NET-serialized counters that start at zero after the empty constructor and are then
 * set through their public setters.
 */
using System;

using Dratavo.Radium.Desktop.Framework;

using Newtonsoft.Json;

namespace Dratavo.Radium.Desktop.Models.Addons
{
	public class DefaultSettingDifferences : IDesktopAdapterModel
	{
		#region Properties

		[JsonProperty]
		public Int32 ReleaseTypeCount { get; set; }

		[JsonProperty]
		public Int32 AutoUpdateCount { get; set; }

		[JsonProperty]
		public Int32 InstallSeparatelyCount { get; set; }

		#endregion

		#region Constructors

		public DefaultSettingDifferences ()
		{
		}

		#endregion
	}
}
