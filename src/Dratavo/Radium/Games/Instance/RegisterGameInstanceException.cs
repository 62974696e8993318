namespace Dratavo.Radium.Games.Instance
{
    /// <summary>
    /// Raised when a game instance type cannot be registered with the repository, e.g. when it has
    /// no public static RegisterType method.
    /// </summary>
    public class RegisterGameInstanceException : GameInstanceException
    {
        public RegisterGameInstanceException(string message) : base(message) { }
    }
}
