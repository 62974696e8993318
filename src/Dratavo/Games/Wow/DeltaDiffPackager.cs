/*
 * Packages World of Warcraft delta diffs as tar archives by handing each call to the injected tar
 * service, which does the actual unpacking and archiving.
 */
using Dratavo.Domain.Games;
using Dratavo.Domain.Games.Instance;
using Dratavo.Domain.IO;
using Dratavo.Domain.Operation;
namespace Dratavo.Games.Wow
{
	internal class DeltaDiffPackager : IConcreteDeltaDiffPackager, IGameSpecific
	{
		private readonly IDeltaDiffTarService _deltaDiffTarService;

		public GameId GameId { get; } = GameId.WorldOfWarcraft;

		public string PackagerExtension { get; } = "tar";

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
			// The operation context is not used, and the extension passed is always this
			// packager's "tar".
			return _deltaDiffTarService.Tar(inputPath, outputPath, PackagerExtension);
		}
	}
}
