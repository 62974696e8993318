/*
 * Applies a binary diff patch to a file by running an external executable with the -applybsdiff
 * option, passing the old file, the patch and the output path as arguments. The output directory
 * is created first. A nonzero exit code is logged together with the process's stderr and then
 * raised as an exception.
 */
using Dratavo.Domain.Projects.Files.DeltaDiff;
using Dratavo.Logging;
using Dratavo.TechService.Processes;
using System;
using System.IO;

namespace Dratavo.TechService.Projects.Files.DeltaDiff
{
    internal class DeltaDiffService : IDeltaDiffService
    {
        private readonly ILogger _logger;
        private readonly IProcessRunner _processRunner;

        public DeltaDiffService(ILogger logger, IProcessRunner processRunner)
        {
            _logger = logger;
            _processRunner = processRunner;
        }

        public void Apply(FileInfo file, FileInfo patch, FileInfo outputFile)
        {
            // Directory is null for a root path, which has no parent to create.
            if (outputFile.Directory != null && !outputFile.Directory.Exists)
            {
                outputFile.Directory.Create();
            }

            var output = _processRunner.Run(new Domain.IO.RunProcessCommand( "owver64.exe",
                new string[] { "-applybsdiff", file.FullName, patch.FullName, outputFile.FullName }));
            if (output.ExitCode != 0)
            {
                _logger.Error($"Failed applying delta diff patch. Old File: {file.FullName}, Patch File: {patch.FullName}. Error: {output.Stderr}");
                // The exception message is generic, so the stderr details appear only in the log
                // entry above.
                throw new Exception("Failed to apply patch");
            }
        }
    }
}
