/*
 * Keeps a list of files, each paired with a Version, where lookup, add and remove all match
 * entries by the file's short name through Find.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Dratavo.Radium.Plugins {
    public class MissingDotNetDependencyPlugins {
        private readonly List<MissingPluginInfo> _filesWithDependency = new List<MissingPluginInfo>();

        public MissingPluginInfo[] GetAll() {
            return _filesWithDependency.ToArray();
        }

        public bool Contains(string fileShortName) {
            return Find(fileShortName) != null;
        }

        public MissingPluginInfo Find(string fileShortName) {
            // Returns the first entry whose FileInfo.Name equals the argument case-sensitively, or
            // null; directories are ignored.
            return _filesWithDependency.FirstOrDefault(f => f.File.Name == fileShortName);
        }

        public void AddOrReplace(FileInfo file, Version version) {
            // Adds only when no entry shares the short name; an existing entry keeps its original
            // file and version.
            if (Find(file.Name) == null) {
                _filesWithDependency.Add(new MissingPluginInfo(file, version));
            }
        }

        public bool Remove(FileInfo file) {
            // Matches by name, so a different FileInfo with the same short name removes the stored
            // entry.
            var existing = Find(file.Name);
            if(existing == null) {
                return false;
            }
            _filesWithDependency.Remove(existing);
            return true;
        }

        public bool Any() {
            return _filesWithDependency.Any();
        }

        public bool IsEmpty() {
            return !Any();
        }
    }

    public class MissingPluginInfo {
        public Version NetVersion { get; }
        public FileInfo File { get; }

        public MissingPluginInfo(FileInfo file, Version netVersion) {
            NetVersion = netVersion;
            File = file;
        }
    }
}
