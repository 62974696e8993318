using System.Runtime.Serialization;

namespace Dratavo.ServiceAuthentication.Models
{
	/// <summary>
	/// Represents a request to check if a username is available.
	/// </summary>
	[DataContract]
	public class CheckUsernameAvailabilityRequest
	{
		#region Public Properties
		/// <summary>
		/// Gets or sets the username to check the availability of.
		/// </summary>
		[DataMember]
		public string Username
		{
			get;
			set;
		}
		#endregion
	}
}
