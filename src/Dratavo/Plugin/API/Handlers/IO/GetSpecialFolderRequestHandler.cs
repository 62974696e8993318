/*
 * Resolves a requested special folder to a path and returns it in a successful callback. GetPath
 * maps each FolderType either to a platform location or to a directory derived from where the
 * executing assembly lives.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using FenlaLia.Contract;
using Dratavo.Domain.IO;
using Dratavo.Plugin.API.Requests.IO;
using Dratavo.Plugin.Request;

namespace Dratavo.Plugin.API.Handlers.IO
{
    internal class GetSpecialFolderRequestHandler : IORequestHandler<GetSpecialFolderRequest>
    {
        private readonly IFileSystemService _fileSystemService;

        public GetSpecialFolderRequestHandler(IConcurrentRequestExecutor requestExecutor, IFileSystemService fileService)
            : base(requestExecutor)
        {
            _fileSystemService = fileService;
        }

        protected override Task HandleRequest(GetSpecialFolderRequest request, CancellationToken cancellationToken)
        {
            request.Callback(new CallbackResult<string>(true) {data = GetPath(request.FolderType)});
            return Task.CompletedTask;
        }

        private string GetPath(FolderType folderType)
        {
            // Enum values not listed below reach the default branch and throw, so no callback is
            // sent for them.
            switch (folderType)
            {
                case FolderType.Temp:
                    return Path.GetTempPath();
                case FolderType.Documents:
                    return Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
                case FolderType.AppDir:
                    return GetAppDir();
                case FolderType.AppAssetsDir:
                    // Built on the same application directory that AppDir returns, with an assets
                    // subfolder appended.
                    return Path.Combine(GetAppDir(), "assets");
                case FolderType.Applications:
                    return Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
                default:
                    throw new Exception($"Unknown folder type: {folderType}");
            }
        }

        private string GetAppDir()
        {
            // Location is the assembly file's own path, so the first Parent is its folder, and the
            // three Parents climb two folders above that folder. For example,
            // /opt/app/bin/lib/Plugin.dll goes to /opt/app/bin/lib, then /opt/app/bin, and gives
            // /opt/app.
            return Path.GetFullPath(new DirectoryInfo(Assembly.GetExecutingAssembly().Location).Parent.Parent.Parent.FullName);
        }
    }
}
