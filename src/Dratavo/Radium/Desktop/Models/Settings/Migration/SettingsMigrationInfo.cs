using Dratavo.Radium.Desktop.Framework;
using GeneralSettingsInfo = Dratavo.Radium.Desktop.Models.Settings.Laguna.GeneralSettings;
using SessionSettingsInfo = Dratavo.Radium.Desktop.Models.Settings.Laguna.SessionSettings;
using NotificationSettingsInfo = Dratavo.Radium.Desktop.Models.Settings.Laguna.NotificationSettings;
using VoiceSettingsInfo = Dratavo.Radium.Desktop.Models.Settings.Laguna.VoiceSettings;
using IngameSettingsInfo = Dratavo.Radium.Desktop.Models.Settings.Laguna.GlobalIngameSettings;

namespace Dratavo.Radium.Desktop.Models.Settings.Migration
{
    /// <summary>
    /// Represents a single archived laguna settings object.
    /// </summary>
    public class SettingsMigrationInfo : IDesktopAdapterModel
    {
        /// <summary>
        /// Gets or sets the general settings object for this set of settings.
        /// </summary>
        public GeneralSettingsInfo GeneralSettings { get; set; }

        /// <summary>
        /// Gets or sets the session settings object.
        /// </summary>
        public SessionSettingsInfo SessionSettings { get; set; }

        /// <summary>
        /// Gets or sets the notification settings object.
        /// </summary>
        public NotificationSettingsInfo NotificationSettings { get; set; }

        /// <summary>
        /// Gets or sets the voice settings for this collection of settings.
        /// </summary>
        public VoiceSettingsInfo VoiceSettings { get; set; }

        /// <summary>
        /// Gets or sets the ingame settings for this collection of settings.
        /// </summary>
        public IngameSettingsInfo IngameSettings { get; set; }
    }
}
