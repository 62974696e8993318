/*
 * Maps the JSON fields of an Imgur item onto properties, with Hyperlink choosing the gifv link
 * when there is one and the plain link otherwise.
 */
namespace Dratavo.Radium.Chat.Processors.Imgur
{
	using System;
	using Newtonsoft.Json;

	public class BaseImgurData
	{
		[JsonProperty(PropertyName = "id")]
		public string ID { get; set; }

		[JsonProperty(PropertyName = "title")]
		public string Title { get; set; }

		[JsonProperty(PropertyName = "description")]
		public string Description { get; set; }

		/// <summary>
		/// The datetime field is read through EpochConverter.
		/// </summary>
		[JsonProperty(PropertyName = "datetime")]
		[JsonConverter(typeof(EpochConverter))]
		public DateTime DateTime { get; set; }

		[JsonProperty(PropertyName = "views")]
		public int Views { get; set; }
		
		[JsonProperty(PropertyName = "link")]
		public string Link { get; set; }

		/// <summary>
		/// A null nsfw value is skipped, so IsNSFW keeps its default of false.
		/// </summary>
		[JsonProperty(PropertyName = "nsfw", NullValueHandling = NullValueHandling.Ignore)]
		public bool IsNSFW { get; set; }

		[JsonProperty(PropertyName = "gifv")]
		public string Gifv { get; set; }

		public string Hyperlink { get { return Gifv ?? Link; } }
	}
}
