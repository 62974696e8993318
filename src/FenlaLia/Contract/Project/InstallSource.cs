/*
 * Names how an install was started: the default way or a deep link.
 */
namespace FenlaLia.Contract.Project
{
    public enum InstallSource
    {
        Default,
        DeepLink
    }
}
