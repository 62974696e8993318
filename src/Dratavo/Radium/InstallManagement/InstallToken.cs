using Dratavo.FenlaLia.Localization;
using Dratavo.Domain.Operation;
using Dratavo.Domain.Projects.Operation;
using System;
using System.Collections.Generic;
using System.Threading;
using Dratavo.Common.Base;

namespace Dratavo.Radium.InstallManagement
{
    /// <summary>
    /// Contains additional information about an installation, which can be utilized by threads and the UI.
    /// </summary>
    public sealed class InstallToken : BaseClass, ICancellationToken, IOperationProgress
    {
        /// <summary>
        /// One source backs both the IsCancellationRequested flag and the native token handed out
        /// by GetCancellationTokenObject, so Cancel reaches both polling code and token-aware APIs.
        /// </summary>
        private readonly CancellationTokenSource _cancellationToken;
        private string _statusTitle;
        private string _statusMessage;
        private string _shortStatusMessage;
        private int _progress;
        private bool _isActive;
        private bool _isPending;
        private bool _isComplete;
        private string _errorText;
        private bool _rollupProgress;

        private OperationErrorReason? _errorReason;
        private OperationCompletionReason? _completionResult;

        /// <summary>
        /// Holds every callback registered through RegisterCancellation so they can be disposed
        /// together when the install goes inactive. Entries are never removed, so a second
        /// deregistration disposes the same items again.
        /// </summary>
        private readonly List<CancellationTokenRegistrationItem> _cancellationTokenRegistrationList = new List<CancellationTokenRegistrationItem>();


        public string StatusMessage
        {
            get
            {
                return _statusMessage;
            }
        }
        public string ShortStatusMessage
        {
            get
            {
                return _shortStatusMessage;
            }
        }
        public int Progress
        {
            get
            {
                return _progress;
            }
            set
            {
                SetField(ref _progress, value, nameof(Progress));
            }
        }

        /// <summary>
        /// Starts with an empty Guid and the NewTask state. Cancellation is possible from
        /// construction onward.
        /// </summary>
        public InstallToken()
        {
            _cancellationToken = new CancellationTokenSource();
            Guid = Guid.Empty;
            State = InstallTaskStatus.NewTask;
        }

        public event EventHandler ProgressChanged;
        public event Action<long, long> DownloadProgressReported;
        /// <summary>
        /// Number of bytes received so far in the current download phase (installer or pack).
        /// Reset whenever the status changes.
        /// </summary>
        public long DownloadedBytes { get; private set; }
        /// <summary>
        /// Total expected file size in bytes of the current download phase (0 if unknown).
        /// Reset whenever the status changes.
        /// </summary>
        public long TotalBytes { get; private set; }

        /// <summary>
        /// Combined bytes received so far across all download phases (installer + modpack files),
        /// independent of which phase is currently active.
        /// </summary>
        public long AggregateDownloadedBytes { get; private set; }

        /// <summary>
        /// Combined expected bytes across all download phases. May be 0 until sizes are known.
        /// </summary>
        public long AggregateTotalBytes { get; private set; }
        public InstallTaskStatus State { get; private set; }


        /// <summary>
        /// Used to pass specific info about an install task starting. I.E. The version of Minecraft we're getting ready to modify
        /// </summary>
        public object ExtraInfo { get; private set; }
        public bool IsActive
        {
            get
            {
                return _isActive;
            }
            set
            {
                // Callbacks are released before the property changes, so listeners told that the
                // install is inactive never see a cancel callback fire afterwards.
                if (!value)
                {
                    DeregisterCancellationTokenCallbacks();
                }
                SetField(ref _isActive, value, nameof(IsActive));
            }
        }
        public bool IsPending
        {
            get
            {
                return _isPending;
            }
            set
            {
                SetField(ref _isPending, value, nameof(IsPending));
            }
        }
        public bool IsComplete
        {
            get
            {
                return _isComplete;
            }
            set
            {
                SetField(ref _isComplete, value, nameof(IsComplete));
            }
        }
        public OperationCompletionReason? CompletionResult
        {
            get
            {
                return _completionResult;
            }
            set
            {
                SetField(ref _completionResult, value, nameof(CompletionResult));
            }
        }
        public OperationErrorReason? ErrorReason
        {
            get
            {
                return _errorReason;
            }
            set
            {
                SetField(ref _errorReason, value, nameof(ErrorReason));
            }
        }
        public string ErrorText
        {
            get
            {
                return _errorText;
            }
            set
            {
                SetField(ref _errorText, value, nameof(ErrorText));
            }
        }
        public bool RollupProgress
        {
            get
            {
                return _rollupProgress;
            }
            set
            {
                SetField(ref _rollupProgress, value, nameof(RollupProgress));
            }
        }
        public bool IsCancellationRequested
        {
            get
            {
                return _cancellationToken.IsCancellationRequested;
            }
        }
        public Guid Guid { get; private set; }

        public string StatusTitle
        {
            get
            {
                // A null or empty title falls back to the localized add-on installing text, so the
                // UI always has a title to show.
                if (string.IsNullOrEmpty(_statusTitle))
                    return Dratavo_Radium_Localization_L.Minecraft_Addon_Installing;
                else
                    return _statusTitle;
            }
            // Unlike the other properties, this setter raises no change notification.
            set { _statusTitle = value; }
        }

        public void RegisterCancellation(Action callback)
        {
            // If the token is already cancelled, Register runs the callback at once on the calling
            // thread.
            var cancellationTokenRegistration = _cancellationToken.Token.Register(callback);
            var cancellationTokenRegistrationItem = new CancellationTokenRegistrationItem(cancellationTokenRegistration);
            _cancellationTokenRegistrationList.Add(cancellationTokenRegistrationItem);
        }

        /// <summary>
        /// Call between steps to abort with OperationCanceledException, the exception type that
        /// cancellation-aware callers expect.
        /// </summary>
        public void CheckCancellation()
        {
            if(IsCancellationRequested)
            {
                throw new OperationCanceledException();
            }
        }

        public void Cancel()
        {
            _cancellationToken.Cancel();
        }

        public void DeregisterCancellationTokenCallbacks()
        {
            foreach (var cancellationTokenRegistrationItem in _cancellationTokenRegistrationList)
            {
                cancellationTokenRegistrationItem.TryDispose();
            }
        }

        public void SetStatus(InstallTaskStatus status, string statusText, string shortStatusText = null, object extraInfo = null)
        {
            // SetField here is called without a property name, so any notification it raises is
            // not tied to StatusMessage. The explicit OnPropertyChanged below is the one listeners
            // can rely on.
            var statusChanged = SetField(ref _statusMessage, statusText);
            var shortStatusChanged = SetField(ref _shortStatusMessage, shortStatusText);
            var stateChanged = State != status;
            // ExtraInfo is replaced on every call even when nothing else changed, and the
            // replacement raises no notification of its own.
            State = status;
            ExtraInfo = extraInfo;
            if (stateChanged || statusChanged || shortStatusChanged)
            {
                // The per-phase byte counters clear on a phase change; the aggregate counters are kept.
                ClearPhaseDownloadBytes();
                OnPropertyChanged(nameof(StatusMessage));
            }
        }

        /// <summary>
        /// Compares by reference, so an equal but separate object counts as a change.
        /// </summary>
        public bool UpdateStatusInfo(object info, bool notify = true) {
            if(ExtraInfo == info)
                return false;
            ExtraInfo = info;
            if(notify)
                OnPropertyChanged(nameof(ExtraInfo));

            return true;
        }

        public void SetStatus(string statusText, string shortStatusText, object extraInfo = null)
        {
            var statusChanged = SetField(ref _statusMessage, statusText);
            var shortStatusChanged = SetField(ref _shortStatusMessage, shortStatusText);
            // Passes false so that only the single StatusMessage notification below is raised for
            // the whole update.
            var extraInfoChanged = UpdateStatusInfo(extraInfo, false);
            if (statusChanged || shortStatusChanged || extraInfoChanged)
            {
                // The per-phase byte counters clear on a phase change; the aggregate counters are kept.
                ClearPhaseDownloadBytes();
                OnPropertyChanged(nameof(StatusMessage));
            }

        }

        public void SetStatusWithProgress(string statusText, string shortStatusText, int progress, object extraInfo = null)
        {
            // Writes the field directly, so no Progress notification is raised. The UI learns of
            // the new value only through the StatusMessage notification, and only if the text or
            // info changed.
            _progress = progress;
            SetStatus(statusText, shortStatusText, extraInfo);

        }

        /// <summary>
        /// Gives a third of the remaining progress, rounded down. For example, at Progress 40 it
        /// returns floor(60 * 0.33) = 19. At 98 it returns 0, so the last step must pass
        /// isLastInterval to reach 100.
        /// </summary>
        public int GetNextProgressInterval(bool isLastInterval = false)
        {
            if (!isLastInterval)
                return Convert.ToInt32(Math.Floor((100 - Progress) * .33));
            else
                return 100 - Progress;
        }

        /// <summary>
        /// Runs the mutation first, then raises ProgressChanged once, so handlers see all the
        /// changes together.
        /// </summary>
        public void Update(Action<InstallToken> update)
        {
            update(this);
            ProgressChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Reports byte-level download progress for the currently active phase. Only the per-phase
        /// fields are set; the aggregate counters are not touched.
        /// </summary>
        public void ReportDownloadProgress(long bytesReceived, long totalBytes)
        {
            DownloadedBytes = bytesReceived;
            TotalBytes = totalBytes;
            // The event carries the raw values. A total of 0 means the size is not known.
            DownloadProgressReported?.Invoke(bytesReceived, totalBytes);
        }

        /// <summary>
        /// Resets the per-phase byte counters at a phase boundary (driven by SetStatus). This does
        /// not touch the aggregate counters, which span all phases.
        /// </summary>
        private void ClearPhaseDownloadBytes()
        {
            DownloadedBytes = 0;
            TotalBytes = 0;
        }

        /// <summary>
        /// Direct write of the cumulative aggregate download counters.
        /// </summary>
        public void SetAggregateDownloadBytes(long bytesReceived, long totalBytes)
        {
            // The caller supplies cumulative totals, and this overwrites them rather than adding
            // to them.
            AggregateDownloadedBytes = bytesReceived;
            AggregateTotalBytes = totalBytes;
        }

        /// <summary>
        /// Native cancel token for APIs that accept a <see cref="CancellationToken"/>.
        /// </summary>
        /// <returns>Token bound to this install's cancellation source</returns>
        public CancellationToken GetCancellationTokenObject()
        {
            return _cancellationToken.Token;
        }
    }
}
