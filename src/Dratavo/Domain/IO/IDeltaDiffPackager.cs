/*
 * Game-keyed front for diff-patch packagers, taking a GameId with each call.
 */
namespace Dratavo.Domain.IO
{
    using Dratavo.Domain.Games;
    using Dratavo.Domain.Operation;

    public interface IDeltaDiffPackager
    {
        /// <returns>Unpacked directory path</returns>
        string Unpack(GameId gameId, string patchTargetFile); 
        /// <returns>Packed file path</returns>
        string Pack(GameId gameId, string inputDir, string outputFile, IOperationContext operationContext);   
        /// <summary>
        /// Returns the extension used by the chosen game's packager.
        /// </summary>
        string GetPackagerExtension(GameId gameId);
    }
}
