/*
 * Installs a modpack from an unpacked folder into a Minecraft game instance by reading its
 * manifest.json and running a fixed sequence of child install tasks. Run loads and caches the
 * manifest in _manifest, resolves the mod loader and updates the instance. It then runs, in order,
 * the base game install, validation of the listed files, the mod loader installers, the overrides
 * copy and one addon install per manifest file, and saves the instance last. The private steps all
 * read _manifest, so they depend on Run having loaded it first. Dependencies of the listed files
 * are fetched recursively into the instance's addon database, so the later addon installs can
 * resolve them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using Dratavo;
using Dratavo.AddonService.DataModels.Client;
using Dratavo.Common;
using Dratavo.Common.Extensions;
using Dratavo.Common.IO;
using Dratavo.Logging;
using Dratavo.Radium.Addons;
using Dratavo.Radium.Addons.Enumerations;
using Dratavo.Radium.Addons.ServiceClient;
using Dratavo.Radium.InstallManagement;
using Dratavo.Radium.Minecraft.Events;
using Dratavo.Radium.Minecraft.InstallTasks;
using Dratavo.Radium.Minecraft.Models;
using L = Dratavo.FenlaLia.Localization.Dratavo_Radium_Localization_L;

namespace Dratavo.Radium.Minecraft.Installers
{
  /// <summary>
  /// The default install task that deconstructs modpacks and installs
  /// additional mods.
  /// </summary>
  public class MinecraftModpackInstallerProvider : ModpackInstallerProvider
  {
    private static readonly LogCategory Logger = new LogCategory( nameof( MinecraftModpackInstallerProvider ) );

    private readonly BaseAddon _addon;

    /// <summary>
    /// Assigned only in Run and null before it; the validation, overrides and download steps
    /// dereference it.
    /// </summary>
    private MinecraftModpackManifest _manifest;

    /// <summary>
    /// Folder the modpack was unpacked into: manifest.json and the overrides folder are read from
    /// here, and the overrides path must resolve inside it.
    /// </summary>
    private readonly DirectoryInfo _installDirectory;

    /// <summary>
    /// Same object as the base-class _instance, held with its concrete type for the override list
    /// and the addon install calls.
    /// </summary>
    private readonly MinecraftGameInstance _gameInstance;

    public MinecraftModpackInstallerProvider( IInstallTask installTask, DirectoryInfo source, BaseAddon addon, MinecraftGameInstance instance, ModpackInstallOptions options = ModpackInstallOptions.None )
      : base( installTask, null, ModpackInstallOptions.None )
    {
      // The base constructor was given null and None, so options and instance are set here; the
      // fields are assigned before the check, and a null instance then throws
      // ArgumentNullException from this constructor.
      _options = options;
      _instance = instance;
      _gameInstance = instance;
      _installDirectory = source;
      _addon = addon;

      if ( _instance == null )
      {
        throw new ArgumentNullException( nameof( instance ) );
      }
    }

    /// <summary>
    /// Casts the base-class instance back; because the constructor stores a MinecraftGameInstance
    /// there, this returns the same object as _gameInstance.
    /// </summary>
    private MinecraftGameInstance MinecraftGameInstance
        => _instance as MinecraftGameInstance;

    private MinecraftModpackManifest GetManifest()
    {
      // The raw JSON text is rewritten before parsing so "minecraftVersion" is read as "version";
      // this is a plain substring replace over the whole text, not a key-aware rename.
      return Manifest.LoadJson<MinecraftModpackManifest>( ExtractManifestJson( _installDirectory.FullName ).Replace( "minecraftVersion", "version" ) );
    }

    public override IEnumerable<ManifestResource> GetManifestResources()
    {
      // Reads and parses manifest.json from disk on every call, separately from the copy that Run
      // caches.
      return GetManifest().Files;
    }

    public override object Run()
    {
      SetStatus( L.Minecraft_InstallTask_Step_ExtractingManifest, "Extracting manifest..." );
      _manifest = GetManifest();

      // A manifest whose mod loader cannot be matched in the loader database stops the install
      // before the instance is touched.
      var loader = ModLoaderDatabase.Instance.ConvertFromManifestModLoader( _manifest );
      if ( loader == null )
        throw new Exception( "Failed to get mod loader from manifest!" );

      // In update mode the instance's existing folders are reused and default subfolder creation
      // is skipped.
      var updatingInstance = _options.HasFlag( ModpackInstallOptions.Update );

      if ( updatingInstance && MinecraftGameInstance == null )
      {
        throw new Exception( "Instance cannot be null for a update" );
      }

      var instance = MinecraftGameInstance;
      instance.UpdateFromManifest( _manifest );
      // Stamps the instance with this task's token before any child task runs against it.
      instance.InstallToken = Token;
      instance.BaseModLoader = loader;

      if ( !updatingInstance )
      {
        SetStatus( L.Minecraft_InstallTask_Step_CreatingFolder, "Creating target folder..." );
        instance.CreateDefaultSubFolders();
      }

      // The base game install runs before validation and the loader installers, so the instance's
      // game files are in place before loaders are added on top.
      var installTask = new MinecraftInstallTask( this, instance );
      RunChild( installTask );
      // Validation fills the addon database and the per-addon file maps that DoChildFileDownloads
      // later reads from.
      DoValidateManifest();

      // Mod loader
      var loaderInstaller = ModLoaderDatabase.Instance.GetInstaller( this, loader, instance );
      RunChild( loaderInstaller );

      // Optional additional mod loaders, found in the install manifest
      if ( instance.AdditionalModLoaders != null )
      {
        // ToArray builds every additional loader installer before the first one runs.
        foreach ( var child in instance.AdditionalModLoaders.Select( modLoader => ModLoaderDatabase.Instance.GetInstaller( this, modLoader, instance ) ).ToArray() )
        {
          RunChild( child );
        }
      }

      // Overrides are copied after the loaders and before the mod downloads; SaveToDisk runs last,
      // so the ModpackOverrides list set during the overrides step is persisted.
      ApplyManifestOverrides();
      DoChildFileDownloads();
      instance.SaveToDisk();

      // The task produces no result value; success is signalled by returning without throwing.
      return null;
    }

    /// <summary>
    /// Refreshes the addon database for every project listed in the manifest, fetches the listed
    /// files in one service call, and stores each returned file in its addon's Files map,
    /// prefetching library dependencies as it goes. An empty service result only logs a warning,
    /// but a returned key with no addon in the database aborts the install.
    /// </summary>
    private void DoValidateManifest()
    {
      if ( _manifest.Files == null || !_manifest.Files.Any() ) return;

      SetStatus( "Validating Manifest Files...", "Validating Manifest Files..." );
      Progress = 0;

      var addonDB = MinecraftGameInstance.AddonDatabase;
      var addonIds = _manifest.Files.Select( p => p.ProjectID ).ToList();
      // The second argument is true here, while DoChildFileDownloads refreshes the same IDs with
      // false.
      addonDB.UpdateCache( addonIds, true );

      var fileIds = _manifest.Files.Select( file => file.FileID ).ToList();

      var files = fileIds == null || fileIds.IsEmpty() ? null : AddonServiceClient.Instance.GetAddonFiles( fileIds ).Response;

      if ( files == null || files.IsEmpty() )
      {
        Logger.Warn( $"{nameof( AddonServiceClient.Instance.GetAddonFiles )}() returned 0 results." );
        return;
      }

      // Each key of the returned map is looked up as an addon ID, and its value is enumerated as
      // that addon's files.
      foreach ( var id in files.Keys )
      {
        var browsableAddon = addonDB.GetAddonById( id );
        if ( browsableAddon == null || browsableAddon.ParentAddon == null )
        {
          throw new Exception( $"Missing file for addon {id} in database. Aborting installation." );
        }

        foreach ( var file in files[ id ] )
        {
          // A fresh set per file is seeded with all the manifest's project IDs, so those projects
          // are never fetched as dependencies, and IDs tracked for one file do not carry over to
          // the next.
          FetchDependencies( file, new HashSet<int>( addonIds ) );

          if ( browsableAddon.ParentAddon.Files == null )
          {
            browsableAddon.ParentAddon.Files = new Dictionary<int, AddonFile>();
          }

          // An existing entry with the same file ID is kept, so a repeated file is not added
          // twice.
          if ( !browsableAddon.ParentAddon.Files.ContainsKey( file.Id ) )
          {
            browsableAddon.ParentAddon.Files.Add( file.Id, file );
          }
        }
      }

      Progress = 100;
    }

    /// <summary>
    /// Only RequiredLibrary and OptionalLibrary relations are followed; other relation types are
    /// ignored. The recursion with FetchDependency walks each library's default file in turn.
    /// </summary>
    private void FetchDependencies( AddonFile file,
                                    ISet<int> alreadyFetchedAddonIDs )
    {
      foreach ( var dependency in file.Dependencies.Where(
                                                          d => d.Type == ProjectFileRelationType.RequiredLibrary
                                                               || d.Type == ProjectFileRelationType.OptionalLibrary ) )
        FetchDependency( dependency.AddonId, alreadyFetchedAddonIDs );
    }

    /// <summary>
    /// Example: the manifest lists project 10, whose file requires 20, and 20's default file
    /// requires 10. FetchDependency(20) finds 20 outside {10}, fetches it and adds it, giving {10,
    /// 20}, then recurses; FetchDependency(10) finds 10 in the set, logs a warning and returns.
    /// </summary>
    private void FetchDependency( int addonId,
                                  ISet<int> alreadyFetchedAddonIDs )
    {
      // Using a HashSet and deciding among multiple versions of the same library
      // will allow for circular dependencies
      // We will explicitly abort here if this happens
      if ( alreadyFetchedAddonIDs.Contains( addonId ) )
      {
        Logger.Warn( "Detected circular dependency reference. Aborting." );
        return;
      }

      var installedAddonDatabase = MinecraftGameInstance.AddonDatabase;
      var addon = installedAddonDatabase.GetAddonById( addonId );
      // The service is only called when the local database lacks the addon, its parent, or a
      // default file.
      if ( addon == null || addon.ParentAddon == null || addon.DefaultFile == null )
      {
        Logger.Info( $"Pre-fetching addon dependency {addonId}" );
        // A null result or an addon returned without a default file aborts the install.
        addon = installedAddonDatabase.UpdateAddon( addonId, false );
        if ( addon == null || addon.DefaultFile == null )
        {
          throw new Exception( $"This modpack requires a dependency that is missing or no longer available. Missing Addon ID: {addonId}" );
        }
      }

      // The ID is recorded only after a successful fetch and before recursing, so a cycle back to
      // it stops at the check above.
      alreadyFetchedAddonIDs.Add( addonId );
      FetchDependencies( addon.DefaultFile, alreadyFetchedAddonIDs );
    }

    /// <summary>
    /// Copies the manifest's overrides folder over the instance's install directory, records the
    /// relative paths of the overridden files on the instance, and then deletes the overrides
    /// folder from the unpacked pack. A manifest with no overrides name does nothing. Any failure
    /// is logged and rethrown.
    /// </summary>
    private void ApplyManifestOverrides()
    {
      try
      {
        if ( !string.IsNullOrEmpty( _manifest.Overrides ) )
        {
          // Path.Combine with a rooted or ".."-containing manifest value can point anywhere, so
          // the resolved path is checked before anything is copied.
          var overridesPath = System.IO.Path.Combine( _installDirectory.FullName, _manifest.Overrides );
          if ( !IsWithinDirectory( overridesPath, _installDirectory.FullName ) )
          {
            throw new Exception( $"Overrides folder '{_manifest.Overrides}' is outside of the modpack folder." );
          }

          var overridesDirectory = new DirectoryInfo( overridesPath.PatchForLongPathSupport() );
          if ( overridesDirectory.Exists )
          {
            SetStatus( "Copying overrides...", "Copying overrides..." );
            CopyFolder( overridesDirectory, MinecraftGameInstance.InstallDirectory, L.Minecraft_InstallTask_Step_CopyingOverrideMask, true, false, true, InstallTaskReportsStatusType.OverallProgress );

            var overridenFiles = new List<string>();
            // Only top-level subdirectories are scanned, so files lying directly in the overrides
            // root are copied above but not added to this list.
            foreach ( var directory in overridesDirectory.GetDirectories( "*", SearchOption.TopDirectoryOnly ) )
            {
              // Folders listed in UpgradePreserveFolders are still copied above but are left out
              // of the recorded override list.
              if ( MCConstants.UpgradePreserveFolders.Contains( directory.Name ) )
              {
                Logger.Info( "Skipping overrides folder for later updgrade: " + directory.FullName );
                continue;
              }

              // Paths are relative to the overrides root, so each entry starts with its subfolder
              // name, for example "config/x.cfg".
              var dirFiles = directory.GetFiles( "*", SearchOption.AllDirectories ).Select( p => p.GetRelativePath( overridesDirectory ) ).ToArray();
              overridenFiles.AddRange( dirFiles );
            }

            _gameInstance.ModpackOverrides = overridenFiles.ToArray();

            SetStatus( L.Minecraft_InstallTask_Step_RemovingOverrideMask.FormatWith( _addon?.Name ?? "Unknown" ), "Removing overrides..." );
            // The overrides folder is removed only after its contents have been copied and listed.
            DeleteFolder( overridesDirectory, null, false, false, InstallTaskReportsStatusType.OverallProgress );
          }
          else
            Logger.Info( "Overrides specified in manifest but no folder exists in archive...skipping" );
        }
      }
      catch ( Exception e )
      {
        Logger.Error( e, "Cannot unpack manifest items" );
        throw;
      }
    }

    /// <summary>
    /// Both paths are made absolute and stripped of trailing separators before comparing, ignoring
    /// case. With base C:\pack, "C:\pack\overrides" matches the prefix "C:\pack\" and returns true,
    /// and "C:\pack\..\other" resolves to C:\other and returns false. "C:\packfoo" also returns
    /// false because a separator is appended to the prefix.
    /// </summary>
    private static bool IsWithinDirectory( string path, string baseDirectory )
    {
      var separators = new[] { System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar };
      var basePath = System.IO.Path.GetFullPath( baseDirectory ).TrimEnd( separators );
      var fullPath = System.IO.Path.GetFullPath( path ).TrimEnd( separators );

      return fullPath.Equals( basePath, StringComparison.OrdinalIgnoreCase )
             || fullPath.StartsWith( basePath + System.IO.Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase );
    }

    /// <summary>
    /// Installs every manifest file as a child addon install task in manifest order, updating
    /// status and progress per file. A missing addon or file, a missing category section or an
    /// unknown category aborts the install, while files flagged unavailable are still installed and
    /// are only logged together at the end.
    /// </summary>
    private void DoChildFileDownloads()
    {
      if ( _manifest.Files == null || !_manifest.Files.Any() ) return;

      var unavailableAddons = new List<string>();

      // Despite its name, this holds the total file count and is used as the divisor for progress.
      var progressPerFile = _manifest.Files.Count;
      var doneCount = 0;

      var addonIds = _manifest.Files.Select( p => p.ProjectID ).ToList();
      MinecraftGameInstance.AddonDatabase.UpdateCache( addonIds, false );

      Progress = 0;
      foreach ( var localFile in _manifest.Files )
      {
        // Cancellation is checked before each file, so a cancel takes effect between addon
        // installs.
        CheckCancellation();

        var projectFile = localFile;
        doneCount++;

        var addon = MinecraftGameInstance.AddonDatabase.GetAddonById( localFile.ProjectID );
        if ( addon == null || addon.ParentAddon == null )
        {
          throw new InstallTaskFailedException( new Exception(),
                                               new ModpackInstallCompletedEventArgs( null, ModpackInstallCode.CannotFindChildAddon, localFile.ProjectID.ToString() ) );
        }

        var locationString = L.Minecraft_InstallTask_Step_ModInstallMask.FormatWith( doneCount, progressPerFile, addon.Name );

        SetStatus( locationString,
                   locationString );

        // Integer division rounds down: 3 of 8 files gives 300 / 8 = 37.
        Progress = Convert.ToInt32( ( 100 * doneCount ) / progressPerFile );

        // Try local cache first, then remote
        var addonFile = addon.ParentAddon.LatestFiles.FirstOrDefault( p => p.Id == projectFile.FileID );

        if ( ( addonFile == null ) && ( addon.ParentAddon.Files != null ) )
        {
          addon.ParentAddon.Files.TryGetValue( projectFile.FileID, out addonFile );
        }

        if ( addonFile == null )
        {
          Logger.Info( "Fetching child file from service" );
          addonFile = AddonServiceClient.Instance.GetAddonFile( projectFile.ProjectID, projectFile.FileID ).Response;
        }

        if ( addonFile == null )
        {
          throw new InstallTaskFailedException( new Exception(),
                                               new ModpackInstallCompletedEventArgs( null, ModpackInstallCode.CannotFindChildAddon, projectFile.FileID.ToString() ) );
        }

        if ( addon.ParentAddon.CategorySection == null )
        {
          throw new Exception( $"Child addon: {addon.Name} is has invalid package type." );
        }

        if ( !addonFile.IsAvailable )
        {
          var unavailableAddon = $"Project: {addon.ID} File: {addonFile.Id}  FileName: {addonFile.FileName} FileStatus: {addonFile.FileStatus.ToString()}";
          unavailableAddons.Add( unavailableAddon );
        }

        WebHeaderCollection addonInstallHeaders = null;
        // When the pack's own addon is known, its ID is sent as a request header, formatted with
        // the invariant culture, on each child download.
        if ( _addon != null )
        {
          addonInstallHeaders = new WebHeaderCollection
          {
            {
              "x-elerium-packfileid",
              _addon.ID.ToString( CultureInfo.InvariantCulture )
            }
          };
        }

        if ( CategoryDatabase.Instance.GetById( addon.PrimaryCategoryId ) == null )
        {
          throw new Exception( $"Unable to get category {addon.PrimaryCategoryId} for addon {addon.ID}" );
        }

        //Install task
        var gameInstanceAddon = _gameInstance.GetAddOnById( addon.ID ) ?? addon;
        // The target path is null so the instance picks the install directory; the ninth argument
        // is true unless the manifest marks the file Required, and a missing Required value counts
        // as false.
        var installTask = _gameInstance.CreateAddonInstallTask( this,
                                                               gameInstanceAddon,
                                                               addonFile.Id,
                                                               null, // allow instance to use install dir
                                                               true,
                                                               addonInstallHeaders,
                                                               false,
                                                               InstallTaskReportsStatusType.OverallProgress,
                                                               !localFile.Required.GetValueOrDefault( false ),
                                                               InstallSource.Unknown );

        RunChild( installTask );
      }

      Progress = 100;

      if ( unavailableAddons.Count > 0 )
      {
        // The warning is logged only after all files have been processed, listing every
        // unavailable file in one entry.
        Logger.Warn( "Some files are marked as unavailable", unavailableAddons );
      }
    }
  }
}
