/*
 * Contract for parsing a file into a JObject, with success reported by the return value.
 */
namespace Dratavo.Common.IO
{
    using Newtonsoft.Json.Linq;

    public interface IJsonFileParser
    {
        bool TryParse(string filePath, out JObject json);
    }
}
