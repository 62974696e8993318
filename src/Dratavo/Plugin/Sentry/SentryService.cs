/*
 * Sends exceptions to the Sentry SDK, but only when the constructor was given true. The flag is
 * set once in the constructor, and CaptureException ignores every call when it is false.
 */
using System;

using Dratavo.Common.Sentry;
using Sentry;

namespace Dratavo.Plugin.Sentry;

internal class SentryService : ISentryService
{
    private bool _isSentryServiceActive;

    public IDisposable Sentry { get; } = null!;

    public SentryService(bool shouldInitializeSentry)
    {
        _isSentryServiceActive = shouldInitializeSentry;
    }

    public void CaptureException(Exception exception)
    {
        if (_isSentryServiceActive)
        {
            SentrySdk.CaptureException(exception);
        }
    }
}
