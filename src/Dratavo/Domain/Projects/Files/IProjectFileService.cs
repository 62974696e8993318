namespace Dratavo.Domain.Projects.Files
{
    /// <summary>
    /// A service responsible for retrieving data about project files.
    /// </summary>
    public interface IProjectFileService
    {
        /// <summary>
        /// Returns the query result as a string.
        /// </summary>
        System.Threading.Tasks.Task<string> GetAsync(FileQueryArgs fileQueryArgs);
    }
}
