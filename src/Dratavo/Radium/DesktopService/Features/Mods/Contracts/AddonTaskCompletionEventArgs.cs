/*
 * Carries the result of one addon install task to the delegate. The tracker fills the ids from the
 * operation context, and it maps the completion reason into status, success and canceled.
 */
using Dratavo.Radium.Addons;
using Dratavo.Radium.InstallManagement;
using System;

namespace Dratavo.Radium.DesktopService.Features.Mods.Contracts
{
    public class AddonTaskCompletionEventArgs : EventArgs
    {
        public string projectCollectionId
        {
            get;
            set;
        }

        public int projectCollectionType
        {
            get;
            set;
        }

        public int addonId
        {
            get;
            set;
        }

        public int fileId
        {
            get;
            set;
        }

        public bool success
        {
            get;
            set;
        }

        public InstallTaskCompletionReason status
        {
            get;
            set;
        }

        public InstallTaskErrorReason? error
        {
            get;
            set;
        }

        public string errorReason
        {
            get;
            set;
        }

        /// <summary>
        /// Nullable: the tracker sets it only for Error or Cancelled and leaves it null otherwise.
        /// </summary>
        public bool? canceled
        {
            get;
            set;
        }
    }
}
