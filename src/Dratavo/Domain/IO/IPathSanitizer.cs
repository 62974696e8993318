/*
 * Cleans a string for use in a path, replacing characters with "_" by default.
 */
namespace Dratavo.Domain.IO
{
    public interface IPathSanitizer
    {
        string Sanitize(string input, string replacementChar = "_");
    }
}
