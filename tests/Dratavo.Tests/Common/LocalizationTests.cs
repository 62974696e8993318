/*
 * Reads every public static string property of the generated localization class through reflection
 * and fails with the names of those that are null or empty. It also checks that one message
 * formats its placeholder with the given loader name.
 */
using System.Linq;
using System.Reflection;
using Dratavo.FenlaLia.Localization;
using Xunit;

namespace Dratavo.Tests.Common
{
    public class LocalizationTests
    {
        [Fact]
        public void EveryStringOfTheGeneratedClassIsInTheEmbeddedResource()
        {
            var missing = typeof(Dratavo_Radium_Localization_L)
                .GetProperties(BindingFlags.Public | BindingFlags.Static)
                .Where(p => p.PropertyType == typeof(string))
                .Where(p => string.IsNullOrEmpty((string)p.GetValue(null)))
                .Select(p => p.Name)
                .ToArray();

            Assert.Empty(missing);
            // The placeholder in the message is replaced by "Forge".
            Assert.Equal("Downloading Forge...", string.Format(Dratavo_Radium_Localization_L.Minecraft_InstallStep_Downloading_Modloader, "Forge"));
        }
    }
}
