/*
 * Wraps the base JSON parsing so that a failed parse reports an example body filled with the
 * caller's guid.
 */
using System;
using Newtonsoft.Json;

namespace Dratavo.Radium.DesktopService.Features.Mods.Contracts.Common
{
    /// <summary>
    /// A request for one game instance; a non-empty guid given to FromJson replaces the body's.
    /// </summary>
    public class BaseGameInstanceRequest<T> : BaseRequest<T>
        where T : class, IGameInstanceRequestId, new()
    {
        public static T FromJson(object json, string guid = "")
        {
            T result;
            try
            {
                result = BaseRequest<T>.FromJson(json);
            }
            catch (Exception ex)
            {
                var template = new T { GameInstanceGuid = guid };
                // Unwraps the base class's own wrapper exception so the original parse error is
                // kept once, not nested twice.
                throw new Exception("Invalid parameter (example: " + JsonConvert.SerializeObject(template) + ")", ex.InnerException ?? ex);
            }

            // With the default empty guid, the GameInstanceGuid read from the body is kept.
            if (!string.IsNullOrEmpty(guid))
            {
                result.GameInstanceGuid = guid;
            }
            return result;
        }
    }
}
