using System;
using System.Linq;
using System.IO;
using Dratavo.Common;
using Dratavo.Common.Base;
using Dratavo.Common.Extensions;
using Dratavo.Friends.Enums;
using Dratavo.Radium.Avatars;
using Dratavo.Radium.Games;
using Dratavo.Radium.Overlay.GameCommands;
using Dratavo.Radium.Overlay.Hooking;
using Dratavo.Radium.Overlay.Networking;
using Dratavo.Logging;

namespace Dratavo.Radium.Overlay
{
	/// <summary>
	/// Base class for game behaviors to implement common functionality
	/// </summary>
	public abstract class GameBehaviorBase : IGameBehavior
	{
		/// <summary>
		/// Set only after a background update finishes, so Init keeps retrying until one has
		/// completed; Update(ProcessEx) ignores this flag.
		/// </summary>
		private bool _updated;

		// IGameBehavior members
		/// <summary>
		/// The ID associated with this game behavior
		/// </summary>
		public abstract int GameID
		{
			get;
		}

		/// <summary>
		/// The name of the currently logged in character
		/// </summary>
		public string InGameName
		{
			get;
			protected set;
		}

		/// <summary>
		/// The region of the currently logged in character
		/// </summary>
		public string InGameRegion
		{
			get;
			protected set;
		}

		/// <summary>
		/// The button text to use for the character profile button
		/// </summary>
		public string CharacterProfileButtonText
		{
			get;
			protected set;
		}

		/// <summary>
		/// Event to notify UI of changes in behavior state
		/// </summary>
		public event EventHandler Changed;

		/// <summary>
		/// Triggers the changed event to let subscribers know to update their UI
		/// </summary>
		protected virtual void OnChanged()
		{
			// Copy the delegate first so a handler removed on another thread between the null
			// check and the call cannot cause a NullReferenceException.
			EventHandler changed = Changed;
			if (changed != null)
			{
				changed(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Update the name and realm and trigger changed events if necessary
		/// </summary>
		protected void Change(string name, string region)
		{
			// A null argument never triggers a change by itself, but once either value differs
			// both are overwritten, so a null name or region paired with a real change clears the
			// stored value.
			if (name != null && name != InGameName || region != null && region != InGameRegion)
			{
				InGameName = name;
				InGameRegion = region;
				OnChanged();
			}
		}

		/// <summary>
		/// Public entry point to Change for callers outside the behavior hierarchy.
		/// </summary>
		public void UpdateName(string name, string region)
		{
			Change(name, region);
		}

		/// <summary>
		/// Constructor
		/// </summary>
		protected GameBehaviorBase()
		{
			// So "Battle.Net" isn't displayed if we don't get the name
			CharacterProfileButtonText = "Profile";
		}

		/// <summary>
		/// For when the game itself hasn't been launched, but the client is running
		/// </summary>
		public void Init()
		{
			// Once a background update has run, the installed copy is not looked up again.
			if (_updated)
			{
				return;
			}

			// Only installs with a known game matching this behavior and a non-empty path qualify;
			// enabled installs sort ahead of disabled ones, and no match means nothing runs.
			IGameInstance inst = GameInstanceDatabase.Instance.GamesInstances.Where
			(
				i => (i.Game != null) && (i.Game.ID == GameID) && !i.InstallPath.IsNullOrEmpty()
			).OrderByDescending(g => g.IsEnabled).FirstOrDefault();

			if (inst != null)
			{
				// No bin path is known without a running process, so Update receives null for it.
				RunUpdate(inst.InstallPath, null);
			}
		}

		/// <summary>
		/// Update the install path and account name if they haven't been set yet or are out of date
		/// </summary>
		public void Update(ProcessEx p)
		{
			try
			{
				// Any failure here, including a null process, is logged as a warning rather than
				// thrown to the caller.
				string binPath = p.DirectoryName();
				string installPath = GetInstallPath(binPath);
				// An override can return null to skip both the path update and adding the game.
				if (null == installPath)
				{
					return;
				}

				RunUpdate(installPath, binPath);

				// Give the game a chance to update the InstallPath with something more useful
				// Here so it covers all code paths through the GameBehaviorBase
				GameManager.Instance.AddGameFromFilePath(installPath);
			}
			catch(Exception ex)
			{
				Dratavo.Logging.Logger.Warn(ex, "Exception updating game.", this);
			}
		}

		/// <summary>
		/// Tries to get the game path using this game behaviors definition, or just return a fallback path
		/// </summary>
		/// <param name="binPath">Existing path to the games bin folder</param>
		/// <returns>Parent folder of the bin folder, or null if it can't be found</returns>
		protected virtual string GetInstallPath(string binPath)
		{
			// If the parent call didn't work (like when the process is elevated), try using the bin folder instead
			// Note: Game default paths can then use this path
			return binPath;
		}

		/// <summary>
		/// Runs the path update in the background and marks the behavior as updated afterwards
		/// </summary>
		private void RunUpdate(string installPath, string binPath)
		{
			// Runs off the calling thread, so subclasses' Update must be thread safe and callers
			// cannot assume paths are set when this returns.
			TaskEx.TryRun(() =>
			{
				Update(installPath, binPath);
				// Not reached if Update throws, leaving the behavior eligible for another Init
				// attempt.
				_updated = true;
			}, null, null);
		}

		/// <summary>
		/// Update the behavior with paths
		/// </summary>
		/// <param name="installPath">Folder containing the game EXE, in the Dratavo Gaming structure, so Game/ and Launcher/ folders could also be found under this folder. This is typically the same as the Dratavo registry</param>
		/// <param name="binPath">Folder containing the Game EXE. This could be different from the installPath, such as Games/Rift/Live/Bin/</param>
		protected virtual void Update(string installPath, string binPath)
		{
			// Do nothing by default
		}

		/// <summary>
		/// Handles notification that a process of the monitored game has started
		/// </summary>
		/// <param name="e">The data relevant to the game process</param>
		public virtual void ProcessStarted(ProcessEventArgs e)
		{
			// Started before the file watcher and stopped after it is removed on exit, so watching
			// is torn down in reverse order.
			GameCommandProcessor.Instance.StartWatching(e);

			OverlayService service = OverlayManager.Instance.Service;

			if (null != service)
			{
				// Without an overlay service no file changes are reported for this process.
				service.AddFileWatcher(e.Process.Id, FileChanged);
			}
		}

		/// <summary>
		/// Handles notification that a process of the monitored game has exited
		/// </summary>
		/// <param name="e">The data relevant to the game process</param>
		public virtual void ProcessExited(ProcessEventArgs e)
		{
			// Remove watchers
			OverlayService service = OverlayManager.Instance.Service;

			if (null != service)
			{
				// Must pass the same handler that was added in ProcessStarted for the removal to
				// match.
				service.RemoveFileWatcher(e.Process.Id, FileChanged);
			}

			GameCommandProcessor.Instance.StopWatching(e);
		}

		/// <summary>
		/// Called when anything changes in the watched path.
		/// Be sure to	null-check OverlayManager.Instance.Config and 
		/// OverlayManager.Instance.Config.CurrentPlayerData before trying to use 
		/// CurrentPlayerData, as it may still be null.
		/// Also, always make sure that your path exists before trying
		/// to access it. The log folder, for example, will not exist
		/// until the game has been launched at least once.
		/// </summary>
		protected virtual void FileChanged(object sender, FileSystemEventArgs e)
		{
			// Do nothing by default
		}

		public virtual string GetAvatarUrl(string preferredAvatarUrl)
		{
			// Default to the given avatar URL if none of the game has been overridden.
			try
			{
				// Any failure yields null instead of the preferred URL, so callers must handle
				// null.
				return AvatarManager.Instance.GetAlternateAvatar(preferredAvatarUrl, new int[] { GameID });
			}
			catch (Exception exception)
			{
				Logger.Error(exception, null, null);
				return null;
			}
		}

		public virtual string GetAccountAvatarUrl(string preferredAvatarUrl)
		{
			// Default to the given avatar URL if none of the game has been overridden.
			return GetAvatarUrl(preferredAvatarUrl);
		}

		public virtual string GetCharacterPage(string name, string region)
		{
			// Null means this game has no character page.
			return null;
		}

		public virtual void SetPlayer(PlayerData player)
		{
			int gameID = GameID;
			string accountName = player.DisplayName;
			// The display name is used as both identity name and account name, stamped with the
			// current UTC time.
			AddIdentity(new GameIdentity(player.DisplayName, accountName, gameID, default(FriendPlatform), null, null, null, null, null, null, DateTime.UtcNow, null, null));

			// Only the name is updated here; the region is left as it was.
			if (InGameName != player.DisplayName)
			{
				InGameName = player.DisplayName;
				OnChanged();
			}
		}

		protected void AddIdentity(GameIdentity identity)
		{
			GameIdentityManager.Instance.Add(identity);
		}

		protected void AddIdentities(System.Collections.Generic.IEnumerable<GameIdentity> identities)
		{
			GameIdentityManager.Instance.AddAll(identities);
		}
	}
}
