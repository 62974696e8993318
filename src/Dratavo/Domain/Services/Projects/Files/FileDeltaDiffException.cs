/*
 * Exception carrying the project id, the current and new file ids, and an error reason for a
 * failed delta diff patch.
 */
namespace Dratavo.Domain.Services.Projects.Files
{
    using System;

    using Dratavo.Domain.Projects.Files;
    using Dratavo.Domain.Projects.Files.DeltaDiff;

    public class FileDeltaDiffException : Exception
    {
        public int ProjectId { get; }

        public int? CurrentFileId { get; }

        public int NewFileId { get; }

        public DeltaDiffErrorReason Reason { get; }

        /// <summary>
        /// A null message falls back to the generic base text, and a null current file id is kept
        /// as null.
        /// </summary>
        public FileDeltaDiffException(
            int projectId,
            int? currentFileId,
            int newFileId,
            string message = null,
            DeltaDiffErrorReason? reason = null)
            : base(message ?? "Delta diff patch failed")
        {
            ProjectId = projectId;
            CurrentFileId = currentFileId;
            NewFileId = newFileId;
            // A missing reason becomes the enum's default value, which looks the same as a reason
            // given explicitly with that value.
            Reason = reason.GetValueOrDefault();
        }
    }
}
