/*
 * Keeps the desktop's list of toast notifications in step with snapshots pushed to it, and reports
 * toast button clicks and the available display screens through events. UpdateToasts queues its
 * work through AppHelper.BeginInvoke, where it removes toasts missing from the snapshot, adds new
 * ones, copies new text onto existing ones and plays a sound for added or changed toasts. Button
 * clicks mark the matching toast PendingRemoval before ToastClicked is raised. Screen options are
 * sent with reason Initialized from Initialize and reason Refresh from RefreshToastDisplayOptions.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

using Dratavo.Common.Base;

using Dratavo.Radium.Collections;
using Dratavo.Radium.Desktop.Framework;
using Dratavo.Radium.Desktop.Models.Sound;
using Dratavo.Radium.Desktop.Models.Toasts;
using Dratavo.Radium.Handlers;
using Dratavo.Radium.Localization;
using Dratavo.Radium.Notifications;
using Dratavo.Radium.Overlay.Hooking;
using Dratavo.Radium.Settings;
using Dratavo.Radium.Utilities;

namespace Dratavo.Radium.Desktop.Adapters
{
    public class ToastAdapter: BaseClass, IToastAdapter, IDesktopAdapter
    {
        public ToastAdapter()
        {
            // Keyed by each toast's Id, so a snapshot toast whose Id is already stored updates
            // that entry through GetOrAdd instead of adding a second one.
            this.currentToasts = new KeyedItemObservableCollection<string, ToastNotificationData>(t => t.Id, null);
        }

        public void Initialize()
        {
            this.RaiseToastDisplayOptionsChanged(ToastDisplayOptionsChangedReason.Initialized);
        }

        private EventHandler toastsUpdated;
        public event EventHandler ToastsUpdated
        {
            add { EventHelper.Add(ref this.toastsUpdated, value); }
            remove { EventHelper.Remove(ref this.toastsUpdated, value); }
        }

        private EventHandler<ToastClickedEventArgs> toastClicked;
        public event EventHandler<ToastClickedEventArgs> ToastClicked
        {
            add { EventHelper.Add(ref this.toastClicked, value); }
            remove { EventHelper.Remove(ref this.toastClicked, value); }
        }

        private EventHandler<ToastDisplayOptionsChangedEventArgs> toastDisplayOptionsChanged;
        public event EventHandler<ToastDisplayOptionsChangedEventArgs> ToastDisplayOptionsChanged
        {
            add { EventHelper.Add(ref this.toastDisplayOptionsChanged, value); }
            remove { EventHelper.Remove(ref this.toastDisplayOptionsChanged, value); }
        }

        private KeyedItemObservableCollection<string, ToastNotificationData> currentToasts;

        public KeyedItemObservableCollection<string, ToastNotificationData> CurrentToasts
        {
            get { return this.currentToasts; }
            // UpdateToasts reads the field inside its queued lambda, so it works on whichever
            // collection is assigned when the lambda runs.
            set { this.SetField(ref this.currentToasts, value, "CurrentToasts"); }
        }

        public void UpdateToasts(ToastNotificationData[] toastData)
        {
            AppHelper.BeginInvoke(() => 
            {
                // Only additions and removals set this; a toast whose text merely changed plays
                // its sound but does not raise ToastsUpdated.
                bool isDirty = false;

                var newCurrentToasts = toastData.ToList();

                var removeToasts = new List<string>();

                // Ids are gathered first and removed after the loop because removing inside it
                // would change the collection being enumerated.
                foreach(var existingToast in this.currentToasts)
                {
                    // Exists scans the whole snapshot for each stored toast, so the cost grows
                    // with stored count times snapshot count.
                    if(!newCurrentToasts.Exists(t=>t.Id == existingToast.Id))
                    {
                        removeToasts.Add(existingToast.Id);
                        isDirty = true;
                    }
                }

                removeToasts.ForEach(this.RemoveToast);



                foreach(var toast in newCurrentToasts)
                {
                    bool wasChanged = false;
                    bool wasAdded = false;

                    // Game start toasts should not be re-added if the game is already started.
                    if (toast.HideInGame && BaseSingleton<ProcessManager>.Instance.IsAnyGameRunning())
                        continue;

                    // When the Id is already stored, the stored instance is returned with wasAdded
                    // false, so the edits below change that existing object.
                    var addedToast = this.currentToasts.GetOrAdd(toast.Id, toast, out wasAdded);

                    if (wasAdded)
                    {
                        isDirty = true;
                    }
                    else
                    {
                        // A differing Timestamp counts as a change for the sound check, though
                        // only Message, Title and Subtitle are copied onto the stored toast.
                        wasChanged = addedToast.Message != toast.Message || addedToast.Title != toast.Title || addedToast.Subtitle != toast.Subtitle || addedToast.Timestamp != toast.Timestamp;
                        addedToast.Message = toast.Message;
                        addedToast.Title = toast.Title;
                        addedToast.Subtitle = toast.Subtitle;
                    }

                    // For example, a new toast with Silent false and Type VoiceCallInvite plays
                    // nothing, while the same toast with any other Type plays toast.Sound or
                    // toast.CustomSound.
                    if ((wasChanged || wasAdded) && !toast.Silent && toast.Type != ToastCategory.VoiceCallInvite && toast.Type != ToastCategory.GroupVoiceCallInvite)
                    {
                        Laguna.Sounds.PlaySound(toast.Sound, toast.CustomSound);
                    }
                }

                // Reads the field directly, so no event is raised when nobody has subscribed.
                if (isDirty && this.toastsUpdated != null)
                    this.toastsUpdated(this, new EventArgs());

            });
        }

        private void RemoveToast(string id)
        {
            this.currentToasts.Remove(id);
        }

        public void RaiseToastButtonClicked(string id, ToastButton toastButton)
        {
            var handler = this.toastClicked;
            if (handler != null)
            {
                ToastNotificationData data;
                // An empty or unknown id still raises ToastClicked; PendingRemoval is set only
                // when a subscriber exists and the id is stored.
                if (!string.IsNullOrEmpty(id) && this.CurrentToasts.TryGetValue(id, out data))
                {
                    data.PendingRemoval = true;
                }
                handler(this, new ToastClickedEventArgs(id, toastButton));
            }
        }

        public void RefreshToastDisplayOptions()
        {
            this.RaiseToastDisplayOptionsChanged(ToastDisplayOptionsChangedReason.Refresh);
        }

        [AdapterIgnored]
        public void RaiseToastDisplayOptionsChanged(ToastDisplayOptionsChangedReason reason)
        {
            var handler = this.toastDisplayOptionsChanged;
            if(handler != null)
            {

                var primaryScreen = WpfScreen.GetPrimary();
                // The primary screen's option is built from its own WpfScreen.GetPrimary call, not
                // from the numbered list that GetScreens returns.
                handler(this, new ToastDisplayOptionsChangedEventArgs(reason, GetScreens(), new ToastDisplayOption(primaryScreen.DeviceName, primaryScreen.FriendlyName)));
            }
        }

        private static ToastDisplayOption[] GetScreens()
        {
            var screens = WpfScreen.GetAll();
            for (int i = 0; i < screens.Count; i++)
            {
                // Add the iteration number to the name - should help to create unique names in case multiple displays have the same name
                var screen = screens[i];
                string format = screen.IsPrimary ? L.Option_Display_Primary : L.Option_Display;
                // Numbering is one-based by list position: the second screen, non-primary and
                // named "Monitor", is formatted as L.Option_Display with 2 and "Monitor".
                screen.FriendlyName = string.Format(format, (i + 1), screen.FriendlyName);
            }
            // Each option pairs the device name with the numbered friendly name written in the
            // loop above.
            return screens.Select(s => new ToastDisplayOption(s.DeviceName, s.FriendlyName)).ToArray();
        }
    }
}
