namespace Dratavo.ServiceAuthentication.Models
{
	/// <summary>
	/// Handles encryption of authentication passwords.
	/// </summary>
	public static class AuthenticationEncryption
	{
		#region Constants
		private const string OutgoingEncryptionSeed = "0000000000000000000000000000000000000000000000000000000000000000";
		#endregion

		#region Static Methods
		/// <summary>
		/// Encrypts a plaintext password.
		/// </summary>
		/// <param name="plainTextPassword">The plain text password to encrypt.</param>
		/// <returns>The encrypted password.</returns>
		public static string EncryptPassword(string plainTextPassword)
		{
			return OutgoingCipher.Encrypt(plainTextPassword);
		}
		#endregion

		#region Static Fields
		private static readonly StringCipher OutgoingCipher = new StringCipher(OutgoingEncryptionSeed); 
		#endregion
	}
}
