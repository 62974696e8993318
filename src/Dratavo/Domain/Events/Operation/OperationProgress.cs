/*
 * Progress reporter that publishes an OperationProgressEvent on the event bus whenever Progress is
 * assigned and an operation id exists. Status info and download byte counts are accepted but
 * ignored.
 */
namespace Dratavo.Domain.Events.Operation
{
    using System;
    using MediatR;
    using Dratavo.Domain.Operation;

    public class OperationProgress : IOperationProgress {
        private readonly IEventBusService _eventBusService;
        private int _progress;

        public OperationProgress(IEventBusService eventBusService, string operationId) {
            _eventBusService = eventBusService;
            OperationId = operationId;
        }

        public int Progress {
            get => _progress;
            set {
                _progress = value;
                // With a null id nothing is published, but the value is still stored.
                if (OperationId != null) {
                    // The returned task is not awaited, so the setter returns without waiting for
                    // subscribers.
                    _eventBusService.Publish(new OperationProgressEvent(OperationId, _progress));
                }
            }
        }

        public bool RollupProgress => true;

        public string OperationId { get; private set; }

        public int GetNextProgressInterval(bool isLastInterval = false) {
            // Returns what is left up to 100, e.g. 100 at progress 0 or 30 at progress 70; the
            // flag does not change the result.
            return 100 - _progress;
        }

        public bool UpdateStatusInfo(object info, bool notify = true) {
            return false;
        }

        public void ReportDownloadProgress(long bytesReceived, long totalBytes) {

        }
    }
}
