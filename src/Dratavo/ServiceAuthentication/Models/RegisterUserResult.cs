using System.Runtime.Serialization;

namespace Dratavo.ServiceAuthentication.Models
{
	/// <summary>
	/// Represents the result of a register user operation.
	/// </summary>
	[DataContract]
	public class RegisterUserResult
	{
		#region Public Properties
		/// <summary>
		/// Gets or sets the status of the operation.
		/// </summary>
		[DataMember]
		public RegisterUserStatus Status
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the newly generated user id.
		/// </summary>
		[DataMember]
		public int UserID
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the authenticated session ID.
		/// </summary>
		[DataMember]
		public string SessionID
		{
			get;
			set;
		}
		#endregion
	}
}
