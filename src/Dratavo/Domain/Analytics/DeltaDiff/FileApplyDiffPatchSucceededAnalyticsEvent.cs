/*
 * Analytics payload for a successful diff-patch application, recording which file was replaced by
 * which and the byte sizes involved. All values arrive through the constructor and are copied
 * unchanged into the dictionary built by ToDictionary. The class derives no value itself.
 */
using System.Collections.Generic;

namespace Dratavo.Domain.Analytics.DeltaDiff
{
    public class FileApplyDiffPatchSucceededAnalyticsEvent : AnalyticsEvent
    {
        private readonly int _gameId;
        private readonly int _projectId;
        private readonly int _currentFileId;
        private readonly int _newFileId;
        private readonly long _patchFileSize;
        private readonly long _newFileSize;
        /// <summary>
        /// This value is taken as given, and nothing here checks it against patchFileSize or
        /// newFileSize.
        /// </summary>
        private readonly long _savedBytes;

        public FileApplyDiffPatchSucceededAnalyticsEvent(
            int gameId,
            int projectId,
            int currentFileId,
            int newFileId,
            long patchFileSize,
            long newFileSize,
            long savedBytes
        )
        {
            _gameId = gameId;
            _projectId = projectId;
            _currentFileId = currentFileId;
            _newFileId = newFileId;
            _patchFileSize = patchFileSize;
            _newFileSize = newFileSize;
            _savedBytes = savedBytes;
        }

        /// <summary>
        /// The values are boxed ints and longs, so the receiving side gets numbers rather than
        /// strings.
        /// </summary>
        public override Dictionary<string, object> ToDictionary()
        {
            return new Dictionary<string, object>()
            {
                { "gameId", _gameId },
                { "projectId", _projectId },
                { "currentFileId", _currentFileId },
                { "newFileId", _newFileId },
                { "patchFileSize", _patchFileSize },
                { "newFileSize", _newFileSize },
                { "savedBytes", _savedBytes }
            };
        }
    }
}
