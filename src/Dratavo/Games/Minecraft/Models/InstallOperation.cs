/*
 * Pairs an install token with an optional project operation context; the token can be replaced
 * later, while the request is fixed at construction.
 */
using Dratavo.Radium.InstallManagement;
using Dratavo.Domain.Projects.Operation;

namespace Dratavo.Games.Minecraft.Models
{
    public sealed class InstallOperation
    {
        public InstallOperation(InstallToken token, ProjectOperationContext request = null)
        {
            Token = token;
            Request = request;
        }

        public InstallToken Token { get; set; }
        public ProjectOperationContext? Request { get; }
    }
}
