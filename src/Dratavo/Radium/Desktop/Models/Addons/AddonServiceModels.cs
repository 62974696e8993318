/*
 * Declares the result codes for installing and removing add-ons, each of which has only Success,
 * and the sort orders for browsing add-ons.
 */
using System.ServiceModel;

using Dratavo.Common;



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
        /// <summary>
        /// Members take consecutive values from zero, so Popularity is 1 and GameVersion is 7;
        /// reordering them changes any value already stored as a number.
        /// </summary>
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
