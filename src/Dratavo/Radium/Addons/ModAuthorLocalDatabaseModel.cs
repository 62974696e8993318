/*
 * JSON record of an author's id and name, set only by deserialization through private setters.
 */
using Newtonsoft.Json;

namespace Dratavo.Radium.Addons
{
	public class ModAuthorLocalDatabaseModel
	{
        [JsonProperty( "id" )]
        public int Id
        {
            get;
            private set;
        }

        [JsonProperty( "name" )]
        public string Name
        {
            get;
            private set;
        }
    }
}
