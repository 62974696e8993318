using Dratavo.Common;
using Dratavo.Logging;
using System;
using System.Linq;

namespace Dratavo.Radium.Security
{
    /// <summary>
    /// Load throws on a missing, empty, corrupted or undecryptable file instead of returning null,
    /// so callers that can meet such files should check Exists first or catch. Save is lossy and
    /// meant only for user settings that this installation reads back, so a file written here
    /// should not be expected to open in another installation or to last. Delete only removes the
    /// file and its cached copy.
    /// </summary>
    public interface IProtectedFileHelper
    {
        /// <summary>
        /// Loads the settings from the ProtectedFile and converts it back to the 
        /// original type.
        /// </summary>
        /// <typeparam name="T">Type to convert the loaded file back to.</typeparam>
        /// <param name="filename">Load the settings from this filename.</param>
        /// <returns>T the settings obtained by the file.</returns>
        /// <exception cref="CryptographicException">Thrown when the salt is incorrect or key exchange is broken.</exception>
        /// <exception cref="ArgumentNullException">Thrown when file had a size of zero.</exception>
        /// <exception cref="ArgumentException">Thrown when file contents are corrupted.</exception>
        /// <exception cref="FileNotFoundException">Thrown when file could not be found on disk.</exception>
        /// <exception cref="JsonSerializationException">Thrown when enter type could not be desearialized.</exception>
        T Load<T>(string filename) where T : class;

        /// <summary>
        /// Saves the settings to the passed in file.
        /// This is lossy and this should only be used to store user settings.  Do not
        /// use this for other cases where the file should last or need to be opened by 
        /// different installations of the application.
        /// </summary>
        void Save<T>(string filename, T obj);

        /// <summary>
        /// Deletes the file and removes it from any caches.  This does nothing for the rest of the system.
        /// </summary>
        void Delete(string filename);

        /// <summary>
        /// Does the file exist?
        /// </summary>
        bool Exists(string filename);
    }
}
