/*
 * Sends game identities to the Laguna GameIdentity notifier as AddIdentity changes, either singly
 * after a name and search-term check, or as a batch merged by equality and sent in one raise.
 */
using System.Collections.Generic;
using System.Linq;
using Dratavo.Common.Base;
using Dratavo.Logging;
using Dratavo.Radium.Desktop.Models.GameIdentity;

namespace Dratavo.Radium.Overlay
{
    public class GameIdentityManager : BaseSingleton<GameIdentityManager>
    {
        private static readonly LogCategory Log = new LogCategory("GameIdentityManager");

        public void Add(GameIdentity identity)
        {
            // A null or empty value in either field drops the identity with a warning, and nothing
            // is raised.
            if (string.IsNullOrEmpty(identity.Name) || string.IsNullOrEmpty(identity.SearchTerm))
            {
                Log.Warn("Will not add identity with empty name or search term. {0}", identity);
                return;
            }
            Dratavo.Radium.Desktop.Laguna.GameIdentity.RaiseIdentitiesChanged(IdentitiesChangedReason.AddIdentity, new GameIdentityInfo[] { identity.GetIdentityInfo() });
        }

        public void AddAll(IEnumerable<GameIdentity> identities)
        {
            // Keys and values hold the same instance, so a lookup finds the first-seen identity
            // that an incoming one equals.
            Dictionary<GameIdentity, GameIdentity> dictionary = new Dictionary<GameIdentity, GameIdentity>();
            foreach (GameIdentity identity in identities)
            {
                GameIdentity value;
                if (dictionary.TryGetValue(identity, out value))
                {
                    // For input A, A2, B with A equal to A2, A2's data merges into A and the raise
                    // carries two infos.
                    value.UpdateFrom(identity);
                    continue;
                }
                dictionary.Add(identity, identity);
            }
            // Empty input raises nothing.
            if (dictionary.Count > 0)
            {
                GameIdentityInfo[] identities2 = dictionary.Keys.Select(delegate (GameIdentity x) { return x.GetIdentityInfo(); }).ToArray();
                Dratavo.Radium.Desktop.Laguna.GameIdentity.RaiseIdentitiesChanged(IdentitiesChangedReason.AddIdentity, identities2);
            }
        }
    }
}
