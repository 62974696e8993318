/*
 * Builds an analytics event describing installed Sims 4 mods and sends it through the analytics
 * service. To build the event, it picks the Sims 4 game instance with the most installed mods and
 * tallies each mod's file modules by extension into two counts: one for local mods and one for the
 * rest. When no Sims 4 instance exists, no event is built and nothing is sent.
 */
using Dratavo.Common.Extensions;
using Dratavo.Domain.Analytics;
using Dratavo.Domain.Analytics.TheSims4;
using Dratavo.Domain.Games;
using Dratavo.Radium;
using Dratavo.Radium.Addons;
using Dratavo.Radium.Games.Instance;
using System.Linq;
using System.Threading.Tasks;

namespace Dratavo.Plugin.Analytics
{
    internal class ModsPortfolioService : IModsPortfolioService
    {
        private IGameInstanceRepository _gameInstanceRepository;
        private IAnalyticsService _analyticsService;
        public ModsPortfolioService(IGameInstanceRepository gameInstanceRepository, IAnalyticsService analyticsService)
        {
            _gameInstanceRepository = gameInstanceRepository;
            _analyticsService = analyticsService;
    
        }
        public async Task SendModsPortfolioEventAsync()
        {
            var sims4PortfolioEvent = CreateSims4PortfolioEvent();
            if (sims4PortfolioEvent != null)
            {
                await _analyticsService.TrySendEventAsync("cf_mods_portfolio_status", sims4PortfolioEvent);
            }
        }

        private Sims4ModsPortfolioEvent CreateSims4PortfolioEvent()
        {
            var installedMods = GetSims4InstanceInstalledMods();
            if (installedMods == null)
            {
                return null;
            }
            
            // Two separate tallies: mods flagged IsLocal go into the second, which becomes the
            // event's second argument.
            var installedModsCount = new Sims4ModsTypeCount(0, 0, 0);
            var installedModsDDLCount = new Sims4ModsTypeCount(0, 0, 0);
            foreach (var mod in installedMods)
            {
                if (mod.IsLocal)
                {
                    CountModsByType(mod, installedModsDDLCount);
                }
                else
                {
                    CountModsByType(mod, installedModsCount);
                }
            }

            return new Sims4ModsPortfolioEvent(installedModsCount, installedModsDDLCount);
        }

        /// <summary>
        /// Adds to the given tally by each module's file extension. The match is exact and
        /// case-sensitive, so ".Package" or any other extension is not counted; for example, a
        /// module whose Foldername ends in ".package" raises Package by one.
        /// </summary>
        private void CountModsByType(AddonInstance mod, Sims4ModsTypeCount modsCount)
        {
            foreach (var file in mod.InstalledFile.Modules)
            {
                var fileInfo = new System.IO.FileInfo(file.Foldername);
                var ext = fileInfo.Extension;
                switch (ext)
                {
                    case ".trayitem":
                        modsCount.TrayItem++;
                        break;
                    case ".package":
                        modsCount.Package++;
                        break;
                    case ".ts4script":
                        modsCount.Script++;
                        break;
                }
            }
        }

        private AddonInstance[] GetSims4InstanceInstalledMods()
        {
            var instances = _gameInstanceRepository.GetByGameId(GameId.Sims4);
            if (instances == null || instances.IsEmpty())
            {
                return null;
            }
            
            var instancesList = instances.ToList();
            // Start from the first instance and replace it only on a strictly larger mod count, so
            // ties keep the earlier one: counts 3, 5, 5 select the second instance.
            var theLargerInstance = instancesList[0];
            for (int i = 1; i < instancesList.Count; i++)
            {   
                if (theLargerInstance.InstalledMods.Length < instancesList[i].InstalledMods.Length)
                {
                    theLargerInstance = instancesList[i];
                }
            }
            
            return theLargerInstance.InstalledMods;
        }
    }
}
