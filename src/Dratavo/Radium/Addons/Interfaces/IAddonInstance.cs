using Dratavo.AddonService.DataModels.Client;
using Dratavo.Radium.DesktopService.Features.Mods.Events;
using FS=Dratavo.Friends.Enums;

namespace Dratavo.Radium.Addons.Interfaces
{
    /// <summary>
    /// IAddonInstance provides accessors for common properties required by the
    /// ModListViewModel and AddonInstanceViewModel classes.
    /// </summary>
    public interface IAddonInstance
    {
        /// <summary>
        /// ParentAddon represents the Addon instance that the installed addon
        /// instance relates to.
        /// </summary>
        Addon ParentAddon { get; }

        /// <summary>
        /// CurrentFile represents the current AddonFile installed.
        /// </summary>
        AddonFile CurrentFile { get; }

        /// <summary>
        /// ID represents a unique string of the parent addon ID.
        /// </summary>
        int ID { get; }
    }
}
