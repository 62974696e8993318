/*
 * Per-game packager for diff patches: its file extension, unpacking a file, and packing a path
 * with an operation context.
 */
namespace Dratavo.Domain.IO
{
    using Dratavo.Domain.Games;
    using Dratavo.Domain.Operation;

    public interface IConcreteDeltaDiffPackager : IGameSpecific
    {
        string PackagerExtension { get; }

        string Unpack(string filePath);
        string Pack(string inputPath, string outputFile, IOperationContext operationContext);       
    }
}
