/*
 * Forwards game detection requests to the GameManager singleton. Initialize passes GameManager the
 * delegate given at construction. DetectGames picks the plain or the asynchronous detection call,
 * and CancelDetectGames calls StopScan. AddGameFromPath flattens the add result into a model that
 * tolerates missing values.
 */
using System;
using Dratavo.Common.Base;
using Dratavo.Logging;
using Dratavo.Radium.DesktopService.Features.Mods.Models;
using Dratavo.Radium.Addons.Enumerations;
using Dratavo.Radium.Games;

namespace Dratavo.Plugin.App.Parts
{
    /// <summary> Wraps calls for <see cref="GameManager"/> </summary>
    internal class GameDetectionWrapper : BaseWrapper
    {
        #region Fields

        private readonly IGameManagerDelegate _delegate;

        #endregion

        public GameDetectionWrapper(GarreVikWrapper appWrapper, IGameManagerDelegate delegate_) : base(appWrapper)
        {
            _delegate = delegate_;
        }

        #region GameManager wrappers

        public void Initialize()
        {
            GameManager.Instance.Initialize(_delegate);
        }

        public void DetectGames(bool isComprehensive = false)
        {
            // The default false calls DetectGames and returns, while true calls DetectGamesAsync
            // and does not wait on anything it returns.
            if (!isComprehensive)
            {
                GameManager.Instance.DetectGames();
                return;
            }

            GameManager.Instance.DetectGamesAsync();
        }

        public void CancelDetectGames()
        {
            GameManager.Instance.StopScan();
        }

        public AddGameFromPathResult AddGameFromPath(string path)
        {
            // AddGameInstanceResult
            var result = GameManager.Instance.AddGameFromFilePath(path);
            // If result or its Instance is null, GameID becomes -1 and GameInstanceGuid null, and
            // Status is null only when result itself is null.
            return new AddGameFromPathResult
            {
                Status = result?.Status,
                GameID = result?.Instance?.GameTypeID ?? -1,
                GameInstanceGuid = result?.Instance?.Guid.ToString()
            };
        }

        #endregion
    }
}
