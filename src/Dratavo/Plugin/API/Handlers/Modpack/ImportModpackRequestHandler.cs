/*
 * Imports a modpack from a zip archive. HandleRequest parses the untyped arguments with
 * ImportModpackArgs.FromJson and checks that the source zip exists. It then hands the game id, the
 * path, the delete-source flag and the excluded files to the modpack instance service. Success is
 * reported through the callback only after that import has finished.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using FenlaLia.Contract;
using FenlaLia.Contract.Modpack;
using Dratavo.Domain.IO;
using Dratavo.Domain.Modpacks;
using Dratavo.Plugin.API.Requests.Modpack;
using Dratavo.Plugin.App.Services;
using Dratavo.Plugin.Request;

namespace Dratavo.Plugin.API.Handlers.Modpack;

internal class ImportModpackRequestHandler : AsyncApiRequestHandlerBase<ImportModpackRequest>
{
	private readonly IFileSystemService _fileSystemService;

	private readonly IModpackInstanceService _modpackInstanceService;

	public ImportModpackRequestHandler(IExclusiveRequestExecutor requestExecutor, IInitializationService initializationService, IFileSystemService fileSystemService, IModpackInstanceService modpackInstanceService)
		: base(requestExecutor, initializationService, true)
	{
		_fileSystemService = fileSystemService;
		_modpackInstanceService = modpackInstanceService;
	}

	protected override async Task HandleRequest(ImportModpackRequest request, CancellationToken cancellationToken)
	{
		ImportModpackArgs importModpackArgs = ImportModpackArgs.FromJson(request.Args);
		// Checking first stops the import from starting when the source path does not exist, and
		// raises a plain error with a readable message instead.
		if (!_fileSystemService.FileExists(importModpackArgs.SourceZipPath))
		{
			throw new Exception("Import file not found");
		}

		await _modpackInstanceService.ImportModpackAsync(importModpackArgs.GameId, importModpackArgs.SourceZipPath, importModpackArgs.DeleteSource, importModpackArgs.ExcludedFilesOrEmpty);

		request.Callback(new CallbackResult(true, "", ""));
	}
}
