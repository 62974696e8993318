namespace Dratavo.Radium.Overlay {
    /// <summary>
    /// Holds status of a new player identity.
    /// </summary>
    public enum GameIdentityStatus {
        New,
        Confirmed,
        Declined
    }
}
