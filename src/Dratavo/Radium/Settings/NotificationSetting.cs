/*
 * Holds one notification preference for a single toast category: the chosen value, whether a
 * favorites option is offered, and the list of values a chooser may show. Title has no field of
 * its own and is recomputed from Category through ConvertToastCategory on each read. ValidValues
 * is excluded from JSON and stays null until InitializeValidValues is called, and that call reads
 * AllowFavorites at that moment, so it should follow setting AllowFavorites.
 */
namespace Dratavo.Radium.Settings
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;
    using Dratavo.Common;
    using Dratavo.Common.Base;
    using Dratavo.Logging;
    using Dratavo.Radium.Localization;
    using Newtonsoft.Json;

    [Serializable]
    public class NotificationSetting : BaseClass
    {
        private ToastCategory category;

        private NotificationSettingValue settingValue;

        private List<NotificationSettingValue> validValues;
        private bool allowFavorites;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string ConvertToastCategory(ToastCategory value)
        {
            try
            {
                switch (value)
                {
                    case ToastCategory.FriendMessage:
                        return L.Settings_Notifications_FriendMessage;
                    case ToastCategory.GroupMessage:
                        return L.Settings_Notifications_GroupMessage;
                    case ToastCategory.GameStart:
                        return L.Settings_Notifications_GameStart;
                    case ToastCategory.FriendRequest:
                        return L.Settings_Notifications_FriendRequest;
                    case ToastCategory.FriendSuggestion:
                        return L.Settings_Notifications_FriendSuggestion;
                    case ToastCategory.FriendOnline:
                        return L.Notifications_FriendComesOnline;
                    case ToastCategory.Other:
                        return L.Settings_Notifications_Other;
                }
                // Reached for any value not matched above, such as an integer cast to
                // ToastCategory, so callers can get null here.
                return null;
            }
            catch (Exception e)
            {
                Logger.Error(e, null, null);
                // If reading a label throws, the error is logged and the generic Other label is
                // returned instead of letting the exception escape.
                return L.Settings_Notifications_Other;
            }
        }

        [JsonIgnore]
        [MirroredProperty]
        public string Title
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // Ignored by JSON because it can always be rebuilt from Category.
                return ConvertToastCategory(this.Category);
            }
        }

        [MirroredProperty]
        public ToastCategory Category
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.category;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                // Both names are passed so that whatever SetField reports on a change also covers
                // Title, whose value depends on Category.
                base.SetField<ToastCategory>(ref this.category, value, new string[] { "Category", "Title" });
            }
        }
        [MirroredProperty]
        public NotificationSettingValue Value
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.settingValue;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                base.SetField<NotificationSettingValue>(ref this.settingValue, value, "Value");
            }
        }

        [JsonIgnore]
        public List<NotificationSettingValue> ValidValues
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.validValues;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set
            {
                base.SetField<List<NotificationSettingValue>>(ref this.validValues, value, "ValidValues");
            }
        }

        [MirroredProperty]
        public bool AllowFavorites
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.allowFavorites;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                base.SetField<bool>(ref this.allowFavorites, value, "AllowFavorites");
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void InitializeValidValues()
        {
            // A new list is built on each call, so calling again after AllowFavorites changes
            // replaces the old list rather than adding duplicates to it.
            this.ValidValues = new List<NotificationSettingValue>
            {
                NotificationSettingValue.Enable,
                NotificationSettingValue.Disable
            };
            if (this.AllowFavorites)
            {
                this.ValidValues.Add(NotificationSettingValue.Favorites);
            }
            // Sorting by the enum's numeric values fixes the order regardless of the order of
            // adding, so Favorites takes the place its value gives it and is not necessarily last.
            this.ValidValues.Sort();
        }
    }
}
