/*
 * Deletes a modpack by id; operationId is optional and defaults to null.
 */
using System.Threading.Tasks;

namespace Dratavo.Radium.Modpacks.Delete
{
    public interface IModpacksDeletionService
    {
        Task DeleteModpackAsync(string modpackId, string operationId = null);
    }
}
