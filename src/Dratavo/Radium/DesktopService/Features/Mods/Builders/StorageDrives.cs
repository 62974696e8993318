using System;
using Dratavo.Radium.DesktopService.Features.Mods.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;


namespace Dratavo.Radium.DesktopService.Features.Mods.Builders
{
    public class StorageDrives
    {
        public StorageDriveModel[] storageDrives { get; set; }

        public static StorageDrives FromJson(object json)
        {
            try
            {
                // if the information arrives as a JObject, it can be converted to the StorageDrives object directly.
                if (json is JObject objectJson)
                    return objectJson.ToObject<StorageDrives>();

                return JsonConvert.DeserializeObject<StorageDrives>((string) json);
            }
            catch (Exception ex)
            {
                // Every parse failure becomes a plain Exception, with the cause kept as the inner
                // exception.
                throw new Exception("Unable to parse storage model array", ex);
            }
        }
    }
}
