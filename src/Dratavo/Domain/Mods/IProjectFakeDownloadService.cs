/*
 * Performs an asynchronous download request for a mod file, optionally with extra headers; headers
 * defaults to null.
 */
using System.Collections.Specialized;
using System.Net.Http;
using System.Threading.Tasks;
using Dratavo.Domain.Mods.Files;

namespace Dratavo.Domain.Mods
{
    public interface IProjectFakeDownloadService
    {
        Task DownloadAsync(ModFile file, NameValueCollection headers = null);
    }
}
