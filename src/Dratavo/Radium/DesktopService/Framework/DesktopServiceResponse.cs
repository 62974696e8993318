/*
 * Response model holding a status and a message. Success and Invalid provide ready-made responses.
 */
namespace Dratavo.Radium.DesktopService.Framework
{
    public class DesktopServiceResponse : IDesktopServiceModel
    {
        #region Props

        public ResponseStatus Status { get; set; }
        public string StatusMessage { get; set; }

        /// <summary>
        /// This property is expression-bodied, so each read returns a new instance, and changing
        /// one caller's response never changes another's.
        /// </summary>
        public static DesktopServiceResponse Success => new DesktopServiceResponse {Status = ResponseStatus.Success};

        public static DesktopServiceResponse Invalid => new DesktopServiceResponse
            {Status = ResponseStatus.Error, StatusMessage = "Invalid operation"};

        #endregion
    }
}
