using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Dratavo.Radium.DesktopService.Features.Mods.Contracts.Common
{
    /// <summary>
    /// A request the UI sends as a JSON object or string; FromJson builds it and reports a bad body
    /// with an example of the expected shape.
    /// </summary>
    public class BaseRequest<T>
        where T : class, new()
    {
        public static T FromJson(object json)
        {
            try
            {
                return json is JObject jsonObject ? jsonObject.ToObject<T>() : JsonConvert.DeserializeObject<T>((string)json);
            }
            catch (Exception ex)
            {
                throw new Exception("Invalid parameter (example: " + JsonConvert.SerializeObject(new T()) + ")", ex);
            }
        }
    }
}
