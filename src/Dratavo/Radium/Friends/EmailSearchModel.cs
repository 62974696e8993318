/*
 * Search result found by email, adding nothing to the base model.
 */
namespace Dratavo.Radium.Friends
{
    public class EmailSearchModel : BaseFriendSearchModel
    {
        public EmailSearchModel()
        {
        }
    }
}
