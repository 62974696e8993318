/*
 * Base for mod loader install tasks: it holds the loader version and the target instance, and
 * reserves a download path for the loader archive inside a fresh GUID-named folder under the
 * system temp directory.
 */
using System;
using System.IO;
using Dratavo.AddonService.DataModels.Client;
using Dratavo.Logging;
using Dratavo.Radium.InstallManagement;

namespace Dratavo.Radium.Minecraft.Installers
{
  public abstract class ModloaderInstallerProvider : BaseInstallTask
  {
    protected MinecraftGameInstance _instance;

    protected MinecraftModLoaderVersion _modloader;

    protected ModloaderInstallerProvider( IInstallTask parentInstallTask, MinecraftModLoaderVersion modLoader, MinecraftGameInstance instance )
      : base( parentInstallTask )
    {
      // Construction errors are logged, not thrown; a null modLoader, for example, leaves
      // DownloadFilePath null.
      try
      {
        _modloader = modLoader;
        _instance = instance;
        //Defer delete of the temp file
        var tempFolder = Guid.NewGuid().ToString();
        DownloadFilePath = Path.Combine( Path.GetTempPath(), tempFolder, _modloader.Filename );
      }
      catch ( Exception ex )
      {
        Logger.Error( ex, "Error during ModLoadInstaller construction" );
      }
    }

    protected virtual string VersionPath
        => Path.Combine( global::ElectronSettingsManager.Instance.GetSetting<string>( s => s.MinecraftSettings.VersionRoot, null, false ), ProfileName );

    protected virtual string ProfileName
        => _modloader.Name;

    protected MinecraftModLoaderVersion Modloader
    {
      get
      {
        return _modloader;
      }
      set
      {
        _modloader = value;
      }
    }

    protected string DownloadFilePath { get; set; }

    protected virtual void OnFilesFreed()
    {
      try
      {
        Logger.Info( "Deleting temporary modloader archive" );
        // Only the archive file is deleted; its GUID-named folder is left in the temp directory.
        File.Delete( DownloadFilePath );
      }
      catch ( FileNotFoundException )
      {
        //no-op
      }
      catch ( Exception ex )
      {
        Logger.Error( ex, "Error deleting modloading archive" );
      }
    }

    public virtual bool ShouldClearJarLocation()
    {
      return false;
    }
  }
}
