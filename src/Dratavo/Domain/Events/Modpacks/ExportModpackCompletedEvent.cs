/*
 * MediatR notification reporting a modpack export outcome: a success flag, an error message and
 * the exported file path, all supplied to the constructor.
 */
using Dratavo.Domain.Events;
using MediatR;

namespace Dratavo.Domain.Events.Modpacks
{
    public class ExportModpackCompletedEvent : IEvent, INotification
    {
        public ExportModpackCompletedEvent(bool success, string errorMessage, string exportedFilePath)
        {
            Success = success;
            ErrorMessage = errorMessage;
            ExportedFilePath = exportedFilePath;
        }

        /// <summary>
        /// These properties keep public setters, so any holder of the instance can change them
        /// after it is built.
        /// </summary>
        public bool Success { get; set; }
        public string ErrorMessage { get; set; }
        public string ExportedFilePath { get; set; }
    }
}
