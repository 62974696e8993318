namespace Dratavo.Plugin
{
    /// <summary>
    /// Why a handler is left out on a platform.
    /// </summary>
    internal enum ExclusionReason
    {
        NotSupported,
        AppStoreSandbox
    }
}
