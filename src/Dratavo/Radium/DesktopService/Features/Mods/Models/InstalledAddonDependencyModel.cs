using Dratavo.Radium.DesktopService.Framework;

namespace Dratavo.Radium.DesktopService.Features.Mods.Models
{
    /// <summary>   Model that represents an installed addon's dependencies. </summary>

	public class InstalledAddonDependencyModel : IDesktopServiceModel
	{
        /// <summary>   Gets the addon identifier. </summary>
        ///
        /// <value> The addon identifier. </value>

        public int AddonId { get; private set; }

        /// <summary>   Gets the dependencies of the addons this addon requires to function properly. </summary>
        ///
        /// <value> The parent dependencies. </value>

        public string[] ParentDependencies { get; private set; }

        /// <summary>   Gets the dependencies of the addons that require this addon to function properly. </summary>
        ///
        /// <value> The child dependencies. </value>

        public string[] ChildDependencies { get; private set; }

        /// <summary>   Initializes a new instance of the <see cref="InstalledAddonDependencyModel"/> class. </summary>
        ///
        /// <param name="addonId">              Identifier for the addon. </param>
        /// <param name="parentDependencies">   The parent dependencies. </param>
        /// <param name="childDependencies">    The child dependencies. </param>

        public InstalledAddonDependencyModel(int addonId, string[] parentDependencies, string[] childDependencies)
		{
            // The arrays are stored as given; null is not checked, so callers must handle null
            // dependency lists.
            AddonId = addonId;
            ParentDependencies = parentDependencies;
            ChildDependencies = childDependencies;
		}
	}
}
