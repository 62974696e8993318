using Dratavo.Radium.Addons.Enumerations;

namespace Dratavo.Radium.DesktopService.Features.Mods.Models
{
    /// <summary>
    /// Result from DetectGameFromPath. Used exclusively to return multiple values from a method returning an ipc task type. It cannot use a tuple as the Json.Net parser may throw off on that.
    /// </summary>
    public class DetectGameFromPathResult
    {
        /// <summary>
        /// A parameterless constructor is kept so Json.Net can build the object when it
        /// deserializes.
        /// </summary>
        public DetectGameFromPathResult() { }

        /// <summary>
        /// Status being returned from DetectGameFromPath
        /// </summary>
        public DetectGameInstanceStatus? Status { get; set; }

        /// <summary>
        /// The GameId found for the path being detected. If the status is anything keeping this number from being identified, this value should be null.
        /// </summary>
        public int? GameID { get; set; }

        /// <summary>
        /// The GameInstanceGuid found for the path being detected. If the status is New, BetterMatch, Matched or MatchFoundFromGameInstance.
        /// </summary>
        public string GameInstanceGuid;
    }
}
