/*
 * An avatar whose Url is already complete, so FullUrl skips the host prefix.
 */
namespace Dratavo.Radium.Avatars
{
    public class IdentityAvatar : Avatar
    {
        public override string FullUrl { get { return this.Url; } }
    }
}
