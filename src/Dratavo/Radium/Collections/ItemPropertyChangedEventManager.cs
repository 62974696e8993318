/*
 * Routes a custom item-property-changed event through WPF's weak event pattern, so a source
 * raising it does not keep its listeners alive. Callers register and unregister through the static
 * AddListener and RemoveListener, which reach one shared manager via CurrentManager. The base
 * class calls StartListening and StopListening to attach or detach this manager's single handler
 * on a source, and that handler passes each raised event to DeliverEvent, which fans it out to the
 * registered listeners.
 */
using System;
using System.Windows;

namespace Dratavo.Radium.Collections
{
    public class ItemPropertyChangedEventManager : WeakEventManager
    {
        /// <summary>
        /// Private so the only instance is the one CurrentManager creates and registers.
        /// </summary>
        private ItemPropertyChangedEventManager()
        {
        }
        public static void AddListener(INotifyItemPropertyChanged source, IWeakEventListener listener)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }
            if (listener == null)
            {
                throw new ArgumentNullException("listener");
            }
            CurrentManager.ProtectedAddListener(source, listener);
        }

        public static void RemoveListener(INotifyItemPropertyChanged source, IWeakEventListener listener)
        {
            if (listener == null)
            {
                throw new ArgumentNullException("listener");
            }
            CurrentManager.ProtectedRemoveListener(source, listener);
        }
        /// <summary>
        /// Called by the base class when a source gets its first listener; the cast relies on
        /// sources arriving through AddListener, which types them as INotifyItemPropertyChanged.
        /// </summary>
        protected override void StartListening(object source)
        {
            INotifyItemPropertyChanged notifyItemPropertyChanged = (INotifyItemPropertyChanged)source;
            notifyItemPropertyChanged.ItemPropertyChanged += new ItemPropertyChangedEventHandler(this.OnItemPropertyChanged);
        }
        protected override void StopListening(object source)
        {
            INotifyItemPropertyChanged notifyItemPropertyChanged = (INotifyItemPropertyChanged)source;
            // Unsubscribing with a newly built delegate works because delegates over the same
            // method and target compare equal.
            notifyItemPropertyChanged.ItemPropertyChanged -= new ItemPropertyChangedEventHandler(this.OnItemPropertyChanged);
        }
        private static ItemPropertyChangedEventManager CurrentManager
        {
            get
            {
                Type typeFromHandle = typeof(ItemPropertyChangedEventManager);
                ItemPropertyChangedEventManager itemPropertyChangedEventManager = (ItemPropertyChangedEventManager)WeakEventManager.GetCurrentManager(typeFromHandle);
                // The first access finds no manager registered for this type, so one is created
                // and stored, and every later call shares it.
                if (itemPropertyChangedEventManager == null)
                {
                    itemPropertyChangedEventManager = new ItemPropertyChangedEventManager();
                    WeakEventManager.SetCurrentManager(typeFromHandle, itemPropertyChangedEventManager);
                }
                return itemPropertyChangedEventManager;
            }
        }
        private void OnItemPropertyChanged(object sender, ItemPropertyChangedEventArgs e)
        {
            base.DeliverEvent(sender, e);
        }
    }
}
