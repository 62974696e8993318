using Dratavo.Common;
using Dratavo.Common.Base;
using Dratavo.Logging;
using Dratavo.Radium.Enumerations;
using Dratavo.Radium.Games;
using Dratavo.Radium.Networking;
using System;

namespace Dratavo.Radium.Addons
{
    /// <summary>
    /// Offers services allowing us to manage premium features within the client.
    /// </summary>
    public class PremiumManager
    {
        private static readonly Lazy<PremiumManager> LazyImplementation = new Lazy<PremiumManager>(() => new PremiumManager());

        /// <summary>
        /// This event is raised when a method's returned value is modified by resrictions. For example, a method asking
        /// if to restrict usage of a feature, and returning true due to the requested feature being restricted if premium is 
        /// required.
        /// </summary>
        public event EventHandler<CEventArgs<EPremiumFeature>> PremiumFeatureRequested;

        /// <summary>
        /// Returns the singleton instance of the PremiumManager
        /// </summary>
        public static PremiumManager Instance
        {
            get { return LazyImplementation.Value; }
        }

        /// <summary>
        /// Returns a value indicating whether or not the requested premium feature is restricted.
        /// 
        /// True if it is restricted, false if it is not.
        /// </summary>
        public bool IsFeatureRestricted(EPremiumFeature feature, IGameInstance gameInstance)
        {
            // Premium users are never restricted and the event is never raised for them.
            if (BaseSingleton<ServiceProxy>.Instance.IsPremium)
            {
                return false;
            }

            var result = EvaluateFeatureRestrictionFromUsage(feature, gameInstance);
            if (!result)
            {
                return result;
            }

            // The event fires only when a restriction is actually applied, and it is raised with a
            // null sender.
            if (PremiumFeatureRequested != null)
            {
                PremiumFeatureRequested(null, new CEventArgs<EPremiumFeature>(feature));
            }

            return result;
        }

        /// <summary>
        /// This method is responsible for determining wether a specific feature should be restricted, based 
        /// on the type of action the user is trying to perform.
        /// 
        /// TRUE - The feature will be restricted, the user must be a premium subscriber to use the featur
        /// FALSE - The feature will be unrestricted, the user can do as they other
        /// </summary>
        static bool EvaluateFeatureRestrictionFromUsage(EPremiumFeature feature, IGameInstance gameInstance)
        {
            switch (feature)
            {
                case EPremiumFeature.QueueUpdate: // only restrict fast updates
                    return UsageFastUpdate(gameInstance);
                case EPremiumFeature.UpdateAll:
                    return true;
                // Unknown or new features are restricted by default, so adding an enum value
                // without a case here makes it premium-only.
                default:
                    return true;
            }
        }

        static bool UsageFastUpdate(IGameInstance gameInstance)
        {
            // A non-premium user is restricted once two or more installs are queued or running for
            // this game instance; gameInstance must not be null for this feature.
            return gameInstance.InstallTaskManager.QueueAndRunningCount >= 2;
        }

        /// <summary>
        /// Updates the premium thread limit for the add-on install task manager. The override only applies on the client.
        /// </summary>
        public void UpdatePremiumAddonThreadLimit(int premiumThreadLimit)
        {
            if (premiumThreadLimit <= 0)
            {
                Logger.Error(string.Format("The client attempted to update an addons thread limit, but provided {0} instead of a valid value, defaulting to 2.", premiumThreadLimit));
                premiumThreadLimit = 2;
            }

            var config = GameInstance<AddonGameInstance, AddonInstance>.InstallTaskManager.Config;
            // The config is replaced as a whole because only the premium thread limit changes; the
            // other three limits are copied from the current config.
            GameInstance<AddonGameInstance, AddonInstance>.InstallTaskManager.Config = new InstallManagement.InstallTaskManagerConfig(config.QueueLimit, config.ThreadLimit, config.PremiumQueueLimit, premiumThreadLimit);
        }
    }
}
