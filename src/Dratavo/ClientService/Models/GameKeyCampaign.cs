/*
 * Describes a game key campaign: its state and mode as free strings, plus translations keyed by
 * string.
 */
using System.Collections.Generic;

namespace Dratavo.ClientService.Models
{
    public class GameKeyCampaign
    {
        public int ID { get; set; }
        public string State { get; set; }
        public string Mode { get; set; }
        public Dictionary<string, GameKeyCampaignTranslation> Translations { get; set; }
    }
}
