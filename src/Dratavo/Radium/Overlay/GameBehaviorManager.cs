using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using System.Reflection;
using Dratavo.Util;
using Dratavo.Common;
using Dratavo.Common.Base;
using Dratavo.Radium.ShortcutLauncher;
using Dratavo.Radium.Overlay.Hooking;
using Dratavo.Logging;

namespace Dratavo.Radium.Overlay
{
	/// <summary>
	/// Picks one behavior per game ID, loading them through MEF and creating a default behavior for
	/// IDs with no match.
	/// </summary>
	public class GameBehaviorManager : BaseSingleton<GameBehaviorManager>
	{
		[ImportMany]
		private readonly List<IGameBehavior> _gameBehaviors;

		/// <summary>
		/// Assigned only when this process has a ProcessConfig, otherwise Current stays null.
		/// </summary>
		private static readonly IGameBehavior _current;

		public IGameBehavior this[int gameID]
		{
			get { return GetGameBehavior(gameID, null, false); }
		}

		public static IGameBehavior Current
		{
			get { return _current; }
		}

		static GameBehaviorManager()
		{
			if (ProcessConfig.Current != null)
			{
				// Touching Instance here runs the constructor, which reads ProcessConfig.Current
				// to choose catalogs.
				_current = Instance.GetGameBehavior(ProcessConfig.Current.GameID, ProcessEx.GetCurrentProcess(), true);
			}
		}

		public GameBehaviorManager()
		{
			_gameBehaviors = new List<IGameBehavior>();

			try
			{
				AggregateCatalog cat = new AggregateCatalog();
				cat.Catalogs.Add(new AssemblyCatalog(Assembly.Load("Dratavo.Radium.Overlay.GameBehaviors")));

				// Shortcut launcher should never have game behaviors
				if (ProcessConfig.Current == null)
				{
					// The runtime behaviors assembly is loaded only when there is no
					// ProcessConfig.
					cat.Catalogs.Add(new AssemblyCatalog(Assembly.Load("Dratavo.Radium.Overlay.Runtime.GameBehaviors")));
				}

				CompositionContainer container = new CompositionContainer(cat);
				// Fills _gameBehaviors through the ImportMany field; a load or composition failure
				// leaves it empty, and every ID then falls back to default behaviors.
				container.ComposeParts(this);

				if (_gameBehaviors.Count == 0)
				{
					Logger.Warn("GameBehaviorManager imports could not be satisfied.");
				}
			}
			catch (Exception ex)
			{
				Logger.Error(ex, "Exception while initializing GameBehaviorManager.");
			}
		}

		public void ProcessStarted(ProcessEventArgs e)
		{
			GetGameBehavior(e.Config.GameID, e.Process, true).ProcessStarted(e);
		}

		public void ProcessExited(ProcessEventArgs e)
		{
			// Passing false means the exited process is not used to update paths.
			GetGameBehavior(e.Config.GameID, e.Process, false).ProcessExited(e);
		}

		private IGameBehavior GetGameBehavior(int gameID, ProcessEx proc, bool isRunning)
		{
			// With several behaviors sharing an ID, the first one imported wins.
			IGameBehavior behavior = _gameBehaviors.FirstOrDefault(b => b.GameID == gameID);

			if (null == behavior)
			{
				Logger.Info("Creating default game behavior for game #" + gameID);

				behavior = new DefaultGameBehavior(gameID);
				// Cached so later lookups for the same ID reuse this instance; the list is not
				// locked.
				_gameBehaviors.Add(behavior);
			}

			// If the requested process is null this means that the process is not
			// currently running but one of the launcher behaviors is at least
			// available to provide information that we don't need a running game process
			if (null == proc)
			{
				behavior.Init();
			}

			// We don't update if running is false, which means the process is 
			// being closed and we're just trying to access the behavior
			else if (isRunning)
			{
				behavior.Update(proc);
			}

			return behavior;
		}
	}
}
