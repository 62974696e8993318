using System;

using Dratavo.Domain.Projects;
using Dratavo.Radium.Addons;

namespace Dratavo.Radium.InstallManagement
{
    /// <summary>
    /// Provides a consistent interface for interacting with Projects and AddonInstances.
    /// </summary>
    public class ProjectAdapter
    {
        /// <summary>
        /// Exactly one of these two fields is set, depending on which constructor was used.
        /// </summary>
        private readonly Project _project;
        private readonly AddonInstance _addonInstance;

        /// <summary>
        /// Create a project adapter for a project which is not from an addon instance.
        /// </summary>
        public ProjectAdapter(Project project)
        {
            _project = project;
        }

        /// <summary>
        /// Create a project adapter for a project which *is* from an addon instance.
        /// </summary>
        public ProjectAdapter(AddonInstance addonInstance)
        {
            _addonInstance = addonInstance;
        }
        
        /// <summary>
        /// Gets the project ID of the project this instance represents.
        /// </summary>
        public int ProjectId => _project?.Id ?? _addonInstance?.ModID ?? throw new InvalidOperationException("No internal project object");

        /// <summary>
        /// Gets the name of the project this instance represents.
        /// </summary>
        public string Name => _project?.Name ?? _addonInstance?.Name ?? throw new InvalidOperationException("No internal project object");

        /// <summary>
        /// Gets whether this instance has an affiliated addon instance.
        /// </summary>
        public bool IsInstalled => _addonInstance != null;

        /// <summary>
        /// Gets the metadata about the internal project object.
        /// </summary>
        public Project ProjectMetadata => _project ?? _addonInstance.Mod ?? throw new InvalidOperationException("No internal project object");

        /// <summary>
        /// Gets the internal object used to track this project.
        /// </summary>
        public T GetInternalObject<T>()
            where T : class
        {
            // Returns null when the requested object is the one this adapter was not built with.
            if (typeof(T) == typeof(Project)) return (T)(object)_project;
            // The cast through object is needed because T is generic; only Project and
            // AddonInstance are accepted.
            if (typeof(T) == typeof(AddonInstance)) return (T)(object)_addonInstance;
            throw new InvalidOperationException("Unsupported type");
        }

        /// <summary>
        /// Sets the install token on the addon instance.
        /// </summary>
        public void SetInstallToken(InstallToken installToken)
        {
            // Do nothing if this does not have an addon instance.
            if (_addonInstance == null)
                return;

            _addonInstance.InstallToken = installToken;
        }
    }
}
