/*
 * Search result for a user, adding nothing to the base model.
 */
namespace Dratavo.Radium.Friends
{
    public class UserSearchModel : BaseFriendSearchModel
    {
        public UserSearchModel()
        {
        }
    }
}
