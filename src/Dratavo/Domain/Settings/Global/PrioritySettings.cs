/*
 * Game id paired with a GUID string, both fixed at construction; the GUID is neither parsed nor
 * checked.
 */
namespace Dratavo.Domain.Settings.Global
{
    public class PrioritySettings
    {
        public PrioritySettings(int gameID, string guid)
        {
            GameID = gameID;
            Guid = guid;
        }

        public int GameID { get; private set; }

        public string Guid { get; private set; }
    }
}
