namespace Dratavo.ClientService.Models
{
    /// <summary>
    /// One language's texts of a <see cref="GameKeyCampaign"/>. No code reads its fields yet, so
    /// it declares none; a deserializer skips the ones a response carries.
    /// </summary>
    public class GameKeyCampaignTranslation
    {
    }
}
