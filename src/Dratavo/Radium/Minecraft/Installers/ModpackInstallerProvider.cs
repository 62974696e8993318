/*
 * Base for modpack installers, and the factory that picks one from the type declared in an
 * unpacked pack's manifest.json. GetProvider makes sure the manifest exists and reads its type,
 * then returns a MinecraftModpackInstallerProvider for Minecraft or Query types and null for any
 * other type. ExtractManifestJson gives subclasses the raw manifest text to parse.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Dratavo.Logging;
using Dratavo.Radium.Addons;
using Dratavo.Radium.Addons.Enumerations;
using Dratavo.Radium.InstallManagement;
using Dratavo.Radium.Minecraft.Models;

namespace Dratavo.Radium.Minecraft.Installers
{
  public abstract class ModpackInstallerProvider : BaseInstallTask
  {
    protected IModpackInstance _instance;

    protected ModpackInstallOptions _options;

    public abstract IEnumerable<ManifestResource> GetManifestResources();

    protected ModpackInstallerProvider( IInstallTask parentInstallTask, IModpackInstance instance = null, ModpackInstallOptions options = ModpackInstallOptions.None )
      : base( parentInstallTask )
    {
      _instance = instance;
      _options = options;
    }

    /// <summary>
    /// Location where the modpack was unpacked on the local machine.
    /// </summary>
    public DirectoryInfo InstallDirectory { get; set; }

    /// <summary>
    /// For use by implementors that need a <see cref="AddonInstance"/> for tracking purposes.
    /// </summary>
    public AddonInstance Addon { get; set; }

    public static ModpackInstallerProvider GetProvider( IInstallTask rootInstallTask, MinecraftGameInstance minecraftInstance, DirectoryInfo installDirectory, AddonInstance addOn, AddonService.DataModels.Client.AddonFile file,
                                                           ModpackInstallOptions options = ModpackInstallOptions.None )
    {
      var fileName = Path.Combine( installDirectory.FullName, "manifest.json" );
      if ( !File.Exists( fileName ) )
      {
        // When the pack folder has no manifest, the instance is asked to write one, and the check
        // is repeated before giving up with an exception.
        minecraftInstance.WriteManifestFile();

        if ( !File.Exists( fileName ) )
        {
          throw new Exception( "Manifest file does not exist" );
        }
      }

      // The type name is parsed case-insensitively; a value that does not parse as a ManifestType
      // returns null instead of throwing.
      if ( !Enum.TryParse( Manifest.GetManifestTypeFromFile( fileName ), true, out ManifestType type ) )
      {
        return null;
      }

      switch ( type )
      {
        case ManifestType.Minecraft:
        case ManifestType.Query:
          return new MinecraftModpackInstallerProvider( rootInstallTask, installDirectory, addOn, minecraftInstance, options );
        default:
          Logger.Error( "Manifest Type not found", type );
          break;
      }

      return null;
    }

    protected string ExtractManifestJson( string source )
    {
      var result = "";
      try
      {
        // FileMode.Open throws when manifest.json is missing; that error, like any read error, is
        // logged and rethrown to the caller.
        using ( var manifestStream = new FileStream( Path.Combine( source, "manifest.json" ), FileMode.Open ) )
        using ( var manifestReader = new StreamReader( manifestStream ) )
        {
          result = manifestReader.ReadToEnd();
        }
      }
      catch ( Exception ex )
      {
        Logger.Error( ex, "Manifest could not be extracted" );
        throw;
      }

      return result;
    }
  }
}
