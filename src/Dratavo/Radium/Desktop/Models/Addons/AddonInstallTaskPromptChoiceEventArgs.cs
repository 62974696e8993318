/*
 * Packages a choice prompt raised during an addon install: game and addon IDs, a title, and the
 * options. The constructor converts the options from script-side PromptChoiceItem objects into
 * AddonInstallTaskPromptChoiceItemInfo models through AddonExtensions. All four properties have
 * public setters, so handlers can replace any of them.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Dratavo.Radium.Desktop.Framework;
using Dratavo.Radium.Desktop.Utility;
using Dratavo.Radium.InstallManagement.Cmod2.Scripting;

namespace Dratavo.Radium.Desktop.Models.Addons
{
    public class AddonInstallTaskPromptChoiceEventArgs : EventArgs, IDesktopAdapterModel
    {
        private int _gameID;

        private int _addonID;

        private string _title;

        /// <summary>
        /// Holds the array returned by AddonExtensions.ToAddonInstallTaskPromptChoiceItemInfos. Its
        /// length, order, and its content for an empty or null input come from that method.
        /// </summary>
        private AddonInstallTaskPromptChoiceItemInfo[] _items;

        public int GameID
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _gameID;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _gameID = value;
            }
        }

        public int AddonID
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _addonID;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _addonID = value;
            }
        }

        public string Title
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _title;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _title = value;
            }
        }

        public AddonInstallTaskPromptChoiceItemInfo[] Items
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _items;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _items = value;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
public AddonInstallTaskPromptChoiceEventArgs(int gameID, int addonID, string title, IEnumerable<PromptChoiceItem> items)
        {
            GameID = gameID;
            AddonID = addonID;
            Title = title;
            // The method returns an array, so the options are held here as a fixed array rather
            // than the caller's live sequence before any handler sees the event.
            Items = AddonExtensions.ToAddonInstallTaskPromptChoiceItemInfos(items);
        }
    }
}
