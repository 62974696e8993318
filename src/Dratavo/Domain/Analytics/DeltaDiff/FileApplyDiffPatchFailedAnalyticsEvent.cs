/*
 * Analytics payload for a failed diff-patch application. It carries the game, the project, the
 * file being replaced, the target file and a free-text reason. ToDictionary copies each field
 * under a camelCase key.
 */
using System.Collections.Generic;

namespace Dratavo.Domain.Analytics.DeltaDiff
{
    public class FileApplyDiffPatchFailedAnalyticsEvent : AnalyticsEvent
    {
        private readonly int _gameId;
        private readonly int _projectId;
        /// <summary>
        /// This id is nullable, unlike the other ids. When it is absent, the dictionary entry holds
        /// null rather than being omitted.
        /// </summary>
        private readonly int? _currentFileId;
        private readonly int _newFileId;
        private readonly string _reason;

        public FileApplyDiffPatchFailedAnalyticsEvent(int gameId, int projectId, int? currentFileId, int newFileId, string reason)
        {
            _gameId = gameId;
            _projectId = projectId;
            _currentFileId = currentFileId;
            _newFileId = newFileId;
            _reason = reason;
        }

        public override Dictionary<string, object> ToDictionary()
        {
            return new Dictionary<string, object>()
            {
                { "gameId", _gameId },
                { "projectId", _projectId },
                { "currentFileId", _currentFileId },
                { "newFileId", _newFileId },
                { "reason", _reason }
            };
        }
    }
}
