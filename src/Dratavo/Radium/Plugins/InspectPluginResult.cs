using System;
using System.Runtime.Serialization;
using Dratavo.AddonService.DataModels.Client;
using Dratavo.Common.Base;
using Dratavo.Radium.Games;
using Newtonsoft.Json;

namespace Dratavo.Radium.Plugins {
    /// <summary>
    /// A serializable class that contains the result of an inspected plugin.
    /// </summary>
    [Serializable]
    public class InspectPluginResult : BaseClass {
        #region Properties

        private bool _isErrored;

        /// <summary>
        /// Gets or sets a value indicating whether errors occurred in the process of inspecting the plugin.
        /// </summary>
        public bool IsErrored {
            get { return _isErrored; }
            set {
                _isErrored = value;
            }
        }

        /// <summary>
        /// Stored exception must itself be serializable for this result to marshal back across the
        /// appdomain boundary.
        /// </summary>
        private Exception _exception;

        /// <summary>
        /// Gets or sets the exception that was thrown during plugin inspection.
        /// </summary>
        public Exception Exception {
            get { return _exception; }
            set {
                _exception = value;
            }
        }

        /// <summary>
        /// Set from the manifest module name, which is the file name with extension, and is the
        /// short name used elsewhere to match plugins.
        /// </summary>
        private string _name;

        /// <summary>
        /// Gets or sets the short filename of the plugin.
        /// </summary>
        public string Name {
            get { return _name; }
            set {
                _name = value;
            }
        }

        private string _friendlyName;

        /// <summary>
        /// Gets or sets the friendly name of the plugin.
        /// </summary>
        public string FriendlyName {
            get { return _friendlyName; }
            set {
                _friendlyName = value;
            }
        }

        private string _path;

        /// <summary>
        /// Gets or sets the installed path of the plugin.
        /// </summary>
        public string Path {
            get { return _path; }
            set {
                _path = value;
            }
        }

        private Version _version;

        /// <summary>
        /// Gets or sets the assembly version of the plugin.
        /// </summary>
        public Version Version {
            get { return _version; }
            set {
                _version = value;
            }
        }

        /// <summary>
        /// Compared between runs to detect a changed file; it is the local-time write stamp taken
        /// from the FileInfo when inspected.
        /// </summary>
        private DateTime _lastUpdated;

        /// <summary>
        /// Gets or sets the date/time the file was last changed. This is used
        /// as an indicator that the file has changed between runs.
        /// </summary>
        public DateTime LastUpdated {
            get { return _lastUpdated; }
            set {
                _lastUpdated = value;
            }
        }

        private Guid _guid;

        /// <summary>
        /// Gets or sets the GUID of the plugin.
        /// </summary>
        public Guid Guid {
            get { return _guid; }
            set {
                _guid = value;
            }
        }

        private bool _isUserOverride;

        /// <summary>
        /// Gets or sets a value indicating whether this plugin is a user override.
        /// </summary>
        public bool IsUserOverride {
            // Only IsUserOverride, IsRequired and IsEnabled raise property change notifications;
            // the other properties update silently, so bindings to them do not refresh after
            // construction.
            get { return _isUserOverride; }
            set {
                _isUserOverride = value;
                OnPropertyChanged(nameof(IsUserOverride));
            }
        }

        private bool _isRequired;

        /// <summary>
        /// Gets or sets a value indicating whether this plugin is required.
        /// </summary>
        public bool IsRequired {
            get { return _isRequired; }
            set {
                _isRequired = value;
                OnPropertyChanged(nameof(IsRequired));
            }
        }

        private string _fullName;

        /// <summary>
        /// Gets or sets the full name of the plugin.
        /// </summary>
        public string FullName {
            get { return _fullName; }
            set {
                _fullName = value;
            }
        }


        private int _gameID;

        /// <summary>
        /// Gets or sets the game ID this plugin is associated with
        /// </summary>
        public int GameID {
            get { return _gameID; }
            set {
                _gameID = value;
            }
        }

        /// <summary>
        /// Gets the associated <see cref="Game" /> for this plugin
        /// </summary>
        [IgnoreDataMember]
        [JsonIgnore]
        public Game Game => GameDatabase.Instance.GetByKey(_gameID);

        private bool _isEnabled;

        /// <summary>
        /// Gets or sets a value indicating whether this plugin is enabled.
        /// </summary>
        public bool IsEnabled {
            get { return _isEnabled; }
            set {
                _isEnabled = value;
                OnPropertyChanged(nameof(IsEnabled));
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="InspectPluginResult"/> class.
        /// </summary>
        public InspectPluginResult() {
            // Defaults to required, so any result not overwritten by a plugin attribute, including
            // errored results, is treated as required. This also raises PropertyChanged during
            // construction.
            IsRequired = true;
        }

        #endregion

    }
}
