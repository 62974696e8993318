using Dratavo.Friends.Enums;
using Dratavo.Radium.Desktop.Framework;
using Dratavo.Radium.Overlay;
using Newtonsoft.Json;

namespace Dratavo.Radium.Desktop.Models.GameIdentity
{
	/// <summary>
	/// Represents a GameIdentity obj.
	/// </summary>
	public class GameIdentityInfo : IDesktopAdapterModel
	{
		#region Properties

		/// <summary>
		/// The game ID for this identity object.
		/// </summary>
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public int? GameID { get; set; }
		
		/// <summary>
		/// The name that this identity is using.
		/// </summary>
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public string Name { get; set; }
		
		/// <summary>
		/// The region that this identity is playing in.
		/// </summary>
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public string Region { get; set; }
		
		/// <summary>
		/// The Icon Url for this gameIdentity.
		/// </summary>
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public string IconUrl { get; set; }

		/// <summary>
		/// Whether or not the identity is visible on profile?
		/// </summary>
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public bool? IsVisibleOnProfile { get; set; }
		
		/// <summary>
		/// The term to search this identity with.
		/// </summary>
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public string SearchTerm { get; set; }
		
		/// <summary>
		/// Any details about this gameIdentity.
		/// </summary>
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public string Description { get; set; }
		
		/// <summary>
		/// The status of this game identity.
		/// </summary>
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public GameIdentityStatus? Status { get; set; }
		
		/// <summary>
		/// The platform for this game identity.
		/// </summary>
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public FriendPlatform? Platform { get; set; }
		
		/// <summary>
		/// The last time this user used this identity on gameLaunch.
		/// </summary>
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public long? LastPlayedDate { get; set; }
		
		/// <summary>
		/// The server the Identity is using.
		/// </summary>
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public string Server { get; set; }
		
		/// <summary>
		/// The avatar that this user is using.
		/// </summary>
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public string AvatarUrl { get; set; }

		/// <summary>
		/// The faction this user is setup as?
		/// </summary>
		[JsonProperty]
		public int Faction { get; set; }
		#endregion
	}
}
