/*
 * Formats an addon or project instance as its name and ModID wrapped in single quotes, as in 'Name
 * (ModID)', and returns an empty string for a null instance.
 */
using Dratavo.Domain.Projects;
using Dratavo.Radium.Addons;

namespace Dratavo.Radium.Extensions
{
    public static class InstalledAddonExtension
    {
        public static string GetDebugInfo(this AddonInstance addon)
        {
            return addon != null ? $@"'{addon.Name} ({addon.ModID})'" : string.Empty;
        }

        public static string GetDebugInfo(this ProjectInstance addon)
        {
            return addon != null ? $@"'{addon.Name} ({addon.ModID})'" : string.Empty;
        }
    }
}
