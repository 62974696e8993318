namespace Dratavo.Radium.Games.Steam
{
    /// <summary>
    /// Steam's name as the game adapters show it beside the other launchers' (Constants.kEpic,
    /// Constants.kTakeTwo).
    /// </summary>
    public static class SteamConstants
    {
        public static readonly string kSteam = "Steam";
    }
}
