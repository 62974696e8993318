/*
 * Immutable result of an addon install. Every property has a private setter and is assigned only
 * in the constructor, and Message stays null when omitted.
 */
using Dratavo.Radium.Addons;

namespace Dratavo.Radium.InstallManagement
{
    public class AddonInstallCompletedEventArgs
    {
		public AddonInstance AddonInstance { get; private set; }
		public AddonInstallCode Code { get; private set; }
		public bool IsUpdate { get; private set; }
		public string Message { get; private set; }

		public AddonInstallCompletedEventArgs(AddonInstance addonInstance, AddonInstallCode code, bool isUpdate, string message = null)
		{
			AddonInstance = addonInstance;
			Code = code;
			IsUpdate = isUpdate;
			Message = message;
		}
	}
}
