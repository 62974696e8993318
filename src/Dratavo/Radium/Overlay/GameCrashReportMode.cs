namespace Dratavo.Radium.Overlay
{
    /// <summary>
    /// In the Overlay, what kind of crash report mode should be enabled?
    /// Values correspond with Spade.GameCrashSubmission.CrashSubmissionState of the same name.
    /// </summary>
    public enum GameCrashReportMode
    {
        /// <summary>
        /// Names match the crash submission states of the same name, so keep both lists in step.
        /// </summary>
        None,
        SubmitWithPrompt,
        AutoSubmit
    }
}
