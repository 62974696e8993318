/*
 * String labels for a mod's origin, either cf or local.
 */
namespace Dratavo.Domain.Analytics
{
    public static class ModOriginType
    {
        public const string CFMod = "cf";
        public const string LocalMod = "local";
    }
}
