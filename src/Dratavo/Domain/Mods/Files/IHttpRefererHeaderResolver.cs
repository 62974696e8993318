/*
 * Produces the value used for an HTTP Referer header.
 */
namespace Dratavo.Domain.Mods.Files
{
    public interface IHttpRefererHeaderResolver
    {
        string Resolve();
    }
}
