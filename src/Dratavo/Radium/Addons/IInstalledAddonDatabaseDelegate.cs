using Dratavo.Radium.DesktopService.Features.Mods.Events;
using JetBrains.Annotations;

namespace Dratavo.Radium.Addons
{
    /// <summary>
    /// IInstalledAddonDatabaseDelegate provides a method called when
    /// an AddonInstance has been updated.
    /// </summary>
    public interface IInstalledAddonDatabaseDelegate
    {

        /// <summary>
        /// OnAddonInstanceUpdated is called when an AddonInstance
        /// has been updated.
        /// </summary>
        /// <param name="instance"></param>
        /// <param name="addonIds"></param>
        void OnAddonInstanceUpdated([NotNull] AddonInstance instance, params InstalledAddonsChangedReason[] addonIds);
    }
}
