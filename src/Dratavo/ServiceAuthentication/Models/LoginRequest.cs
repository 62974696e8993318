using System.Runtime.Serialization;

namespace Dratavo.ServiceAuthentication.Models
{
	/// <summary>
	/// Represents a request to login.
	/// </summary>
	[DataContract]
	public class LoginRequest
	{
		#region Public Properties
		/// <summary>
		/// Gets or sets the username to login with.
		/// </summary>
		[DataMember]
		public string Username
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the encrypted password to login with.
		/// </summary>
		[DataMember]
		public string EncryptedPassword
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
		#endregion
	}
}
