/*
 * Pairs the project collection with the installed mod record removed from it; the constructor sets
 * both once and they are read-only afterwards.
 */
using FenlaLia.Contract.Mods;
using FenlaLia.Contract.Mods.Files;
using FenlaLia.Contract.Instance;
using Newtonsoft.Json;

namespace FenlaLia.Contract.Project
{
    public class ProjectUninstalledClientEvent
    {
        public ProjectUninstalledClientEvent(ProjectCollectionModel projectCollection, InstalledModModel projectInstanceModel)
        {
            this.projectCollection = projectCollection;
            this.project = projectInstanceModel;
        }
        public ProjectCollectionModel projectCollection { get; private set; }
        public InstalledModModel project { get; private set; }
    }
}
