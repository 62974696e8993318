/*
 * Packs and unpacks Sims 4 delta diffs as tar archives by passing both directions to the injected
 * IDeltaDiffTarService.
 */
using Dratavo.Domain.Games;
using Dratavo.Domain.IO;
using Dratavo.Domain.Operation;
using Dratavo.Domain.Platform;

namespace Dratavo.Games.Sims4
{
    class DeltaDiffPackager : IConcreteDeltaDiffPackager
    {
        public GameId GameId { get; } = Domain.Games.GameId.Sims4;
        public string PackagerExtension { get; } = "tar";
        private readonly IDeltaDiffTarService _deltaDiffTarService;
        public DeltaDiffPackager(IDeltaDiffTarService deltaDiffTarService)
        {
            _deltaDiffTarService = deltaDiffTarService;
        }

        public string Unpack(string filePath)
        {
            return _deltaDiffTarService.Untar(filePath);
        }

        public string Pack(string inputPath, string outputPath, IOperationContext operationContext)
        {
            // Passes PackagerExtension to the tar service as the extension for the output.
            return _deltaDiffTarService.Tar(inputPath, outputPath, PackagerExtension);
        }
    }
}
