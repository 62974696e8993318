using System.Threading.Tasks;

namespace Dratavo.Games.Core.UE4SS;

public enum Ue4ssLayout
{
    Default             = 0,
    Ue4ssFolder         = 1,
    Ue4ssFolderInZip    = 2,
}

public interface IUE4SSManagementService
{
    Task       InstallAsync(string targetPath, Ue4ssLayout layout = Ue4ssLayout.Default, string downloadUrl = null);
    bool       IsInstalled(string path);
    void       PatchConfig(string path);

    Task EnableMod(string modsPath, string modFolder);
}
