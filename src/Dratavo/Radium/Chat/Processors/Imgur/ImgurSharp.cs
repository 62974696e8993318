/*
 * Looks up Imgur image and album metadata for a link through the Mashape-hosted Imgur API and maps
 * the JSON onto the model classes below. Initialize must run before any lookup, because ExecuteGet
 * sends the stored client ID and key as request headers. GetImageAsync either returns a cached
 * result at once or starts a background lookup that caches the result and hands it to the
 * callback. GetImageInfo picks an endpoint from the link's path, and ExecuteGet downloads the
 * response and unwraps its success/status/data envelope.
 */
using Dratavo.Radium.Networking;
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;

namespace Dratavo.Radium.Chat.Processors.Imgur
{
	public class ImgurSharp
	{
		public static string ClientID { get; private set; }
		public static string MashapeKey { get; private set; }

		public static void Initialize(string clientId, string mashapeKey)
		{
			ClientID = clientId;
			MashapeKey = mashapeKey;
		}

		/// <summary>
		/// Any exception, from the download or from deserialization, is swallowed, and so is a
		/// response that is not a success. In each of these cases the method returns default(T),
		/// which is null for the model classes used here, so callers read null as "nothing found".
		/// </summary>
		private static T ExecuteGet<T>(string url)
		{
			using(var client = HttpHelper.GetWebClient(15))
			{
				try
				{
					client.Headers.Add("Mashape-Key", MashapeKey);
					client.Headers.Add("Authorization", "Client-ID " + ClientID);
					client.Headers.Add(HttpRequestHeader.Accept, "application/json");
					byte[] data = client.DownloadData("https://imgur-apiv3.p.mashape.com/3/" + url);
					string json = Encoding.Default.GetString(data);

					ImgurResponse<T> response = Newtonsoft.Json.JsonConvert.DeserializeObject<ImgurResponse<T>>(json);

					// Data is returned only when the success flag is true and the status is 200;
					// otherwise control falls through to the default return.
					if(response.Success && response.Status == 200)
						return response.Data;
				}
				catch { }
			}
			return default(T);
		}

		/// <summary>
		/// A cache hit is returned synchronously. Otherwise the method returns null, and the result
		/// reaches the caller only through the callback, which receives the caller's control object
		/// unchanged. The result is cached before the callback runs, so a later call for the same
		/// url can be answered from the cache.
		/// </summary>
		public static BaseImgurData GetImageAsync(string url, Action<BaseImgurData, object> callback, object control)
		{
			if(ChatProcessorCache.GetCachedResponse(url) != null)
				return ChatProcessorCache.GetCachedResponse(url) as BaseImgurData;

			Dratavo.Common.Extensions.TaskEx.TryRun(() =>
			{
				var info = GetImageInfo(url);
				ChatProcessorCache.CacheResponse(url, info);
				if(callback != null)
					callback.Invoke(info, control);
			}, null, null);
			return null;
		}

		public static BaseImgurData GetImageInfo(string url)
		{
			if(!Uri.IsWellFormedUriString(url, UriKind.Absolute))
				return null;

			var uri = new Uri(url);
			// The +1 skips past the slash. A trailing slash makes last equal the path length and
			// is rejected. For "/gallery/abc12", last is 9 and the id is "abc12"; for "/xyz.png",
			// last is 1, extsep is 4 and the id is "xyz".
			var last = uri.PathAndQuery.LastIndexOf('/') + 1;
			if(last == -1 || last >= uri.PathAndQuery.Length)
				return null;
			int extsep = uri.PathAndQuery.LastIndexOf('.');
			string id = uri.PathAndQuery.Substring(last, extsep > last ? extsep - last : uri.PathAndQuery.Length - last);
			BaseImgurData info = null;

			// Check for albums first, since an imgur gallery album is preceded by the same /gallery/ tag as an image
			if(uri.PathAndQuery.StartsWith("/a/"))
				info = ExecuteGet<ImgurAlbum>("gallery/album/" + id);
			else if(uri.PathAndQuery.StartsWith("/gallery/"))
			{
				// A failed album lookup comes back as null from ExecuteGet, and that null is what
				// triggers the image lookup below.
				info = ExecuteGet<ImgurGalleryAlbum>("gallery/album/" + id);
				if(info == null)
					info = ExecuteGet<ImgurImage>("gallery/image/" + id);
			} else
				info = ExecuteGet<ImgurImage>("image/" + id);

			return info;
		}
	}

	/// <summary>
	/// Converts between DateTime and Unix-epoch seconds. For example, reading 86400 gives
	/// 1970-01-02 00:00 UTC, and writing emits the seconds as a raw JSON number.
	/// </summary>
	public class EpochConverter : Newtonsoft.Json.Converters.DateTimeConverterBase
	{
		private readonly DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

		public override void WriteJson(Newtonsoft.Json.JsonWriter writer, object value, Newtonsoft.Json.JsonSerializer serializer)
		{
			writer.WriteRawValue((((DateTime)value) - epoch).TotalSeconds.ToString());
		}

		public override object ReadJson(Newtonsoft.Json.JsonReader reader, Type objectType, object existingValue, Newtonsoft.Json.JsonSerializer serializer)
		{
			return epoch.AddSeconds((long)reader.Value);
		}
	}

	/// <summary>
	/// Envelope that wraps every API response; ExecuteGet returns only Data to its callers.
	/// </summary>
	public class ImgurResponse<T>
	{
		[Newtonsoft.Json.JsonProperty(PropertyName = "success")]
		public bool Success { get; set; }
		[Newtonsoft.Json.JsonProperty(PropertyName = "status")]
		public int Status { get; set; }
		[Newtonsoft.Json.JsonProperty(PropertyName = "data")]
		public T Data { get; set; }
	}

	public class ImgurImage : BaseImgurData
	{
		[Newtonsoft.Json.JsonProperty(PropertyName = "type")]
		public string Type { get; set; }
		/// <summary>
		/// Ignore lets a JSON null for "animated" leave IsAnimated at false.
		/// </summary>
		[Newtonsoft.Json.JsonProperty(PropertyName = "animated", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
		public bool IsAnimated { get; set; }
		[Newtonsoft.Json.JsonProperty(PropertyName = "width")]
		public int Width { get; set; }
		[Newtonsoft.Json.JsonProperty(PropertyName = "height")]
		public int Height { get; set; }
		[Newtonsoft.Json.JsonProperty(PropertyName = "size")]
		public int Size { get; set; }
		[Newtonsoft.Json.JsonProperty(PropertyName = "bandwidth")]
		public double Bandwidth { get; set; }
		[Newtonsoft.Json.JsonProperty(PropertyName = "section")]
		public string Section { get; set; }

		public string Thumbnail { get { return Extension == null ? null : "http://i.imgur.com/" + ID + "b" + Extension; } }
		public string Extension { get { return Dratavo.Common.MimeTypeHelper.GetExtension(Type); } }
		/// <summary>
		/// Builds a new one-item list holding this image on every read.
		/// </summary>
		public IEnumerable<ImgurImage> Images { get { var list = new List<ImgurImage>(); list.Add(this); return list; } }
	}

	public class ImgurAlbum : BaseImgurData
	{
		[Newtonsoft.Json.JsonProperty(PropertyName = "cover")]
		public string Cover { get; set; }
		[Newtonsoft.Json.JsonProperty(PropertyName = "animated")]
		public bool IsAnimated { get; set; }
		[Newtonsoft.Json.JsonProperty(PropertyName = "cover_width")]
		public int Width { get; set; }
		[Newtonsoft.Json.JsonProperty(PropertyName = "cover_height")]
		public int Height { get; set; }
		[Newtonsoft.Json.JsonProperty(PropertyName = "account_url")]
		public string AccountUrl { get; set; }
		[Newtonsoft.Json.JsonProperty(PropertyName = "privacy")]
		public string Privacy { get; set; }
		[Newtonsoft.Json.JsonProperty(PropertyName = "layout")]
		public string Layout { get; set; }
		[Newtonsoft.Json.JsonProperty(PropertyName = "images_count")]
		public int ImageCount { get; set; }
		[Newtonsoft.Json.JsonProperty(PropertyName = "images")]
		public ImgurImage[] Images { get; set; }
	}

	/// <summary>
	/// Gallery albums add vote and score fields on top of the album's fields.
	/// </summary>
	public class ImgurGalleryAlbum : ImgurAlbum
	{
		[Newtonsoft.Json.JsonProperty(PropertyName = "account_id")]
		public int AccountID { get; set; }
		[Newtonsoft.Json.JsonProperty(PropertyName = "ups")]
		public int Upvotes { get; set; }
		[Newtonsoft.Json.JsonProperty(PropertyName = "downs")]
		public int Downvotes { get; set; }
		[Newtonsoft.Json.JsonProperty(PropertyName = "score")]
		public int Score { get; set; }
		[Newtonsoft.Json.JsonProperty(PropertyName = "is_album", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
		public bool IsAlbum { get; set; }
	}
}
