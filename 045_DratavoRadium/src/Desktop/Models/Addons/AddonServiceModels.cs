using System.ServiceModel;

using Dratavo.Common;

using Dratavo.Radium.Federation;
using Dratavo.Radium.ServiceModels;
using Dratavo.Radium.Session;


namespace Dratavo.Radium.Desktop.Models.Addons
{
    // ==================================================

    public enum InstallAddonResult
    {
        Success
    }

    // --------------------------------------------------

    public enum RemoveAddonResult
    {
        Success
    }

    // --------------------------------------------------

    public enum BrowsableAddonSort
    {
        /// <summary>
        /// Sort orders for browsable add-ons.
        /// </summary>
        Featured,
        Popularity,
        LastUpdated,
        Name,
        Author,
        TotalDownloads,
        Category,
        GameVersion
    }

    // ==================================================
}
