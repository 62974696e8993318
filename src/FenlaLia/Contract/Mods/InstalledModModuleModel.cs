namespace FenlaLia.Contract.Mods {
    /// <summary>
    /// Mod file module
    /// </summary>
    public class InstalledModModuleModel {
        /// <summary>
        /// Debug name of the module
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Path for the module
        /// </summary>
        public string Path { get; private set; }

        /// <summary>
        /// Immutable after construction. Name and path are stored as given, with no check for null
        /// or empty values.
        /// </summary>
        public InstalledModModuleModel(string name, string path) {
            Name = name;
            Path = path;
        }
    }
}
