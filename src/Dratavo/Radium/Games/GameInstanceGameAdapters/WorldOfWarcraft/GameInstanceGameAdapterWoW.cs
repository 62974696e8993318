using System.Linq;
using Dratavo.Radium.Core;
using Dratavo.Radium.Extensions;
using Autofac;
using Dratavo.Domain.Games.Instance;
using Dratavo.Radium.Games;

namespace Dratavo.Radium.Games.GameInstanceGameAdapters.WorldOfWarcraft
{
    class GameInstanceGameAdapterWoW : GameInstanceGameAdapter, IClonableGameInstanceGameAdapter
    {
        private IGameFileVersionExtractor _gameFileVersionExtractor;
        public IClonableGameInstanceGameAdapter CreatePrototype() { return new GameInstanceGameAdapterWoW(null, null, _gameFileVersionExtractor); }

        /// <summary>
        /// The game ID for this adapter's target game.
        /// </summary>
        public int GameId { get { return WoWAddonConstants.kWoWGameID; } }

        /// <summary>
        /// Returns a clone of this object, owned by the specified game instance.
        /// </summary>
        /// <param name="gameInstance">The instance that will own the cloned adapter.</param>
        /// <param name="defaultAdapter">The default adapter instance for <paramref name="gameInstance"/>.</param>
        /// <returns>A clone of this adapter that is owned by the specified game instance.</returns>
        public IGameInstanceGameAdapter Clone(Dratavo.Radium.IGameInstance gameInstance, IGameInstanceGameAdapter defaultAdapter) { return new GameInstanceGameAdapterWoW(gameInstance, defaultAdapter, _gameFileVersionExtractor); }

        /// <summary>
        /// Instantiates a new instance of the GameInstanceGameAdapterWoW class.
        /// </summary>
        public GameInstanceGameAdapterWoW(IGameFileVersionExtractor gameFileVersionExtractor)
            : base(null, null)
        {
            _gameFileVersionExtractor = gameFileVersionExtractor;
        }

        /// <summary>
        /// Instantiates a new instance of the GameInstanceGameAdapterWoW class.
        /// </summary>
        private GameInstanceGameAdapterWoW(Dratavo.Radium.IGameInstance gameInstance, IGameInstanceGameAdapter defaultAdapter, IGameFileVersionExtractor gameFileVersionExtractor)
            : base(gameInstance, defaultAdapter)
        {
            _gameFileVersionExtractor = gameFileVersionExtractor;
        }

        /// <summary>
        /// Performs custom initialization of a WoW game instance.
        /// </summary>
        public override void Init()
        {
            SetGameVersionFlavor();
            SetGameVersion();

            OverrideGameName();
        }

        /// <summary>
        /// Initializes the state of a game instance directly after it is discovered and added to the library.
        /// </summary>
        public override void InitAfterCreation()
        {
            SetGameVersionFlavor();
            SetGameVersion();

            OverrideGameName();
        }

        public override void PerformMigration(Radium.IGameInstance prevGameInstance)
        {
            var curGameInstance = _gameInstance;
            bool isFlavorConverted = PatchHelper.CheckIsFlavorConverted(prevGameInstance, curGameInstance);
            curGameInstance.ConversionData.IsFlavorConverted = isFlavorConverted;
            if (isFlavorConverted)
            {
                curGameInstance.ConversionData.OldFlavor = prevGameInstance.Name;
            }

            curGameInstance.Name = PatchHelper.GetWoWGameInstanceNameAfterFlavorConversion(curGameInstance.Name, curGameInstance.GameVersionFlavor, curGameInstance.WasNameManuallyChanged);
        }
        private void SetGameVersion()
        {
            try
            {
                string version = _gameFileVersionExtractor.GetGameVersion(_gameInstance as IDomainGameInstance);
                _gameInstance.GameVersion = version;
            }
            catch (System.Exception ex)
            {
                Dratavo.Logging.Logger.Error(ex);
            }
        }

        /// <summary>
        /// Sets the flavor name for this instance, using the WoW path and executable.
        /// </summary>
        private void SetGameVersionFlavor()
        {
            try
            {
                string flavor = WoWGameVersionFlavorDetection.GetGameVersionFlavor(_gameInstance);
                _gameInstance.GameVersionFlavor = flavor;
                if (!_gameInstance.WasGameVersionTypeIdManuallyChanged)
                {
                    _gameInstance.GameVersionTypeId = WoWGameVersionFlavorDetection.FlavorStringToGameVersionTypeId(flavor);
                }
            }
            catch (System.Exception ex)
            {
                Dratavo.Logging.Logger.Error(ex);
            }
        }

        /// <summary>
        /// Overrides this WoW instance's name with the friendly flavor name, if changing the name is allowed.
        /// </summary>
        private void OverrideGameName()
        {
            if (string.IsNullOrEmpty(_gameInstance.GameVersionFlavor))
            {
                return;
            }
            if (_gameInstance.WasNameManuallyChanged)
            {
                return;
            }

            var wowInstance = _gameInstance;
            string flavorName = WoWGameVersionFlavorDetection.GetGameVersionFlavorFriendlyName(wowInstance);

            lock (wowInstance)
            {
                string availableInstanceName = FindAvailableInstanceName(flavorName, wowInstance);
                wowInstance.Name = availableInstanceName;
            }
        }

        /// <summary>
        /// Finds the name that will be assigned to the flavor installation while avoiding collisions.
        /// </summary>
        /// <param name="flavorName">The base name of the flavor, e.g. "WoW: Classic TBC".</param>
        /// <param name="gameInstance">The instance that is requesting the name.</param>
        /// <returns>A unique instance name, using a number suffix if needed to keep it unique.</returns>
        private string FindAvailableInstanceName(string flavorName, IGameInstance gameInstance)
        {
            var instances = Core.BadServiceLocator.Instance.GameInstanceRepository.GetAll();

            bool nameIsAvailable = false;
            int suffix = 1;
            string proposedName = flavorName;
            while (!nameIsAvailable)
            {
                //See if the proposed name collides with any other instances. If not, we're done.
                if (!instances.Any(instance => instance != gameInstance && instance.GameTypeID == gameInstance.GameTypeID && instance.Name == proposedName))
                {
                    nameIsAvailable = true;
                    break;
                }

                //Conflict found. Append the suffix and check again.
                suffix++;
                proposedName = $"{flavorName} {suffix}";
            }

            return proposedName;
        }
    }
}
