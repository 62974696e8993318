using System.Runtime.Serialization;

namespace Dratavo.ServiceAuthentication.Models
{
	/// <summary>
	/// Represents a legacy authentication token.
	/// </summary>
	[DataContract(Namespace="urn:Dratavo.ClientService:v1")]
	public sealed class LegacyAuthenticationToken
	{
		#region Constants
		/// <summary>
		/// The SOAP header name.
		/// </summary>
		public const string HeaderName = "AuthenticationContext";
		
		/// <summary>
		/// The SOAP header namespace. 
		/// </summary>
		public const string HeaderNamespace = "urn:Dratavo.ClientService:v1";
		#endregion

		#region Static Fields
		private static LegacyAuthenticationToken _outgoing;
		#endregion

		#region Properties
		/// <summary>
		/// Gets or sets the username.
		/// </summary>
		[DataMember]
		public string Username
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the password.
		/// </summary>
		[DataMember]
		public string Password
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets a value indicating whether or not authentication should be anonymous.
		/// </summary>
		public bool IsAnonymous
		{
			get;
			set;
		}
		#endregion

		#region Public Methods
		/// <summary>
		/// Creates an authentication token instance from the given username and password headers.
		/// </summary>
		/// <param name="username">The username in the authentication headers.</param>
		/// <param name="encryptedPassword">The encrypted password in the authentication headers.</param>
		/// <returns>The header instance.</returns>
		public static LegacyAuthenticationToken FromHeaders(string username, string encryptedPassword)
		{
			return new LegacyAuthenticationToken { Username = username, Password = encryptedPassword };
		}

		/// <summary>
		/// Initializes the outgoing authentication token instance.
		/// </summary>
		/// <param name="username">The legacy username.</param>
		/// <param name="plainTextPassword">The legacy plaintext password.</param>
		public static void Initialize(string username, string plainTextPassword)
		{
			// Create the outgoing token instance.
			_outgoing = new LegacyAuthenticationToken
			{
				Username = username,
				Password = AuthenticationEncryption.EncryptPassword(plainTextPassword)
			};
		}
		#endregion

		#region Static Properties
		/// <summary>
		/// Gets or sets the outgoing legacy authentication token.
		/// </summary>
		public static LegacyAuthenticationToken Outgoing
		{
			get { return _outgoing; }
			set { _outgoing = value; }
		}
		#endregion
	}
}
