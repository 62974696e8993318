using System;
using System.Runtime.Serialization;

namespace Dratavo.ServiceAuthentication.Models
{
	/// <summary>
	/// Represents information about a logged-in user session.
	/// </summary>
	[DataContract]
	public class AuthenticationSession
	{
		#region Public Properties
		/// <summary>
		/// The user ID of the account that is logged in. This property will be 0 when the user account is the Anonymous account.
		/// </summary>
		[DataMember]
		public int UserID
		{
			get;
			set;
		}

		/// <summary>
		/// The username of the account that is logged in. This property will be the string <b>anonymous</b> when the user account is the Anonymous account.
		/// </summary>
		[DataMember]
		public string Username
		{
			get;
			set;
		}

		[DataMember]
		public string SessionID
		{
			get;
			set;
		}

		[DataMember]
		public bool EffectivePremiumStatus
		{
			get;
			set;
		}

		[DataMember]
		public bool ActualPremiumStatus
		{
			get;
			set;
		}

		[DataMember]
		public int SubscriptionToken
		{
			get;
			set; 
		}

		[DataMember]
		public string Token
		{
			get;
			set; 
		}

		[DataMember]
		public string EmailAddress
		{
			get; 
			set;
		}

		/// <summary>
		/// The date and time in UTC that this authentication session was created on.
		/// </summary>
		public DateTime DateCreated
		{
			get;
			set;
		}

		/// <summary>
		/// The date and time in UTC that this authentication session was last active on.
		/// </summary>
		public DateTime DateLastActive
		{
			get;
			set;
		}

		/// <summary>
		/// The date and time in UTC that this authentication session was last refreshed on.
		/// </summary>
		public DateTime DateRefreshed
		{
			get;
			set;
		}

		/// <summary>
		/// Gets a value indicating whether or not the session is expired.
		/// </summary>
		public bool IsExpired
		{
			get { return DateTime.UtcNow.Subtract(DateRefreshed).TotalSeconds > 10.0; }
		}
		#endregion

		#region Constructor
		/// <summary>
		/// Initializes a new instance of the <see cref="AuthenticationSession"/> class.
		/// </summary>
		public AuthenticationSession()
		{
			DateCreated = DateTime.UtcNow;
			DateRefreshed = DateTime.UtcNow;
		}
		#endregion

		#region Public Methods
		/// <summary>
		/// Sets this session's last active date to now.
		/// </summary>
		public void RecordActivity()
		{
			DateLastActive = DateTime.UtcNow;
		}
		#endregion
		#region Static Fields
		/// <summary>
		/// Represents the anonymous session.
		/// </summary>
		public static readonly AuthenticationSession Anonymous = new AuthenticationSession(); 
		#endregion
	}
}
