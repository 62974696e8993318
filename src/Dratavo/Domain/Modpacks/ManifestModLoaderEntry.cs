/*
 * Modloader entry with an id and a nullable Primary flag, which stays null rather than false when
 * unset.
 */
namespace Dratavo.Domain.Modpacks
{
    public class ManifestModLoaderEntry
    {
        public string Id { get; set; }

        public bool? Primary { get; set; }
    }
}
