/// <summary>
/// A sim's gender as the tray metadata stores it (bit flags of the game's sim data).
/// </summary>
public enum SimGender : uint
{
    Unknown = 0,
    Male = 0x1000,
    Female = 0x2000
}
