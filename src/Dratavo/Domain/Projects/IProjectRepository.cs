using Dratavo.Domain.Projects.Files;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Dratavo.Domain.Projects
{
    /// <summary>
    /// Tracks all projects in memory and on remote server as well as prompts cache updates for older projects.
    /// </summary>
    public interface IProjectRepository
    {
        /// <summary>
        /// Initialize the repository, loading any cached projects into memory.
        /// </summary>
        /// <param name="requireData">True to fetch new data from the service.</param>
        /// <param name="updateRemoteCache">True to force a cache update on the service before fetching data.</param>
        /// <returns></returns>
        Task InitializeAsync(bool requireData, bool updateRemoteCache);

        /// <summary>
        /// Updates a collection of projects using their id.
        /// </summary>
        /// <param name="projectIds">The project Ids to update.</param>
        /// <param name="forceUpdate">True to create a cache update on the service before fetching the new data. This does not support a batch force update.</param>
        /// <returns></returns>
        Task UpdateProjectsAsync(IEnumerable<int> projectIds, bool forceUpdate);

        /// <summary>
        /// Update any projects that are old in the cache.
        /// </summary>
        /// <param name="modFilePairs">The projects and matching files to check if there is a newer version available.</param>
        /// <returns></returns>
        Task UpdateProjectsAndFilesAsync(IEnumerable<ModFilePair> modFilePairs);

        /// <summary>
        /// Get a project file by its id.
        /// </summary>
        /// <param name="projectId">The project id of the project that it belongs to.</param>
        /// <param name="fileID">The file id.</param>
        /// <param name="searchInCache">If true, search in cached file content</param>
        /// <returns></returns>
        ProjectFile GetAddonFileById(int projectId, int fileID, bool searchInCache = true);

        /// <summary>
        /// Get a project by its id.
        /// </summary>
        /// <param name="ID">The project's id to lookup.</param>
        /// <param name="fetchFromService">True to fetch the latest data from the service automatically if it's not in memory.</param>
        /// <param name="forceUpdate">True to perform a cache update on the service and fetch the latest data.</param>
        /// <returns></returns>
        Project GetProjectById(int ID, bool fetchFromService = true, bool forceUpdate = false);

        /// <summary>
        /// Async API for GetProjectById
        /// </summary>
        /// <param name="ID">The project's id to lookup.</param>
        /// <param name="fetchFromService">True to fetch the latest data from the service automatically if it's not in memory.</param>
        /// <param name="forceUpdate">True to perform a cache update on the service and fetch the latest data.</param>
        /// <returns></returns>
        Task<Project> GetProjectByIdAsync(int ID, bool fetchFromService = true, bool forceUpdate = false);

        /// <summary>
        /// Update the cache on the service for a collection of projects.
        /// </summary>
        /// <param name="modFilePairs">The project list to fetch files for.</param>
        /// <returns></returns>
        Task<IEnumerable<ProjectFile>> GetProjectFilesAsync(IEnumerable<ModFilePair> modFilePairs);

   
        /// <summary>
        /// Update the cache on the service for a project's files.
        /// </summary>
        /// <param name="project">The project to fetch files for.</param>
        /// <returns></returns>
        Task UpdateProjectFilesAsync(Project project);
        /// <summary>
        /// Runs maintenance now and then, such as refreshing stale cache entries.
        /// </summary>
        void DoPeriodicTasks();
    }
}
