/*
 * Search result for an account on an external platform, whose icon is chosen by the Platform
 * value.
 */
using Dratavo.Friends.Enums;
using Dratavo.Radium.Networking;

namespace Dratavo.Radium.Friends
{
    public class PlatformSearchModel : BaseFriendSearchModel
    {
        public FriendPlatform Platform { get; set; }

        /// <summary>
        /// The enum's integer value names the image, so value 3 gives "/images/Platform/3.png".
        /// </summary>
        public override string IconUrl { get { return ServiceConstants.GetStaticUrl("/images/Platform/" + (int)Platform + ".png"); } }

        public PlatformSearchModel()
        {
        }
    }
}
