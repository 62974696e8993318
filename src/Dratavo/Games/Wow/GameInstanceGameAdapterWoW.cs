/*
 * Fills in flavor-dependent data on a World of Warcraft game instance. It sets the version type id
 * from the detected flavor, then the game version, then a display name that is unique among
 * instances of the same game type. The container builds a prototype that holds only the extractor
 * and the detector. Clone copies those services into a new adapter bound to a specific instance
 * and default adapter, which every instance method needs. PerformMigration records whether the
 * version type id changed from a previous instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dratavo.Domain.Games.Instance;
using Dratavo.Radium;
using Dratavo.Radium.Core;
using Dratavo.Radium.Games.GameInstanceGameAdapters;
using Dratavo.Logging;

namespace Dratavo.Games.Wow
{
	internal class GameInstanceGameAdapterWoW : GameInstanceGameAdapter, IClonableGameInstanceGameAdapter
	{
		private IGameFileVersionExtractor _gameFileVersionExtractor;
		private readonly IGameVersionFlavorDetector _gameVersionFlavorDetector;

		public IClonableGameInstanceGameAdapter CreatePrototype()
		{
			// The prototype has no instance, so Init and migration must run on a clone, not on it.
			return new GameInstanceGameAdapterWoW(null, null, _gameFileVersionExtractor, _gameVersionFlavorDetector);
		}

		public int GameId => (int)Dratavo.Domain.Games.GameId.WorldOfWarcraft;

		public IGameInstanceGameAdapter Clone(IGameInstance gameInstance, IGameInstanceGameAdapter defaultAdapter)
		{
			return new GameInstanceGameAdapterWoW(gameInstance, defaultAdapter, _gameFileVersionExtractor, _gameVersionFlavorDetector);
		}

		public GameInstanceGameAdapterWoW(IGameFileVersionExtractor gameFileVersionExtractor, IGameVersionFlavorDetector gameVersionFlavorDetector)
			: base(null, null)
		{
			_gameFileVersionExtractor = gameFileVersionExtractor;
			_gameVersionFlavorDetector = gameVersionFlavorDetector;
		}


		private GameInstanceGameAdapterWoW(IGameInstance gameInstance, IGameInstanceGameAdapter defaultAdapter, IGameFileVersionExtractor gameFileVersionExtractor, IGameVersionFlavorDetector gameVersionFlavorDetector) 
		: base(gameInstance, defaultAdapter)
		{
			_gameFileVersionExtractor = gameFileVersionExtractor;
			_gameVersionFlavorDetector = gameVersionFlavorDetector;
		}


		public override void Init()
		{
			// Order matters: the display name falls back on GameVersionTypeId, so the flavor must
			// be set before the name is chosen.
			SetGameVersionFlavor();
			SetGameVersion();
			OverrideGameName();
		}

		public override void InitAfterCreation()
		{
			SetGameVersionFlavor();
			SetGameVersion();
			OverrideGameName();
		}

		public override void PerformMigration(IGameInstance prevGameInstance)
		{
			IGameInstance gameInstance = _gameInstance;
			bool isFlavorConverted = PatchHelper.CheckIsFlavorConverted(prevGameInstance, gameInstance);
			gameInstance.ConversionData.IsFlavorConverted = isFlavorConverted;
			if (isFlavorConverted)
			{
				// The previous instance's display name, not a flavor value, is stored as the old
				// flavor.
				gameInstance.ConversionData.OldFlavor = ((IDomainGameInstance)prevGameInstance).Name;
			}
		}

		private void SetGameVersion()
		{
			// Failures are logged and swallowed so the remaining Init steps still run.
			try
			{
				string gameVersion = _gameFileVersionExtractor.GetGameVersion((IDomainGameInstance)_gameInstance);
				((IDomainGameInstance)_gameInstance).GameVersion = gameVersion;
			}
			catch (Exception exception)
			{
				Logger.Error(exception);
			}
		}

		private void SetGameVersionFlavor()
		{
			try
			{
				// A type id the user set by hand is never overwritten.
				if (!_gameInstance.WasGameVersionTypeIdManuallyChanged)
				{
					FlavorType? gameVersionFlavor = _gameVersionFlavorDetector.GetGameVersionFlavor(_gameInstance);
					if (gameVersionFlavor.HasValue)
					{
						// A flavor without a table entry yields null here, which clears the type
						// id.
						_gameInstance.GameVersionTypeId = _gameVersionFlavorDetector.FlavorTypeToGameVersionTypeId(gameVersionFlavor.Value);
					}
				}
			}
			catch (Exception exception)
			{
				Logger.Error(exception);
			}
		}

		private void OverrideGameName()
		{
			// Unlike the other steps, this one has no catch, so detector or repository errors
			// reach the caller.
			if (_gameInstance.WasNameManuallyChanged)
			{
				return;
			}
			IGameInstance gameInstance = _gameInstance;
			string gameVersionFlavorFriendlyName = _gameVersionFlavorDetector.GetGameVersionFlavorFriendlyName(gameInstance);
			lock (gameInstance)
			{
				((IDomainGameInstance)gameInstance).Name = FindAvailableInstanceName(gameVersionFlavorFriendlyName, gameInstance);
			}
		}

		/// <summary>
		/// Tries the flavor name, then the name plus 2, 3 and so on, until no other instance of the
		/// same game type uses it. The instance itself is excluded, so it may keep its current
		/// name. Example: with "Retail" and "Retail 2" taken, it returns "Retail 3".
		/// </summary>
		private string FindAvailableInstanceName(string flavorName, IGameInstance gameInstance)
		{
			IEnumerable<IGameInstance> all = BadServiceLocator.Instance.GameInstanceRepository.GetAll();
			bool isNameAvailable = false;
			int nameNumber = 1;
			string proposedName = flavorName;
			while (!isNameAvailable)
			{
				if (!all.Any((IGameInstance instance) => instance != gameInstance && instance.GameTypeID == gameInstance.GameTypeID && ((IDomainGameInstance)instance).Name == proposedName))
				{
					isNameAvailable = true;
					break;
				}
				nameNumber++;
				proposedName = $"{flavorName} {nameNumber}";
			}
			return proposedName;
		}
	}
}
