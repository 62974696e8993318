/*
 * Holds an in-memory list of backup manifests, each tagged with its manifest path, game addon path
 * and game id. LoadManifest reads the XML file when it exists and otherwise adds an empty
 * manifest, and GetById returns the first entry for a game id.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;

namespace Dratavo.Radium.InstallManagement.Cmod2
{
    public class BackupManager : BaseSingleton<BackupManager>
    {
        public List<BackupManifest> Manifests { get; set; }

        public BackupManager()
        {
            Manifests = new List<BackupManifest>();
        }

        public BackupManifest GetById(int pGameId)
        {
            return Manifests.FirstOrDefault(p => p.GameId == pGameId);
        }

        /// <summary>
        /// Each call adds an entry, so loading the same game id twice leaves two entries, and
        /// GetById returns the earlier one.
        /// </summary>
        public void LoadManifest(string manifestPath, string gameAddonPath, int gameId)
        {
            if (File.Exists(manifestPath))
            {
                var serializer = new XmlSerializer(typeof(BackupManifest));
                using (TextReader reader = new StreamReader(File.Open(manifestPath, FileMode.Open, FileAccess.Read)))
                using (var xmlReader = XmlReader.Create(reader,
                           new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null }))
                {
                    BackupManifest result = null;
                    result = serializer.Deserialize(xmlReader) as BackupManifest;
                    result.ManifestPath = manifestPath;
                    result.GameAddonPath = gameAddonPath;
                    result.GameId = gameId;
                    Manifests.Add(result);
                }
            }
            else
            {
                var newManifestObject = new BackupManifest();
                newManifestObject.ManifestPath = manifestPath;
                newManifestObject.GameAddonPath = gameAddonPath;
                newManifestObject.GameId = gameId;
                Manifests.Add(newManifestObject);
            }
        }
    }
}
