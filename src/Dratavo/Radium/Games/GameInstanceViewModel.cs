namespace Dratavo.Radium.Games
{
    using Dratavo.FenlaLia.Shared;
    using Dratavo.Radium.Plugins;
    
    /// <summary>
    /// The base view model for game instance information.
    /// </summary>
    public abstract class GameInstanceViewModel : ViewModel, IGameInstanceViewModel
    {
        #region Properties

        /// <summary>
        /// Gets or sets the game instance.
        /// </summary>
        public IGameInstance GameInstance
        {
            // The getter is protected so that only derived view models read the instance, while
            // anyone can assign it.
            protected get
            {
                return this.Get(() => this.GameInstance);
            }

            set
            {
                // The old value must be read before Set runs, or the handler would get the new
                // instance as the previous one.
                var oldValue = this.GameInstance;

                // The third argument is passed as false, and OnGameChanged runs afterwards whether
                // or not the value actually changed.
                this.Set(
                    value, 
                    () => this.GameInstance,
                    false);

                // Derived classes get the previous instance so they can detach from it; it may be
                // null on the first assignment.
                this.OnGameChanged(oldValue);
            }
        }

        /// <summary>
        /// Gets a value indicating whether this is busy.
        /// </summary>
        protected bool IsGameInstanceBusy
        {
            get
            {
                // A missing instance counts as not busy instead of throwing.
                return (this.GameInstance != null) && this.GameInstance.IsBusy;
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// The game changed event handler.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event arguments.</param>
        public void GameChangedEventHandler(object sender, GameChangedEventArgs e)
        {
            // This routes the event through the property setter, so OnGameChanged fires for every
            // event.
            this.GameInstance = e.Game;
        }

        /// <summary>
        /// The on game changed.
        /// </summary>
        /// <param name="previousGameInstance">The previous game instance.</param>
        protected abstract void OnGameChanged(IGameInstance previousGameInstance);
        #endregion
    }
}
