/*
 * Wraps the Sentry SDK behind a flag that is set once at construction. When the flag is off, every
 * call returns without touching the SDK. An exception with extras is captured inside a pushed
 * scope, so the extras attach only to that event. Tags are set on the current scope and therefore
 * apply to later events too.
 */
using Dratavo.Common.Sentry;
using System;
using System.Collections.Generic;

namespace Dratavo.TechService.Sentry
{
    public class SentryService : ISentryService
    {
        public IDisposable Sentry { get; }
        bool _isSentryServiceActive = false; 

        public SentryService(bool shouldInitializeSentry)
        {
            _isSentryServiceActive = shouldInitializeSentry;
        }
        public void CaptureException(Exception exception)
        {
            CaptureException(exception, null);
        }

        public void CaptureException(Exception exception, Dictionary<string, string> extras)
        {
            if (!_isSentryServiceActive)
                return;

            // With null or empty extras, the exception is captured directly, with no extra scope.
            if (extras == null || extras.Count == 0)
            {
                global::Sentry.SentrySdk.CaptureException(exception);
                return;
            }

            // Disposing the pushed scope removes it again, so these extras do not carry over into
            // later events.
            using (global::Sentry.SentrySdk.PushScope())
            {
                global::Sentry.SentrySdk.ConfigureScope(scope =>
                {
                    foreach (KeyValuePair<string, string> keyValue in extras)
                    {
                        scope.SetExtra(keyValue.Key, keyValue.Value);
                    }
                });
                global::Sentry.SentrySdk.CaptureException(exception);
            }
        }

        public void SetTag(string key, string value)
        {
            if (!_isSentryServiceActive)
                return;

            if (string.IsNullOrEmpty(key))
                return;

            // An empty key is ignored above, and a null value is stored as an empty string.
            global::Sentry.SentrySdk.ConfigureScope(scope => scope.SetTag(key, value ?? string.Empty));
        }
    }
}
