/*
 * Holds the settings for a single download: source and destination, extra headers, retry count and
 * backoff, progress and rollup settings, and the operation context. All values are set once in the
 * constructor and exposed as get-only properties.
 */
using System;
using System.Net;
using Dratavo.Domain.Operation;

namespace Dratavo.TechService.IO;

internal class DownloadOperation
{
    public Uri Source { get; }
    public string Destination { get; }
    public WebHeaderCollection CustomHeaders { get; }
    public int Retries { get; }
    public TimeSpan RetryBackoff { get; }
    public int ProgressInterval { get; }
    public int RollupInterval { get; }
    public int RollupStartValue { get; }
    public IOperationContext OperationContext { get; }

    /// <summary>
    /// Each argument is stored as given, without validation, so null headers or zero retries are
    /// kept unchanged.
    /// </summary>
    public DownloadOperation(Uri source, string destination, WebHeaderCollection customHeaders, int retries, TimeSpan retryBackoff, int progressInterval, int rollupInterval, int rollupStartValue, IOperationContext operationContext)
    {
        Source = source;
        Destination = destination;
        CustomHeaders = customHeaders;
        Retries = retries;
        RetryBackoff = retryBackoff;
        ProgressInterval = progressInterval;
        RollupInterval = rollupInterval;
        RollupStartValue = rollupStartValue;
        OperationContext = operationContext;
    }
}
