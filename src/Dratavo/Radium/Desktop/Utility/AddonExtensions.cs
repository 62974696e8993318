/*
 * Converts service and install-management objects (games, game instances, addons, files,
 * categories, attachments, sync data, install prompt choices) into the desktop's Info models. It
 * also sorts addon lists and looks up category parents. Single-item converters return null for
 * null input, and ToAddonInfo, ToAddonInstanceInfo and ToAddonFileInfo also catch and log
 * constructor exceptions, returning null. The plural converters run each element through the
 * matching single converter and drop the nulls, so a bad element shortens the array instead of
 * failing the whole call. Sorting by name, category and author shares one comparer, while sorting
 * by game version goes through GetLatestGameVersion, ParseGameVersion and ReplaceAlphaWithDot.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;

using Dratavo.AddOns;
using Dratavo.Logging;
using Dratavo.ServiceClients.AddOns;
using Dratavo.Radium.Addons;
using Dratavo.Radium.AddonSync;
using Dratavo.Radium.Desktop.Models.Addons;
using Dratavo.Radium.InstallManagement;
using Dratavo.Radium.InstallManagement.Cmod2.Scripting;
using Dratavo.Radium.Networking;
using Dratavo.Common.Extensions;
using Dratavo.ClientService.Models;

namespace Dratavo.Radium.Desktop.Utility
{
	public static class AddonExtensions
	{
		/// <summary>
		/// Shared key comparer for the string sorts below: invariant culture with ignoreCase set to
		/// true, so "abc" and "ABC" compare equal. StringComparer places a null key before any
		/// string, so addons with a null name come first in ascending order.
		/// </summary>
		static readonly IComparer<string> Comparer = StringComparer.Create( System.Globalization.CultureInfo.InvariantCulture, true );

		[MethodImplAttribute( MethodImplOptions.NoInlining )]
		public static GameInfo ToGameInfo( this global::Dratavo.AddOns.Game game )
		{
			if( game == null )
				return ( null );

			// The logo URL is built through AssetUrl with the square game-page logo asset, so the
			// game's ID must be usable in the asset URL format.
			return ( new GameInfo( game.ID, game.Name, game.AssetUrl( AddonConstants.ASSET_LOGO_SQUARE_GAMEPAGE ), game.CategorySections, game.SupportsAddons ) );
		}

		[MethodImplAttribute( MethodImplOptions.NoInlining )]
		public static GameInfo[] ToGameInfos( this IEnumerable<global::Dratavo.AddOns.Game> games )
		{
			if( games == null )
				return ( null );

			// A null element yields null from ToGameInfo, and the Where removes it, so the result
			// can be shorter than the input.
			return ( games.Select( ToGameInfo ).Where( o => o != null ).ToArray() );
		}

		[MethodImplAttribute( MethodImplOptions.NoInlining )]
		public static GameInstanceInfo ToGameInstanceInfo( this IGameInstance instance )
		{
			if( instance == null )
				return ( null );

			// Without a Game the instance is still converted, just with a null logo URL.
			var logoUrl = instance.Game != null ? instance.Game.AssetUrl( AddonConstants.ASSET_LOGO_SQUARE_GAMEPAGE ) : null;
			var info = new GameInstanceInfo( instance, logoUrl );

			return ( info );
		}

		[MethodImplAttribute( MethodImplOptions.NoInlining )]
		public static GameInstanceInfo[] ToGameInstanceInfos( this IEnumerable<IGameInstance> instances )
		{
			if( instances == null )
				return ( null );

			return ( instances.Select( ToGameInstanceInfo ).Where( o => o != null ).ToArray() );
		}

		[MethodImplAttribute( MethodImplOptions.NoInlining )]
		public static AddonInfo ToAddonInfo( this BaseAddon addon )
		{
			// An addon without ParentAddOn is rejected before the constructor runs, so AddonInfo
			// always receives a populated parent.
			if( ( addon == null )
				|| ( addon.ParentAddOn == null ) )
			{
				return ( null );
			}

			// Constructor failures are logged and turned into null so that ToAddonInfos can skip
			// one broken addon and still return the rest.
			try
			{
				return ( new AddonInfo( addon ) );
			}
			catch( Exception ex )
			{
				Logger.Error( ex );
				return ( null );
			}
		}

		[MethodImplAttribute( MethodImplOptions.NoInlining )]
		public static string[] GetSupportedVersions( this BaseAddon addon )
		{
			// Returns an empty array rather than null, so callers can enumerate the result without
			// a null check.
			if( ( addon == null ) || ( addon.ParentAddOn == null ) || ( addon.ParentAddOn.GameVersionLatestFiles == null ) )
				return ( new string[ 0 ] );

			// Distinct uses default string equality, which is case-sensitive: entries "1.12",
			// "1.12", "1.13" give ["1.12", "1.13"].
			return ( addon.ParentAddOn.GameVersionLatestFiles
				.Where( gv => ( gv != null ) && ( gv.GameVesion != null ) )
				.Select( gv => gv.GameVesion )
				.Distinct()
				.ToArray() );
		}

		[MethodImplAttribute( MethodImplOptions.NoInlining )]
		public static bool IsGameVersionSupported( this BaseAddon addon, string gameVersion )
		{
			if( ( addon == null ) || ( addon.ParentAddOn == null ) || ( addon.ParentAddOn.GameVersionLatestFiles == null ) )
				return ( false );

			// Plain string equality with no version parsing, so "1.12" does not match an entry
			// stored as "1.12.0".
			return ( addon.ParentAddOn.GameVersionLatestFiles.Any( gv => ( gv != null ) && ( gv.GameVesion == gameVersion ) ) );
		}

		[MethodImplAttribute( MethodImplOptions.NoInlining )]
		public static AddonInfo[] ToAddonInfos( this IEnumerable<BaseAddon> addons )
		{
			if( addons == null )
			{
				// Unlike the game and category converters, a null collection here is logged as a
				// warning before null is returned.
				Logger.Warn( "Addons collection was null" );
				return ( null );
			}

			return ( addons.Select( ToAddonInfo ).Where( o => o != null ).ToArray() );
		}

		[MethodImplAttribute( MethodImplOptions.NoInlining )]
		public static AddonInstanceInfo ToAddonInstanceInfo( this AddonInstance addon )
		{
			// An instance needs both its parent addon and its game instance before
			// AddonInstanceInfo is built.
			if( ( addon == null )
				|| ( addon.ParentAddOn == null )
				|| ( addon.GameInstance == null ) )
			{
				return ( null );
			}

			try
			{
				return ( new AddonInstanceInfo( addon ) );
			}
			catch( Exception ex )
			{
				Logger.Error( ex );
				return ( null );
			}
		}

		[MethodImplAttribute( MethodImplOptions.NoInlining )]
		public static AddonMigrationGameInstanceInfo[] ToAddonMigrationGameInstanceInfos( this AddonGameInstance[] gameInstances )
		{
			// The array itself must not be null, because it goes straight into Select without a
			// check.
			return ( gameInstances.Select( ToAddonMigrationGameInstanceInfo ).Where( o => o != null ).ToArray() );
		}

		[MethodImplAttribute( MethodImplOptions.NoInlining )]
		public static AddonMigrationGameInstanceInfo ToAddonMigrationGameInstanceInfo( this AddonGameInstance gameInstance )
		{
			return ( new AddonMigrationGameInstanceInfo( gameInstance ) );
		}

		[MethodImplAttribute( MethodImplOptions.NoInlining )]
		public static AddonAttachmentInfo GetDefaultImageAttachmentInfo( this AddOn addon )
		{
			// When the addon has no default attachment, the primary category avatar URL is used as
			// both image and thumbnail, with no title or description and IsDefault false. The
			// addon itself must not be null.
			return ( addon.DefaultAttachment.ToAddonAttachmentInfo() ?? new AddonAttachmentInfo( addon.PrimaryCategoryAvatarUrl, addon.PrimaryCategoryAvatarUrl, null, null, false ) );
		}

		[MethodImplAttribute( MethodImplOptions.NoInlining )]
		public static AddonInstanceModuleInfo[] GetModuleInfos( this AddonInstance addon )
		{
			// With no installed file there are no modules to report, so null is returned rather
			// than an empty array.
			if( ( addon == null )
				|| ( addon.InstalledFile == null ) )
			{
				return ( null );
			}

			// Each module is named by the last segment of its folder path, so a folder ending in
			// "\Foo" is named "Foo", and a path with a trailing separator gives an empty name.
			return ( addon.InstalledModulePaths.Select( folder => new AddonInstanceModuleInfo( Path.GetFileName( folder ), folder ) ).ToArray() );
		}

		[MethodImplAttribute( MethodImplOptions.NoInlining )]
		public static AddonInstanceInfo[] ToAddonInstanceInfos( this IEnumerable<AddonInstance> addons )
		{
			if( addons == null )
			{
				Logger.Warn( "Addons collection was null" );
				return ( null );
			}

			return ( addons.Select( ToAddonInstanceInfo ).Where( o => o != null ).ToArray() );
		}

		[MethodImplAttribute( MethodImplOptions.NoInlining )]
		public static AddonCategoryInfo ToAddonCategoryInfo( this global::Dratavo.AddOns.Category cat )
		{
			if( cat == null )
				return ( null );

			return ( new AddonCategoryInfo( cat ) );
		}

		[MethodImplAttribute( MethodImplOptions.NoInlining )]
		public static AddonCategoryInfo[] ToAddonCategoryInfos( this IEnumerable<global::Dratavo.AddOns.Category> cats )
		{
			if( cats == null )
				return ( null );

			return ( cats.Select( ToAddonCategoryInfo ).Where( o => o != null ).ToArray() );
		}

		[MethodImplAttribute( MethodImplOptions.NoInlining )]
		public static AddonFileInfo ToAddonFileInfo( this AddOnFile file )
		{
			if( file == null )
				return ( null );

			try
			{
				return ( new AddonFileInfo( file ) );
			}
			catch( Exception ex )
			{
				Logger.Error( ex );
				return ( null );
			}
		}

		[MethodImplAttribute( MethodImplOptions.NoInlining )]
		public static AddonFileInfo[] ToAddonFileInfos( this IEnumerable<AddOnFile> files )
		{
			if( files == null )
			{
				Logger.Warn( "Files collection was null" );
				return ( null );
			}

			return ( files.Select( ToAddonFileInfo ).Where( o => o != null ).ToArray() );
		}

		[MethodImplAttribute( MethodImplOptions.NoInlining )]
		public static AddonCategorySectionInfo ToAddonCategorySectionInfo( this CategorySection section )
		{
			if( section == null )
				return ( null );

			// Only the section's ID and name are carried over.
			return ( new AddonCategorySectionInfo( section.ID, section.Name ) );
		}

		[MethodImplAttribute( MethodImplOptions.NoInlining )]
		public static AddonCategorySectionInfo[] ToAddonCategorySectionInfos( this IEnumerable<CategorySection> sections )
		{
			if( sections == null )
				return ( null );

			return ( sections.Select( ToAddonCategorySectionInfo ).Where( o => o != null ).ToArray() );
		}

		[MethodImplAttribute( MethodImplOptions.NoInlining )]
		public static AddonAttachmentInfo ToAddonAttachmentInfo( this AddOnAttachment attachment )
		{
			if( attachment == null )
				return ( null );

			return ( new AddonAttachmentInfo( attachment.Url, attachment.ThumbnailUrl, attachment.Title, attachment.Description, attachment.IsDefault ) );
		}

		[MethodImplAttribute( MethodImplOptions.NoInlining )]
		public static AddonAttachmentInfo[] ToAddonAttachmentInfos( this IEnumerable<AddOnAttachment> attachments )
		{
			if( attachments == null )
				return ( null );

			return ( attachments.Select( ToAddonAttachmentInfo ).Where( o => o != null ).ToArray() );
		}

		[MethodImplAttribute( MethodImplOptions.NoInlining )]
		public static string AssetUrl( this global::Dratavo.AddOns.Game game, string assetName )
		{
			// Fills GAME_ASSET_URL_FORMAT with the game ID and the asset name, in that order, then
			// resolves the result as a static-content URL. The game must not be null; ToGameInfo
			// and ToGameInstanceInfo check this before calling.
			var path = global::Dratavo.Common.Extensions.StringExtensions.FormatWith( AddonConstants.GAME_ASSET_URL_FORMAT, new object[]
			{
				game.ID,
				assetName
			} );

			return ( ServiceConstants.GetStaticUrl( path ) );
		}

		[MethodImplAttribute( MethodImplOptions.NoInlining )]
		public static InstallTokenInfo ToInstallTokenInfo( this InstallToken token )
		{
			if( token == null )
				return ( null );

			return ( new InstallTokenInfo( token ) );
		}

		#region Ordering

		[MethodImplAttribute( MethodImplOptions.NoInlining )]
		public static IOrderedEnumerable<T> OrderByName<T>( this IEnumerable<T> addons ) where T : BaseAddon
		{
			// Names are trimmed so that leading or trailing spaces do not move an addon in the
			// order. A null name stays null and sorts first. Elements must not be null.
			return ( addons.OrderBy( a => a.Name != null ? a.Name.Trim() : a.Name, Comparer ) );
		}

		[MethodImplAttribute( MethodImplOptions.NoInlining )]
		public static IOrderedEnumerable<T> OrderByNameDescending<T>( this IEnumerable<T> addons ) where T : BaseAddon
		{
			return ( addons.OrderByDescending( a => a.Name != null ? a.Name.Trim() : a.Name, Comparer ) );
		}

		[MethodImplAttribute( MethodImplOptions.NoInlining )]
		public static IOrderedEnumerable<T> ThenByName<T>( this IOrderedEnumerable<T> addons ) where T : BaseAddon
		{
			return ( addons.ThenBy( a => a.Name != null ? a.Name.Trim() : a.Name, Comparer ) );
		}

		[MethodImplAttribute( MethodImplOptions.NoInlining )]
		public static IOrderedEnumerable<T> ThenByName<T, TAddon>( this IOrderedEnumerable<T> items, Func<T, TAddon> selector ) where TAddon : BaseAddon
		{
			// The selector pulls the addon out of each wrapper item and must not return null,
			// since its Name is read directly.
			return ( items.ThenBy( i =>
			{
				var a = selector( i );
				return ( a.Name != null ? a.Name.Trim() : a.Name );
			}, Comparer ) );
		}

		[MethodImplAttribute( MethodImplOptions.NoInlining )]
		public static IOrderedEnumerable<T> OrderByCategory<T>( this IEnumerable<T> addons ) where T : BaseAddon
		{
			// The key is the trimmed name of the category whose Id equals PrimaryCategoryId, or ""
			// when there are no categories or none matches. In ascending order, those addons come
			// before any named category.
			return ( addons.OrderBy( a =>
			{
				if( a.Categories != null )
				{
					var category = a.Categories.FirstOrDefault( c => ( c.Id == a.PrimaryCategoryId ) );
					if( category != null )
						return ( category.Name.Trim() );
				}

				return ( "" );
			}, Comparer ) );
		}

		[MethodImplAttribute( MethodImplOptions.NoInlining )]
		public static IOrderedEnumerable<T> OrderByCategoryDescending<T>( this IEnumerable<T> addons ) where T : BaseAddon
		{
			return ( addons.OrderByDescending( a =>
			{
				if( a.Categories != null )
				{
					var category = a.Categories.FirstOrDefault( c => ( c.Id == a.PrimaryCategoryId ) );
					if( category != null )
						return ( category.Name.Trim() );
				}

				return ( "" );
			}, Comparer ) );
		}

		[MethodImplAttribute( MethodImplOptions.NoInlining )]
		public static IOrderedEnumerable<T> OrderByGameVersion<T>( this IEnumerable<T> addons ) where T : BaseAddon
		{
			// Addons with no parsable game version get Version 0.0 from GetLatestGameVersion, so
			// they come first here and last in the descending variant.
			return ( addons.OrderBy<T, Version>( GetLatestGameVersion ) );
		}

		[MethodImplAttribute( MethodImplOptions.NoInlining )]
		public static IOrderedEnumerable<T> OrderByGameVersionDescending<T>( this IEnumerable<T> addons ) where T : BaseAddon
		{
			return ( addons.OrderByDescending<T, Version>( GetLatestGameVersion ) );
		}

		[MethodImplAttribute( MethodImplOptions.NoInlining )]
		public static Version GetLatestGameVersion( this BaseAddon a )
		{
			// No default file or an empty version list yields 0.0, the lowest possible key.
			if( ( a.DefaultFile == null ) || ( a.DefaultFile.GameVersion == null ) || !a.DefaultFile.GameVersion.Any() )
				return ( new Version() );

			try
			{
				// Each version string is parsed and the highest is kept. For ["1.12.2", "1.13"],
				// this gives 1.12.2 and 1.13, and 1.13 wins because its minor part, 13, exceeds
				// 12.
				return ( a.DefaultFile.GameVersion
					.Select( ParseGameVersion )
					.OrderByDescending( v => v ).First() );
			}
			catch( Exception ex )
			{
				// Any failure while sorting is logged with the raw version list and treated as
				// 0.0, so one addon cannot break the whole ordering.
				var str = string.Join( ", ", a.DefaultFile.GameVersion );
				Logger.Warn( ex, "Failed to sort game versions: " + str );
				return ( new Version() );
			}
		}

		[MethodImplAttribute( MethodImplOptions.NoInlining )]
		public static Version ParseGameVersion( string gameVersion )
		{
			try
			{
				// Normalizes to digit groups joined by single dots. For example, "v1_13" becomes
				// "1.13" and "1.12-Snapshot" becomes "1.12", while letters and spaces are dropped
				// without a dot, so "1 12" becomes "112".
				gameVersion = gameVersion.ReplaceAlphaWithDot();

				// Input that is null, or that held no digits such as "Classic", gives 0.0.
				if( string.IsNullOrWhiteSpace( gameVersion ) )
					return ( new Version() );

				// The named group captures every dot-separated number in the match, so "1.12.2"
				// yields three captures: 1, 12 and 2.
				var regex = new Regex( @"(?<number>\d+)(?:\.(?<number>\d+))*" );
				var matches = regex.Match( gameVersion );
				var captures = matches.Groups[ "number" ].Captures;
				switch( captures.Count )
				{
					case 0:
						{
							Logger.Warn( "Could not parse game version: " + gameVersion );
							return ( new Version() );
						}
					// A single number becomes a major version with minor 0: "7" gives 7.0.
					case 1: return ( new Version( captures[ 0 ].ToInt32(), 0 ) );
					case 2: return ( new Version( captures[ 0 ].ToInt32(), captures[ 1 ].ToInt32() ) );
					case 3: return ( new Version( captures[ 0 ].ToInt32(), captures[ 1 ].ToInt32(), captures[ 2 ].ToInt32() ) );
				}

				// Four or more numbers use only the first four: "1.2.3.4.5" gives 1.2.3.4.
				return ( new Version( captures[ 0 ].ToInt32(), captures[ 1 ].ToInt32(), captures[ 2 ].ToInt32(), captures[ 3 ].ToInt32() ) );
			}
			catch( Exception ex )
			{
				// Reached, for example, when a digit group is too long for int.Parse: an 11-digit
				// group overflows, and the result is 0.0.
				Logger.Error( ex, "Could not parse game version: " + gameVersion );
				return ( new Version() );
			}
		}

		[MethodImplAttribute( MethodImplOptions.NoInlining )]
		static string ReplaceAlphaWithDot( this string a )
		{
			if( a == null )
				return ( null );

			var result = new StringBuilder();
			// Counts punctuation characters seen since the last digit. A dot is written only when
			// a new digit group follows.
			int dots = 0;
			for( int i = 0; i < a.Length; i++ )
			{
				if( char.IsPunctuation( a[ i ] ) )
				{
					dots++;
					continue;
				}

				if( !char.IsDigit( a[ i ] ) )
					continue;

				// The result.Length check keeps leading punctuation from producing a dot, and
				// trailing punctuation never adds one because no digit follows it. Repeated
				// punctuation collapses, so "1..2" gives "1.2".
				if( ( result.Length > 0 ) && ( dots > 0 ) )
					result.Append( '.' );

				dots = 0;

				result.Append( a[ i ] );
			}

			return ( result.ToString() );
		}

		[MethodImplAttribute( MethodImplOptions.NoInlining )]
		static int ToInt32( this Capture a )
		{
			// Input here is digits only, so the only expected failure is overflow, which
			// ParseGameVersion catches.
			return ( int.Parse( a.Value ) );
		}

		[MethodImplAttribute( MethodImplOptions.NoInlining )]
		public static IOrderedEnumerable<T> OrderByAuthor<T>( this IEnumerable<T> addons ) where T : BaseAddon
		{
			// Author keys are trimmed and compared the same way as names, and a null author sorts
			// first.
			return ( addons.OrderBy( a => a.PrimaryAuthor != null ? a.PrimaryAuthor.Trim() : a.PrimaryAuthor, Comparer ) );
		}

		[MethodImplAttribute( MethodImplOptions.NoInlining )]
		public static IOrderedEnumerable<T> OrderByAuthorDescending<T>( this IEnumerable<T> addons ) where T : BaseAddon
		{
			return ( addons.OrderByDescending( a => a.PrimaryAuthor != null ? a.PrimaryAuthor.Trim() : a.PrimaryAuthor, Comparer ) );
		}

		[MethodImplAttribute( MethodImplOptions.NoInlining )]
		public static IOrderedEnumerable<T> OrderByPopularity<T>( this IEnumerable<T> addons ) where T : BaseAddon
		{
			// OrderByPopularity sorts by Rank from high to low. The OrderByPopularityDescending
			// and ThenByPopularityDescending variants below sort Rank from low to high.
			return ( addons.OrderByDescending( a => a.Rank ) );
		}

		[MethodImplAttribute( MethodImplOptions.NoInlining )]
		public static IOrderedEnumerable<T> OrderByPopularityDescending<T>( this IEnumerable<T> addons ) where T : BaseAddon
		{
			return ( addons.OrderBy( a => a.Rank ) );
		}

		[MethodImplAttribute( MethodImplOptions.NoInlining )]
		public static IOrderedEnumerable<T> OrderByPopularityDescending<T, TAddon>( this IEnumerable<T> items, Func<T, TAddon> selector ) where TAddon : BaseAddon
		{
			// Selector variant for wrapper items. The selector must return a non-null addon for
			// every item.
			return ( items.OrderBy( a => selector( a ).Rank ) );
		}

		[MethodImplAttribute( MethodImplOptions.NoInlining )]
		public static IOrderedEnumerable<T> ThenByPopularityDescending<T>( this IOrderedEnumerable<T> addons ) where T : BaseAddon
		{
			return ( addons.ThenBy( a => a.Rank ) );
		}

		[MethodImplAttribute( MethodImplOptions.NoInlining )]
		public static IOrderedEnumerable<T> ThenByPopularityDescending<T, TAddon>( this IOrderedEnumerable<T> items, Func<T, TAddon> selector ) where TAddon : BaseAddon
		{
			return ( items.ThenBy( a => selector( a ).Rank ) );
		}

		[MethodImplAttribute( MethodImplOptions.NoInlining )]
		public static IOrderedEnumerable<T> ThenByPopularity<T>( this IOrderedEnumerable<T> addons ) where T : BaseAddon
		{
			// Secondary key with Rank from high to low, matching OrderByPopularity's direction.
			return ( addons.ThenByDescending( a => a.Rank ) );
		}

		[MethodImplAttribute( MethodImplOptions.NoInlining )]
		public static IOrderedEnumerable<T> ThenByPopularity<T, TAddon>( this IOrderedEnumerable<T> items, Func<T, TAddon> selector ) where TAddon : BaseAddon
		{
			return ( items.ThenByDescending( a => selector( a ).Rank ) );
		}

		#endregion

		#region Addon Sync

		/// <summary>
		/// Sync converters follow the same pattern: null in, null out, with no exception handling
		/// around the constructor.
		/// </summary>
		[MethodImplAttribute( MethodImplOptions.NoInlining )]
		public static AddonSyncProfileInfo ToAddonSyncProfileInfo( this CSyncProfile profile )
		{
			if( profile == null )
				return ( null );

			return ( new AddonSyncProfileInfo( profile ) );
		}

		[MethodImplAttribute( MethodImplOptions.NoInlining )]
		public static AddonSyncProfileInfo[] ToAddonSyncProfileInfos( this IEnumerable<CSyncProfile> profiles )
		{
			if( profiles == null )
				return ( null );

			return ( profiles.Select( ToAddonSyncProfileInfo ).Where( o => o != null ).ToArray() );
		}

		[MethodImplAttribute( MethodImplOptions.NoInlining )]
		public static AddonSyncGroupInfo ToAddonSyncGroupInfo( this SyncedGameInstance instance )
		{
			if( instance == null )
				return ( null );

			return ( new AddonSyncGroupInfo( instance ) );
		}

		[MethodImplAttribute( MethodImplOptions.NoInlining )]
		public static AddonSyncGroupInfo[] ToAddonSyncGroupInfos( this IEnumerable<SyncedGameInstance> groups )
		{
			if( groups == null )
				return ( null );

			return ( groups.Select( ToAddonSyncGroupInfo ).Where( o => o != null ).ToArray() );
		}

		[MethodImplAttribute( MethodImplOptions.NoInlining )]
		public static AddonSyncComputerInfo ToAddonSyncComputerInfo( this SyncedComputer syncedComputer )
		{
			if( syncedComputer == null )
				return ( null );

			return ( new AddonSyncComputerInfo( syncedComputer ) );
		}

		[MethodImplAttribute( MethodImplOptions.NoInlining )]
		public static AddonSyncComputerInfo[] ToAddonSyncComputerInfos( this IEnumerable<SyncedComputer> syncedComputers )
		{
			if( syncedComputers == null )
				return ( null );

			return ( syncedComputers.Select( ToAddonSyncComputerInfo ).Where( o => o != null ).ToArray() );
		}

		#endregion

		#region Categories

		[MethodImplAttribute( MethodImplOptions.NoInlining )]
		public static int ParentId( this AddOnCategory category )
		{
			// Returns -1 for a null category or an Id missing from CategoryDatabase. A top-level
			// category returns its own Id, otherwise its immediate parent's Id. For example,
			// category 5 with parent 2 gives 2, and category 2 with no parent also gives 2.
			if( category == null )
				return ( -1 );

			var myCat = CategoryDatabase.Instance.GetByKey( category.Id );
			if( myCat == null )
				return ( -1 );
			if( myCat.ParentId == null )
				return ( category.Id );

			return ( myCat.ParentId.Value );
		}

		[MethodImplAttribute( MethodImplOptions.NoInlining )]
		public static int RootId( this AddOnCategory category )
		{
			if( category == null )
				return ( -1 );

			var myCat = CategoryDatabase.Instance.GetByKey( category.Id );
			if( myCat == null )
				return ( -1 );

			// Walks parent links until it reaches a category with no parent. For example, 9 leads
			// to its parent 5, then to 2, which has none, giving 2. Any ancestor missing from the
			// database makes the result -1.
			int parentID = category.Id;
			while( myCat.ParentId != null )
			{
				parentID = myCat.ParentId.Value;
				myCat = CategoryDatabase.Instance.GetByKey( parentID );
				if( myCat == null )
					return ( -1 );
			}
			return ( parentID );
		}

		[MethodImplAttribute( MethodImplOptions.NoInlining )]
		public static AddOnCategory PrimaryCategory( this AddOn addon )
		{
			// The addon must not be null. Besides the null-categories case, null is also returned
			// when no category's Id equals PrimaryCategoryId.
			if( addon.Categories == null )
			{
				Logger.Warn( "Addon has no categories", addon.Id );
				return ( null );
			}

			var item = addon.Categories.FirstOrDefault( i => ( i.Id == addon.PrimaryCategoryId ) );

			return ( item );
		}
		#endregion

		#region Install Manager

		/// <summary>
		/// Converts an install script's prompt choice for display, with null passing through as
		/// null.
		/// </summary>
		[MethodImplAttribute( MethodImplOptions.NoInlining )]
		public static AddonInstallTaskPromptChoiceItemInfo ToAddonInstallTaskPromptChoiceItemInfo( this PromptChoiceItem item )
		{
			if( item == null )
				return ( null );

			return ( new AddonInstallTaskPromptChoiceItemInfo( item ) );
		}

		[MethodImplAttribute( MethodImplOptions.NoInlining )]
		public static AddonInstallTaskPromptChoiceItemInfo[] ToAddonInstallTaskPromptChoiceItemInfos( this IEnumerable<PromptChoiceItem> items )
		{
			if( items == null )
				return ( null );

			return ( items.Select( ToAddonInstallTaskPromptChoiceItemInfo ).Where( o => o != null ).ToArray() );
		}

		#endregion
	}
}
