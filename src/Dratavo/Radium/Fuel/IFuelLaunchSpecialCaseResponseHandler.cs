namespace Dratavo.Radium.Fuel
{
    /// <summary>
    /// Handles the user's answers to prompts shown for launch special cases such as install and
    /// update.
    /// </summary>
    public interface IFuelLaunchSpecialCaseResponseHandler
    {
        /// <summary>   Handle add install response. </summary>
        ///
        /// <param name="prodId">                   Product ID. </param>
        /// <param name="skipUserConfirmationPrompts"> Whether to skip the confirmation prompts
        /// (e.g. for performing silent, non-interactive install routines).
        /// </param>
        void HandleUiResponse_AddInstall(string prodId, bool skipUserConfirmationPrompts);

        /// <summary>   Handle add update response. </summary>
        ///
        /// <param name="prodId">               Product ID. </param>
        /// <param name="launchAfterUpdate">    The launch after update. </param>
        void HandleUiResponse_AddUpdate(string prodId, bool launchAfterUpdate);

        /// <summary>   Handle add launch response. </summary>
        ///
        /// <param name="prodId">   Product ID. </param>
        void HandleUiResponse_AddLaunch(string prodId);
    }
}
