/*
 * Request body exposing the ids as the public field modIds, which Newtonsoft.Json writes under
 * that field name.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Dratavo.Server.Contract.Mods
{
    public class GetModsRequest 
    {
        public IEnumerable<int> modIds;

		public GetModsRequest(IEnumerable<int> addonIds) {
			this.modIds = addonIds;
		}
    }
}
