/*
 * Converts the image at the request's image path into an icon written at the icon path, using the
 * image converter service on the concurrent executor.
 */
using System.Threading;
using System.Threading.Tasks;
using FenlaLia.Contract;
using Dratavo.Domain.IO;
using Dratavo.Plugin.API.Requests.IO;
using Dratavo.Plugin.Request;

namespace Dratavo.Plugin.API.Handlers.IO
{
    internal class ConvertImageToIconRequestHandler : IORequestHandler<ConvertImageToIconRequest>
    {
        private readonly IImageConverterService _imageConverterService;
        
        public ConvertImageToIconRequestHandler(
            IConcurrentRequestExecutor requestExecutor,
            IImageConverterService imageConverterService
        ) : base(requestExecutor)
        {
            _imageConverterService = imageConverterService;
        }

        protected override Task HandleRequest(ConvertImageToIconRequest request, CancellationToken cancellationToken)
        {
            _imageConverterService.ConvertToIcon(request.ImagePath, request.IconPath);

            // This line is reached only if ConvertToIcon returns without throwing; an exception
            // skips this success callback and leaves HandleRequest.
            request.Callback(new(true));

            return Task.CompletedTask;
        }
    }
}
