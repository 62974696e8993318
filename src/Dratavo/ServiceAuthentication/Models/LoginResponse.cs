using System.Runtime.Serialization;

namespace Dratavo.ServiceAuthentication.Models
{
	/// <summary>
	/// Represents the response of a <see cref="LoginRequest"/>.
	/// </summary>
	[DataContract]
	public class LoginResponse
	{
		#region Public Properties
		/// <summary>
		/// Gets or sets the <see cref="AuthenticationStatus"/>.
		/// </summary>
		[DataMember]
		public AuthenticationStatus Status
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the <see cref="AuthenticationSession"/>.
		/// </summary>
		[DataMember]
		public AuthenticationSession Session
		{
			get;
			set;
		}
		#endregion
	}
}
