using Dratavo.Common.Extensions;
using Dratavo.Domain.Operation;
using Dratavo.Domain.Projects.Operation;
using Dratavo.Extensions;
using Dratavo.Logging;
using Dratavo.Radium.Core;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;

namespace Dratavo.Radium.InstallManagement {

  /// <summary>
  /// Base <see cref="IInstallTask" /> implementation
  /// </summary>
  /// <inheritdoc cref="IInstallTask" />
  public abstract class BaseInstallTask : IInstallTask {
    #region Fields

    private readonly Guid _id;
    private readonly ProgressReportType _reportsStatusType;
    protected readonly IInstallTask _parentInstallTask;
    protected readonly IInstallTask _rootInstallTask;
    private readonly InstallToken _installToken;
    private TaskCompletionSource<InstallTaskCompletedEventArgs> _taskCompletionSource;

    #endregion Fields

    #region Properties

    /// <summary>
    /// Gets the state of the install task
    /// </summary>
    internal InstallTaskState InstallTaskState { get; set; }

    #endregion Properties

    #region Events

    public event EventHandler Canceled;

    public event InstallTaskCompletedEventHandler Completed;

    #endregion Events

    #region Constructor

    /// <summary>
    /// Initializes a new instance of the <see cref="BaseInstallTask" /> class.
    /// </summary>
    /// <param name="parentTask">Parent install task informaiton</param>
    /// <param name="operationId">GUID assigned to this task.  If null a new GUID is generated. </param>
    /// <param name="reportsStatus">
    /// Indicates the level of reporting progress to operations. If parentInstallTask is not null
    /// then that tasks reporting setting takes precedence and this value is ignored.
    /// </param>
    /// <exception cref="System.ArgumentException">Invalid operation id</exception>
    protected BaseInstallTask(IInstallTask parentTask,
      string operationId = null,
      ProgressReportType? reportsStatus = null) {
      // A non-null id must parse as a GUID; this runs before any state is set, so a bad id leaves
      // no half-built task.
      if (operationId != null && !Guid.TryParse(operationId, out var _)) {
        throw new ArgumentException("Invalid operation id");
      }

      _id = operationId != null ? new Guid(operationId) : Guid.NewGuid();

      // A task with no parent is its own root and parent and owns a fresh token; children share
      // the root's token, so cancelling any task cancels the whole tree.
      if (parentTask == null) {
        _rootInstallTask = this;
        _parentInstallTask = this;
        _installToken = new InstallToken();
        // Only the root subscribes to cancellation, so only the root's completion source is set to
        // cancelled when the token fires.
        _installToken.RegisterCancellation(OnTokenCancellation);
      } else {
        _parentInstallTask = parentTask;
        _rootInstallTask = _parentInstallTask.RootInstallTask;
        _installToken = _rootInstallTask.Token;
      }

      // Reporting level precedence: explicit value, then Full for a root, then whatever the parent
      // uses.
      if (reportsStatus.HasValue) {
        _reportsStatusType = reportsStatus.Value;
      } else if (IsRootTask) {
        _reportsStatusType = ProgressReportType.Always;
      } else {
        _reportsStatusType = _parentInstallTask.ReportsStatusType;
      }

      InstallTaskState = InstallTaskState.New;
      _taskCompletionSource = new TaskCompletionSource<InstallTaskCompletedEventArgs>();

      // Built last because it reads Token, ReportsStatus and ReportsNumericProgress, which need
      // the token and reporting level assigned above.
      OperationContext = new OperationContext(
        _id.ToString(),
        Token,
        Token,
        ReportsStatus,
        ReportsNumericProgress);
    }

    #endregion Constructor

    #region Public Methods

    /// <inheritdoc cref="IInstallTask.ID" />
    public Guid ID => _id;

    /// <inheritdoc cref="IInstallTask.ReportsStatusType" />
    public ProgressReportType ReportsStatusType => _reportsStatusType;

    /// <inheritdoc cref="IInstallTask.ReportsStatus" />
    public bool ReportsStatus => _reportsStatusType != ProgressReportType.None;

    /// <inheritdoc cref="IInstallTask.ReportsNumericProgress" />
    public bool ReportsNumericProgress => _reportsStatusType == ProgressReportType.Always || _reportsStatusType == ProgressReportType.NumericOnly;

    /// <inheritdoc cref="IInstallTask.IsRootTask" />
    public bool IsRootTask => RootInstallTask == this;

    /// <inheritdoc cref="IInstallTask.Token" />
    public InstallToken Token { get => _installToken; }

    /// <inheritdoc cref="IInstallTask.SignalCompletedAsync(InstallTaskCompletedEventArgs)" />
    public async Task SignalCompletedAsync(InstallTaskCompletedEventArgs args) {
      // A task completes at most once; a second signal throws rather than raising Completed again.
      if (InstallTaskState == InstallTaskState.Completed) {
        throw new InvalidOperationException("Task is already completed");
      }

      // The subclass cleanup hook runs before the state changes and before listeners or waiters
      // are released; if it throws, the task never reaches Completed.
      await OnCompletedAsync(args);

      InstallTaskState = InstallTaskState.Completed;
      TriggerCompletedEvent(args);
      // TrySetResult because the root's source may already be cancelled by the token callback.
      _taskCompletionSource.TrySetResult(args);
    }

    /// <inheritdoc cref="IInstallTask.WaitForCompletionAsync" />
    public async Task<InstallTaskCompletedEventArgs> WaitForCompletionAsync() {
      // For a root, this can end with a cancellation exception when the token fires before
      // completion is signalled.
      return await _taskCompletionSource.Task;
    }

    /// <inheritdoc cref="IInstallTask.Cancel" />
    public virtual void Cancel() {
      // Cancels the shared token, so this always throws OperationCanceledException afterwards via
      // CheckCancellation.
      Token.Cancel();
      CheckCancellation();
    }

    /// <inheritdoc cref="IInstallTask.RootInstallTask" />
    public IInstallTask RootInstallTask => _rootInstallTask;

    /// <inheritdoc cref="IInstallTask.IsCancellationRequested" />
    public bool IsCancellationRequested => _rootInstallTask.Token == null || _rootInstallTask.Token.IsCancellationRequested;

    /// <inheritdoc cref="IInstallTask.CheckCancellation" />
    public void CheckCancellation() {
      if (IsCancellationRequested) {
        throw new OperationCanceledException();
      }
    }

    /// <inheritdoc cref="IInstallTask.RunChildAsync(IInstallTask)" />
    public Task<object> RunChildAsync(IInstallTask task) => task.RunImmediatelyAsync();

    /// <inheritdoc cref="IInstallTask.RunImmediatelyAsync" />
    public async Task<object> RunImmediatelyAsync() {
      // Every outcome signals completion exactly once and then rethrows, so callers see both the
      // Completed event and the original exception.
      try {
        if (IsRootTask) {
          Logger.Info($"InstallTask {ID} {GetType().Name} started...");
        }
        var result = await RunAsync();

        await SignalCompletedAsync(new InstallTaskCompletedEventArgs(this, OperationCompletionReason.Successful, result));

        return result;
      } catch (OperationCanceledException oce) {
        await SignalCompletedAsync(new InstallTaskCompletedEventArgs(this, OperationCompletionReason.Cancelled, oce));
        throw;
      } catch (InstallTaskFailedException itfe) {
        // The failed task's partial result is carried into the completion args.
        await SignalCompletedAsync(new InstallTaskCompletedEventArgs(this, OperationCompletionReason.Error, itfe, itfe.Result));
        throw;
      } catch (Exception e) {
        await SignalCompletedAsync(new InstallTaskCompletedEventArgs(this, OperationCompletionReason.Error, e));
        throw;
      } finally {
        if (IsRootTask) {
          Logger.Info($"InstallTask {ID} {GetType().Name} completed");
        }
      }
    }

    /// <inheritdoc cref="IInstallTask.RunAsync" />
    public async Task<object> RunAsync() {
      // A task runs only once; RunImmediatelyAsync on a finished task throws here and then throws
      // again when signalling completion on an already completed task.
      if (InstallTaskState != InstallTaskState.New) {
        throw new InvalidOperationException("Unable to run task. Task is not in a New state.");
      }

      InstallTaskState = InstallTaskState.Running;
      return await OnRunAsync();
    }

    /// <inheritdoc cref="IInstallTask.SetStatus(string, string)" />
    public void SetStatus(string statusText, string shortStatusText = null) {
      if (ReportsStatus) {
        // Status always goes to the root token, so every task in a tree shares one status line.
        RootInstallTask.Token.SetStatus(statusText, shortStatusText ?? statusText, extraInfo: null);
        if (!Token.RollupProgress) {
          // this task is not rolling up progress to a parent (so control the parent level progress)
          // by setting status message and progressing to 0 of 100
          Progress = 0;
        }
      }
    }

    /// <inheritdoc cref="IInstallTask.SetStatus(InstallTaskStatus, string, string, object)" />
    public void SetStatus(InstallTaskStatus status, string statusText, string shortStatusText = null, object info = null) {
      if (!ReportsStatus) return;
      RootInstallTask.Token.SetStatus(status, statusText, shortStatusText ?? statusText, info);
      if (!Token.RollupProgress) {
        // this task is not rolling up progress to a parent (so control the parent level progress)
        // by setting status message and progressing to 0 of 100
        Progress = 0;
      }
    }

    /// <inheritdoc cref="IInstallTask.UpdateStatusInfo(object, bool)" />
    public void UpdateStatusInfo(object info, bool notify = true) {
      if (!ReportsStatus) return;
      RootInstallTask.Token.UpdateStatusInfo(info, notify);
    }

    /// <summary>
    /// Gets/Sets the title of the install operation currently running
    /// </summary>
    protected string StatusTitle {
      get => RootInstallTask.Token.StatusTitle;
      set {
        if (ReportsStatus) {
          // only set status title for root operation
          RootInstallTask.Token.StatusTitle = value; // NOTE: Even if this root task does not report numeric progress rollups, some child task on this root may (if sahred)
          if (!Token.RollupProgress) {
            // this task is not rolling up progress to a parent (so control the parent level progress)
            // by setting status message and progressing to 0 of 100
            Progress = 0;
          }
        }
      }
    }

    /// <summary>
    /// When status is reported, progress travels with the status call to the root token; otherwise
    /// only the Progress setter is used, which itself does nothing unless numeric progress is
    /// reported.
    /// </summary>
    public void SetProgressStatus(string statusText, string shortStatusText, int progress, object statusInfo = null) {
      if (ReportsStatus) {
        RootInstallTask.Token.SetStatusWithProgress(statusText, shortStatusText, progress, statusInfo);
        return;
      }

      //  no need to pass out additional progress data if you don't actually have a UI...
      Progress = progress;
    }

    /// <summary>
    /// Gets or sets the progress of this task.
    /// </summary>
    protected int Progress {
      // Progress is shared through the root token; reading it returns the whole tree's value, not
      // this task's.
      get => RootInstallTask.Token.Progress;
      set {
        if (ReportsNumericProgress) {
          RootInstallTask.Token.Progress = value;
        }
      }
    }

    /// <summary>
    /// Indicates whether this task does the same work as the given task.
    /// </summary>
    public virtual bool IsSameAs(IInstallTask installTask) => false;

    #endregion Public Methods

    #region Protected Methods

    /// <summary>
    /// Copies a folder as a child install task.
    /// </summary>
    protected async Task<IEnumerable<string>> CopyFolderAsync(DirectoryInfo source,
      DirectoryInfo destination,
      string statusMessageFormat = null,
      bool overwrite = false,
      bool ignoreCancellation = false,
      bool updateStatusMessage = true,
      ProgressReportType? reportsStatus = null,
      IEnumerable<string> excludedFiles = null) {
      if (!ignoreCancellation) CheckCancellation();

      // Children are parented to the root, not this task, so they inherit the root's reporting
      // level unless one is given.
      var task = FolderCopyInstallTask.Create(_rootInstallTask,
        source.PatchForLongPathSupport(),
        destination.PatchForLongPathSupport(),
        statusMessageFormat,
        overwrite,
        ignoreCancellation,
        updateStatusMessage,
        reportsStatus,
        20,
        excludedFiles,
        IsRootTask);

      // Null when the child's result is not a sequence of strings.
      return await RunChildAsync(task) as IEnumerable<string>;
    }

    /// <summary>
    /// Deletes a folder as a child install task.
    /// </summary>
    protected async Task DeleteFolderAsync(DirectoryInfo folder,
      string statusMessageFormat = null,
      bool ignoreCancellation = false,
      bool? updateStatusMessage = null,
      ProgressReportType? reportsStatus = null,
      bool ignoreExceptions = false,
      int reportFileMaximumIntervals = 100) {
      if (!ignoreCancellation) CheckCancellation();

      var task = DeleteFolderInstallTask.Create(_rootInstallTask, folder, statusMessageFormat, ignoreCancellation, reportsStatus, ignoreExceptions, reportFileMaximumIntervals);
      await RunChildAsync(task);
    }

    /// <summary>
    /// Moves a folder to the recycle bin as a child install task.
    /// </summary>
    protected async Task MoveToRecycleBinAsync(DirectoryInfo folder, bool ignoreCancellation = false) {
      if (!ignoreCancellation) CheckCancellation();

      var task = MoveFolderToRecycleBinInstallTask.Create(_rootInstallTask, folder);
      await RunChildAsync(task);
    }

    /// <summary>
    /// Extracts a zip file as a child install task.
    /// </summary>
    protected async Task UnzipAsync(FileInfo sourceFile, DirectoryInfo destination, ProgressReportType? reportStatus = null, int progressInterval = 1) {
      var task = UnzipFileInstallTask.Create(_rootInstallTask, sourceFile, destination, reportStatus, progressInterval);
      await RunChildAsync(task);
    }

    /// <summary>
    /// Deletes a set of files as a child install task.
    /// </summary>
    protected async Task DeleteFilesAsync(FileInfo[] files,
      string singleStatusMessageFormat = null,
      string multipleStatusMessageFormat = null,
      bool ignoreCancellation = false,
      ProgressReportType? reportsStatus = null) {
      if (!ignoreCancellation) CheckCancellation();

      // Built through the factory, unlike the other helpers, which call static Create methods.
      var task = BadServiceLocator.Instance.InstallTaskFactory.CreateDeleteFilesInstallTask(_rootInstallTask, files, singleStatusMessageFormat, multipleStatusMessageFormat, ignoreCancellation, reportsStatus);
      await RunChildAsync(task);
    }

    /// <summary>
    /// Called to run the task.
    /// </summary>
    protected virtual Task<object> OnRunAsync() {
      // Subclasses must override this; the base throws.
      throw new NotImplementedException();
    }

    /// <summary>
    /// Called when the task is completed to clean up any tasks.
    /// </summary>
    protected virtual Task OnCompletedAsync(InstallTaskCompletedEventArgs args) => Task.CompletedTask;

    #endregion Protected Methods

    #region Private Methods

    /// <summary>
    /// Triggers the Completed event.
    /// </summary>
    private void TriggerCompletedEvent(InstallTaskCompletedEventArgs args) => Completed?.Invoke(args);

    /// <summary>
    /// Runs only on root tasks, from the shared token's cancellation registration.
    /// </summary>
    private void OnTokenCancellation() {
      if (!_taskCompletionSource.TrySetCanceled()) {
        Logger.Warn($"Failed to set task {ID} {GetType().Name} as cancelled.");
      }

      Canceled?.Invoke(this, null);
    }

    public IOperationContext OperationContext { get; }
    #endregion Private Methods
  }
}
