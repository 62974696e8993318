/*
 * These are extension helpers for add-on models. AssetUrl builds a static URL of the form
 * GameAssets/{game id}/{asset name}.png. ToInstallTokenModel returns null for a null token and
 * otherwise wraps the token in an InstallTokenModel.
 */
using Dratavo.Domain.Games;
using Dratavo.Radium.DesktopService.Features.Mods.Models;
using Dratavo.Radium.InstallManagement;
using Dratavo.Server.Communication.Networking;

namespace Dratavo.Radium.DesktopService.Features.Mods.Extensions
{
    public static class AddonExtensions
    {
        public static string AssetUrl(this Game game, string assetName)
        {
            return ServiceConstants.GetStaticUrl($"GameAssets/{game.Id}/{assetName}.png");
        }

        public static InstallTokenModel ToInstallTokenModel(this InstallToken token)
        {
            if (token == null)
                return null;

            return new InstallTokenModel(token);
        }
    }
}
