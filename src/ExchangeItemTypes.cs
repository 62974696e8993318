/// <summary>
/// The kind of item a tray file shares; the number is the one in the tray file names
/// ("0x00000001!..."), and an item holding several kinds is AllTypes.
/// </summary>
public enum ExchangeItemTypes
{
    InvalidType = 0,
    Household = 1,
    Blueprint = 2,
    Room = 3,
    AllTypes = 4
}
