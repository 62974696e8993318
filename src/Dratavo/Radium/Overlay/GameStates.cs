namespace Dratavo.Radium.Overlay
{
    /// <summary>
    /// All of the game states that show up in the overlay.
    /// This is amalgamated from GamePlayState and GameUtil::GameState
    /// </summary>
    public enum GameStates
    {
        /// <summary>
        /// Values are merged from two game state sources, so a new member must fit both.
        /// </summary>
        None,
        Launcher,
        Loading,
        Login,
        InGame,
        EndOfGame,
        Lobby,
        GroupCreate
    }
}
