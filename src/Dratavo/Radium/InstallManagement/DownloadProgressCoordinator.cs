using System;

namespace Dratavo.Radium.InstallManagement {
  /// <summary>
  /// Shared progress budget for concurrent downloads. Converts per-file byte counts into
  /// a single overall fraction. <paramref name="currentFileWeight"/> is expected to be
  /// the larger of reported <c>Content-Length</c> and catalog file size so chunked
  /// responses without Content-Length still move the bar proportionally to the catalog.
  /// </summary>
  public sealed class DownloadBudget {
    private readonly long _totalBytes;
    private long _completedBytes;

    public DownloadBudget(long totalBytes) {
      _totalBytes = totalBytes;
    }

    public void CompleteFile(long fileBytes) {
      // Negative sizes are treated as 0, so the completed total never shrinks.
      _completedBytes += Math.Max(0L, fileBytes);
    }

    /// <summary>
    /// Gets the overall 0.0 to 1.0 fraction given the current in-flight file's
    /// sampled received count and its effective size weight.
    /// </summary>
    public double Fraction(long currentFileReceived, long currentFileWeight) {
      // A zero or negative total always reports 0 rather than dividing by zero.
      if (_totalBytes <= 0) return 0d;
      var received = DownloadedBytes(currentFileReceived, currentFileWeight);
      // Clamped to 0..1, so an undersized total shows 100%, not more.
      return Math.Min(1d, Math.Max(0d, received / (double)_totalBytes));
    }

    /// <summary>Gets the number of bytes downloaded so far, including the in-flight file.</summary>
    public long DownloadedBytes(long currentFileReceived, long currentFileWeight) {
      // The in-flight count is capped at its weight, e.g. 150 received against weight 100 counts
      // as 100.
      var cappedCurrent = Math.Min(Math.Max(0L, currentFileReceived), Math.Max(0L, currentFileWeight));
      return _completedBytes + cappedCurrent;
    }

    /// <summary>Assessed size of this download.</summary>
    public long TotalBytes => _totalBytes;
  }

  /// <summary>
  /// Drives a single shared progress sink from downloads that run in parallel.
  /// Callers sample current bytes; the coordinator derives overall percent from
  /// <see cref="DownloadBudget"/>.
  /// Overall percent only moves forward for the lifetime of the coordinator.
  /// </summary>
  public sealed class DownloadProgressCoordinator {
    private readonly DownloadBudget _budget;
    private readonly Action<int> _sink;
    /// <summary>
    /// Starts at -1 so the first report, even 0%, reaches the sink.
    /// </summary>
    private int _lastPercent = -1;

    public DownloadProgressCoordinator(DownloadBudget budget, Action<int> sink) {
      _budget = budget ?? throw new ArgumentNullException(nameof(budget));
      _sink = sink ?? throw new ArgumentNullException(nameof(sink));
    }

    public void Report(long currentFileReceivedBytes, long currentFileWeight) {
      // Truncates, so 99.9% reports 99; 100 is sent only when the whole total is reached.
      var percent = (int)(_budget.Fraction(currentFileReceivedBytes, currentFileWeight) * 100);
      // Lower or equal values are dropped, so the sink never sees progress go backwards or repeat.
      if (percent <= _lastPercent) return;
      _lastPercent = percent;
      _sink(percent);
    }
  }
}
