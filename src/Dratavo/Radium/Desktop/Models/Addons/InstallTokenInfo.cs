/*
 * Copies an install token's state into a flat model the desktop layer can serialize to JSON. The
 * constructor reads status text, progress and flags once, so later changes to the token do not
 * appear here. The nullable members marked to ignore nulls are left out of the JSON when unset.
 * The constructor never sets the drive fields, so they stay null, and out of the output, unless a
 * caller sets them afterwards.
 */
using Dratavo.Radium.Desktop.Framework;
using Dratavo.Radium.InstallManagement;
using Newtonsoft.Json;
using System;

namespace Dratavo.Radium.Desktop.Models.Addons
{
    public class InstallTokenInfo : IDesktopAdapterModel
    {
        /// <summary>
        /// The attribute lets Json.NET set Guid through its private setter, which the other
        /// private-set properties do not get.
        /// </summary>
        [JsonProperty]
        public Guid Guid { get; private set; }

        public string StatusTitle { get; private set; }
        public string StatusText { get; private set; }
        public string ShortStatusText { get; private set; }
        public int Progress { get; private set; }

        public bool IsActive { get; private set; }
        public bool IsPending { get; private set; }
        public bool IsCancellationRequested { get; private set; }

        /// <summary>
        /// With NullValueHandling.Ignore, a null here leaves the property out of the JSON entirely,
        /// rather than writing it as null.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public bool? IsComplete { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public InstallTaskCompletionReason? CompletionResult { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public InstallTaskErrorReason? ErrorReason { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string ErrorText { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int? DriveCount { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int? CurrentDriveNumber { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string CurrentDriveName { get; set; }

        public InstallTokenInfo(InstallToken token)
        {
            this.Guid = token.Guid;
            this.StatusTitle = token.StatusTitle;
            this.StatusText = token.StatusMessage;
            this.ShortStatusText = token.ShortStatusMessage;
            this.Progress = token.Progress;
            this.IsActive = token.IsActive;
            this.IsCancellationRequested = token.IsCancellationRequested;
            this.IsPending = token.IsPending;

            this.IsComplete = token.IsComplete;
            // The explicit casts convert the token's completion and error values into the nullable
            // types this model exposes.
            this.CompletionResult = (InstallTaskCompletionReason?)token.CompletionResult;
            this.ErrorReason = (InstallTaskErrorReason?)token.ErrorReason;
            this.ErrorText = token.ErrorText;
        }
    }
}
