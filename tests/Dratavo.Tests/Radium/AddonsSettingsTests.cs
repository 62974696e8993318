using System;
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

            foreach (var settings in new[] { AddonsSettings.FromJson(json), AddonsSettings.FromJson(JObject.Parse(json)) })
            {
                Assert.Equal(3, settings.SimultaneousDownloads);
                Assert.Equal(30, settings.DownloadTimeoutInSecs);
                Assert.Null(settings.BackupSpaceInBytes);
            }
        }

        [Fact]
        public void BadSettingsReportAnExample()
        {
            var ex = Assert.Throws<Exception>(() => AddonsSettings.FromJson("{\"simultaneousDownloads\":\"many\"}"));

            Assert.Contains("simultaneousDownloads", ex.Message);
            Assert.NotNull(ex.InnerException);
        }
    }
}
