/*
 * Keeps persisted plugin scan results keyed by plugin name, through the BaseSettings base with its
 * settings file name and interval. UpdateScans merges each freshly scanned result with the stored
 * one, carrying user choices forward, then replaces the stored entry. It always raises the change
 * and saves, even on failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dratavo.Logging;
using Dratavo.Radium.Addons;
using Dratavo.Radium.Games;
using Dratavo.Radium.Settings;

namespace Dratavo.Radium.Plugins
{
    [Serializable]
	[System.Reflection.Obfuscation(Exclude = true, ApplyToMembers = true)]
    public class RadiumPluginSettings : BaseSettings<RadiumPluginSettings>
    {
        private Dictionary<string, InspectPluginResult> _pluginData = new Dictionary<string, InspectPluginResult>();

        public Dictionary<string, InspectPluginResult> PluginData
        {
            get
            {
                return _pluginData;
            }
            set
            {
                _pluginData = value;
                OnPropertyChanged(nameof(PluginData));
            }
        }
		
		public RadiumPluginSettings()
			: base("Plugin.settings", TimeSpan.FromSeconds(10))
		{
			if(_pluginData == null)
			{
				_pluginData = new Dictionary<string, InspectPluginResult>();
			}
		}

        /// <summary>
        /// Each result is matched to stored data by name, or by Guid when the name changed. Stored
        /// enabled and override flags carry over unless the stored entry was required and the new
        /// one is not. Example: stored enabled and not required, new one disabled and not required,
        /// gives enabled.
        /// </summary>
        public void UpdateScans(List<InspectPluginResult> results)
        {
            try
            {
                foreach (var result in results)
                {
                    InspectPluginResult pluginData;
                    if (!PluginData.TryGetValue(result.Name, out pluginData))
                    {
                        // If we can't find it by its name, attempt to find a name with a matching Guid, this is used when a plugin name changes.
                        pluginData = PluginData.Values.FirstOrDefault(r => r.Guid == result.Guid);
                    }

                    if (pluginData != null)
                    {
                        // Don't revert Required file to non-required
                        if (!pluginData.IsRequired || result.IsRequired)
                        {
                            result.IsUserOverride = pluginData.IsUserOverride || result.IsUserOverride;
                            result.IsEnabled = pluginData.IsEnabled || result.IsRequired;
						    Logger.Info(result.FriendlyName + " Plugin, Enabled set to " + result.IsEnabled.ToString() + " in UpdateScans(1)");
                        }

                        // For this one plugin name, a change in its required flag overrides the
                        // step above: it stays enabled only if the user overrode it and it was
                        // enabled before.
                        if (pluginData.Name == "FenlaLia.Plugins.Addons.dll" && pluginData.IsRequired != result.IsRequired)
                        {
                            result.IsEnabled = result.IsUserOverride && pluginData.IsEnabled;
						    Logger.Info(result.FriendlyName + " Plugin, Enabled set to " + result.IsEnabled.ToString() + " in UpdateScans(2)");
                        }

                        // ToList takes a snapshot before removing, since the dictionary cannot
                        // change while it is enumerated. Removing by result.Name as well drops a
                        // stored entry with this name but another Guid, so the Add below cannot
                        // hit a duplicate key.
                        foreach (var existingData in PluginData.Values.Where(r => r.Guid == result.Guid).ToList())
                        {
                            PluginData.Remove(existingData.Name);
                        }
                        PluginData.Remove(result.Name);
                    }

                    // If this plugin is still disabled and not user-overridden, it is turned on
                    // when add-on game instances exist or the launch is flagged as a migration.
                    if (result.Name == "FenlaLia.Plugins.Addons.dll" && !result.IsEnabled && !result.IsUserOverride)
                    {
                        result.IsEnabled = AddonGameInstance.HasInstances() || RadiumApp.V5MigrationLaunch;
                        Logger.Info(result.FriendlyName + " Plugin, Enabled set to " + result.IsEnabled.ToString() + " in UpdateScans(3)");
                    }
                    
                    PluginData.Add(result.Name, result);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Error updating plugin settings");
            }
            finally
            {
                // PluginData is changed in place, which bypasses the property setter, so the
                // change is raised here. This runs even after an exception has stopped the loop,
                // so a partial merge is saved.
                OnPropertyChanged(nameof(PluginData));
                Save();
            }
        }
    }
}
