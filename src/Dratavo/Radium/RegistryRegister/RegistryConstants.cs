namespace Dratavo.Radium.RegistryRegister
{
	/// <summary>
	/// Paths here are relative to a root key. Under a scheme key, shell\open\command holds the
	/// launch command line.
	/// </summary>
	public class RegistryConstants
	{
		public const string kClassesRegistryKey = @"Software\Classes";
		public const string kOpenPath = @"shell\open";
		public const string kCommandPath = "command";

		/// <summary>
		/// Name of the string value that allows Windows to know a URL handler is supported by this client
		/// </summary>
		public const string URLProtocolName = "URL Protocol";

		/// <summary>
		/// Trade127 - Add FriendlyAppName value to our registry entry so that confirmation dialogs show a friendly name
		/// </summary>
		public const string kFriendlyAppNameKey = "FriendlyAppName";
		public const string kFriendlyAppNameValue = "LandeZo";
	}
}
