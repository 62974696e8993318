using System;
using Dratavo.Radium.InstallManagement;
using Dratavo.Domain.Projects.Operation;
using Newtonsoft.Json;

namespace Dratavo.Radium.DesktopService.Features.Mods.Models
{
    public class InstallTokenModel
    {
        public InstallTokenModel(InstallToken token)
        {
            Guid = token.Guid;
            StatusTitle = token.StatusTitle;
            StatusText = token.StatusMessage;
            Progress = token.Progress;
            // Aggregate byte counts are used, which differ from the per-token counts that the
            // tracker's progress events send.
            DownloadedBytes = token.AggregateDownloadedBytes;
            TotalBytes = token.AggregateTotalBytes;
            IsActive = token.IsActive;
            IsCancellationRequested = token.IsCancellationRequested;
            IsPending = token.IsPending;
            IsComplete = token.IsComplete;
            CompletionResult = token.CompletionResult;
            ErrorReason = token.ErrorReason;
            ErrorText = token.ErrorText;
        }

        /// <summary>
        /// The explicit attribute makes sure Guid is serialized even with a private setter.
        /// </summary>
        [JsonProperty]
        public Guid Guid { get; private set; }

        public string StatusTitle { get; private set; }

        public string StatusText { get; private set; }
        public int Progress { get; private set; }
        public long DownloadedBytes { get; private set; }

        public long TotalBytes { get; private set; }

        public bool IsActive { get; private set; }

        public bool IsPending { get; private set; }

        public bool IsCancellationRequested { get; private set; }

        /// <summary>
        /// Has the InstallTask this token was for finished?
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public bool? IsComplete { get; set; }

        /// <summary>
        /// The result of the InstallTask once it is complete. If the <see cref="IsComplete"/> property is set to false, this will return <see cref="OperationCompletionReason.Unknown"/>
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public OperationCompletionReason? CompletionResult { get; set; }

        /// <summary>
        /// If there was an error resulting in a completion reason of <see cref="OperationCompletionReason.Error"/>, this variable will return a reason why.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public OperationErrorReason? ErrorReason { get; set; }

        /// <summary>
        /// If there was an error reslting in a completion reason of <see cref="OperationCompletionReason.Error"/>, this variable will return a description of why, if one is available.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string ErrorText { get; set; }

        /// <summary>
        /// The constructor never sets this, so it stays false; it is never null, so it is always
        /// written.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public bool IsUpdate { get; private set; }

        /// <summary>
        /// The number of target directories detected in a multi-target install
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int? DriveCount { get; set; }

        /// <summary>
        /// The progress index of the target directory being installed into in a multi-target install
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int? CurrentDriveNumber { get; set; }

        /// <summary>
        /// The target directory being installed into in a multi-target install
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string CurrentDriveName { get; set; }
    }
}
