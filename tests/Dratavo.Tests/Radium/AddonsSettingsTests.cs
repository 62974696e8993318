/*
 * Checks AddonsSettings.FromJson on a JSON string and on a parsed JObject, and its error on a
 * value of the wrong type. Also checks that TypeConverter.ConvertType turns a JArray into an array
 * but fails for a HashSet target.
 */
using System;
using System.Collections.Generic;
using Dratavo.Radium.Desktop.Framework;
using Dratavo.Radium.DesktopService.Features.Mods.Settings.Addons;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Dratavo.Tests.Radium
{
    public class AddonsSettingsTests
    {
        [Fact]
        public void SettingsAreReadFromStringOrObjectAndUnsetValuesStayNull()
        {
            const string json = "{\"simultaneousDownloads\":3,\"downloadTimeoutInSecs\":30}";

            // Both overloads must give the same values from the same document.
            foreach (var settings in new[] { AddonsSettings.FromJson(json), AddonsSettings.FromJson(JObject.Parse(json)) })
            {
                Assert.Equal(3, settings.SimultaneousDownloads);
                Assert.Equal(30, settings.DownloadTimeoutInSecs);
                // The key is absent from the JSON, so the nullable property stays null instead of
                // becoming zero.
                Assert.Null(settings.BackupSpaceInBytes);
            }
        }

        [Fact]
        public void BadSettingsReportAnExample()
        {
            // "many" cannot become a number; the message names the key and the conversion error is
            // kept as the inner exception.
            var ex = Assert.Throws<Exception>(() => AddonsSettings.FromJson("{\"simultaneousDownloads\":\"many\"}"));

            Assert.Contains("simultaneousDownloads", ex.Message);
            Assert.NotNull(ex.InnerException);
        }

        [Fact]
        public void ACollectionConvertsToAnArrayAndNamesTheCauseForOtherCollectionTargets()
        {
            Assert.Equal(new[] { 1, 2 }, TypeConverter.ConvertType(JArray.Parse("[1,2]"), typeof(int[])));

            // A HashSet target fails with an InvalidCastException wrapped in an Exception whose
            // message names the type.
            var ex = Assert.Throws<Exception>(() => TypeConverter.ConvertType(JArray.Parse("[1,2]"), typeof(HashSet<int>)));

            Assert.Contains("HashSet", ex.Message);
            Assert.IsType<InvalidCastException>(ex.InnerException);
        }
    }
}
