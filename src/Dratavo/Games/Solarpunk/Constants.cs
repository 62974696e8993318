/*
 * Holds the file extensions the scanner accepts as mod files.
 */
namespace Dratavo.Games.Solarpunk
{
    internal class Constants
    {
        public static readonly string[] SupportedModFileExtensions = { ".pak" };
    }
}
