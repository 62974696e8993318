namespace Dratavo.Domain.Projects.Operation
{
    /// <summary>
    /// 98 and 99 mark endings the user or the app caused rather than a failure.
    /// </summary>
    public enum OperationCompletionReason
    {
        Successful = 1,
        Error = 2,
        AppShutdown = 98,
        Cancelled = 99,
        // A launch that did not start a game process and was not a failure (Dratavo.AppService MinecraftAppService).
        IntentionallyIgnored = 100
    }
}
