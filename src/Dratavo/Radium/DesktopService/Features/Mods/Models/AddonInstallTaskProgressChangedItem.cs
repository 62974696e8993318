/*
 * This is a read-only record of one add-on install task progress change, filled once in the
 * constructor. A null game instance id becomes an empty string, because Nullable<Guid>.ToString
 * returns an empty string when there is no value. A null token gives a null Token through
 * ToInstallTokenModel.
 */
using Dratavo.Radium.DesktopService.Features.Mods.Events;
using Dratavo.Radium.DesktopService.Features.Mods.Extensions;
using Dratavo.Radium.InstallManagement;

namespace Dratavo.Radium.DesktopService.Features.Mods.Models
{
    public class AddonInstallTaskProgressChangedItem
    {
        public AddonInstallTaskProgressChangedItem(InstallTaskProgressReason reason, int addonId, System.Guid? gameInstanceID, InstallToken token)
        {
            this.Reason = reason;
            this.AddonId = addonId;
            GameInstanceGuid = gameInstanceID.ToString();
            Token = token.ToInstallTokenModel();
        }

        public InstallTaskProgressReason Reason { get; private set; }
        public int AddonId { get; private set; }
        public string GameInstanceGuid { get; private set; }
        public InstallTokenModel Token { get; private set; }
    }
}
