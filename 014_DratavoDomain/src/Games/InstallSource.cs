namespace Dratavo.Domain.Games
{
    public enum InstallSource
    {
        /// <summary>
        /// Default is zero, so unset values read as Default rather than DeepLink.
        /// </summary>
        Default = 0,
        DeepLink = 1,
    }
}
