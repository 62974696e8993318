/*
 * Serializable pair of an id and a display index, written as "id" and "displayIndex" in JSON. The
 * public setters let Json.NET fill it after the empty constructor.
 */
using System;

using Dratavo.Radium.Desktop.Framework;

using Newtonsoft.Json;

namespace Dratavo.Radium.Desktop.Models.Addons
{
	public class FeaturedDisplayIndexItem : IDesktopAdapterModel
	{
		#region Properties

		[JsonProperty (PropertyName = "id")]
		public Int32 ID { get; set; }

		[JsonProperty (PropertyName = "displayIndex")]
		public Int32 DisplayIndex { get; set; }

		#endregion

		#region Constructors

		public FeaturedDisplayIndexItem ()
		{
		}

		#endregion
	}
}
