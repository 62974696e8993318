/*
 * Contract for reporting exceptions, optionally with string extras, and for setting string tags.
 */
namespace Dratavo.Common.Sentry
{
    using System;
    using System.Collections.Generic;

    public interface ISentryService
    {
        void CaptureException(Exception exception);

        void CaptureException(Exception exception, Dictionary<string, string> extras);

        void SetTag(string key, string value);
    }
}
