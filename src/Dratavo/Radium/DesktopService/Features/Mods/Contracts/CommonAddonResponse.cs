using Dratavo.Domain.Projects.Operation;
using Newtonsoft.Json;

namespace Dratavo.Radium.DesktopService.Features.Mods.Contracts
{
    public class CommonAddonResponse
    {
        public CommonAddonResponse(bool success = true)
        {
            Success = success;
            // General is the default even when the call succeeds, so callers should check Success
            // first.
            ErrorCode = OperationErrorReason.General;
        }
        
        public bool Success { get; set; }
        public string Error { get; set; }
        public OperationErrorReason ErrorCode { get; set; }
    }
}
