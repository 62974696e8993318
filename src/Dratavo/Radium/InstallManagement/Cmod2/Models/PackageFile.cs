/*
 * Describes one file of a package. RelativePath, Fingerprint and DefaultInstall are read and
 * written as XML attributes, while Group and FullPath are not and must be filled in by the code
 * that loads the package. JSEngine matches RelativePath case-insensitively and Group exactly.
 * RelativePath, Group and DefaultInstall raise PropertyChanged on every set, even when the value
 * is unchanged; FullPath and Fingerprint do not.
 */
using System.ComponentModel;

namespace Dratavo.Radium.InstallManagement.Cmod2.Models
{
    using System.Xml.Serialization;
    using System.IO;

    using System.Diagnostics;

    /// <summary>
    /// Shows FullPath for this object in the debugger.
    /// </summary>
    [DebuggerDisplay("{FullPath}")]
    public class PackageFile  : INotifyPropertyChanged
    {
        #region Fields

        private string _relativePath;
        private string _group;
        /// <summary>
        /// Files install by default; XmlSerializer keeps this true when the DefaultInstall
        /// attribute is absent.
        /// </summary>
        private bool _install = true;
        #endregion Fields
        #region Function Implementations

        /// <summary>
        /// Needed by XmlSerializer to create instances.
        /// </summary>
        public PackageFile()
        { }

        /// <summary>
        /// Constructor for Packagefile
        /// </summary>
        /// <param name="fullPath"></param>
        /// <param name="relativePath"></param>
        public PackageFile(string fullPath, string relativePath)
        {
            this.RelativePath = relativePath;
            this.FullPath = fullPath;
        }
        #endregion Function Implementations
        #region Properties

        /// <summary>
        /// File's name
        /// </summary>
        [XmlAttribute("RelativePath")]
        public string RelativePath
        {
            get
            {
                return this._relativePath;
            }
            set
            {
                this._relativePath = value;
                this.OnPropertyChanged("RelativePath");
            }
        }

        /// <summary>
        /// Option Group if any
        /// </summary>
        [XmlIgnore]
        public string Group
        {
            get
            {
                return this._group;
            }
            set
            {
                this._group = value;
                this.OnPropertyChanged("Group");
            }
        }

        /// <summary>
        /// Location on disk that JSEngine hands out as the copy source.
        /// </summary>
        [XmlIgnore]
        public string FullPath { get; set; }

        /// <summary>
        /// fileMurmur2Hash
        /// </summary>
        [XmlAttribute("Fingerprint")]
        public long Fingerprint { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether we should install the file by default
        /// Default Value: true
        /// </summary>
        [XmlAttribute("DefaultInstall")]
        public bool DefaultInstall
        {
            get
            {
                return this._install;
            }
            set { this._install = value; this.OnPropertyChanged("DefaultInstall"); }
        }
        #endregion Properties

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
