/*
 * Event data for an update of the game identity prompt: a reason, whether the prompt is open, and
 * an optional array of GameIdentityInfo. All three properties have public setters and are
 * serialized through JsonProperty under their property names.
 */
using System;
using System.Runtime.CompilerServices;
using Dratavo.Radium.Desktop.Framework;
using Newtonsoft.Json;

namespace Dratavo.Radium.Desktop.Models.GameIdentity
{
    public class IdentityPromptUpdatedEventArgs : EventArgs, IDesktopAdapterModel
    {
        private IdentityPromptUpdatedReason _reason;

        private bool _isOpen;

        private GameIdentityInfo[] _allNewGameIDs;

        [JsonProperty]
        public IdentityPromptUpdatedReason Reason
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _reason;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _reason = value;
            }
        }

        [JsonProperty]
        public bool IsOpen
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _isOpen;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _isOpen = value;
            }
        }

        /// <summary>
        /// When the array is null, the key is left out of the JSON instead of being written as
        /// null, so a receiver has to treat a missing key as no array.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public GameIdentityInfo[] AllNewGameIDs
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _allNewGameIDs;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _allNewGameIDs = value;
            }
        }

        /// <summary>
        /// allNewGameIDs defaults to null, so a call with only a reason and an open flag produces
        /// JSON without the AllNewGameIDs key. An empty array is not null and is still written as
        /// [].
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
public IdentityPromptUpdatedEventArgs(IdentityPromptUpdatedReason reason, bool isOpen, GameIdentityInfo[] allNewGameIDs=null)
        {
            Reason = reason;
            IsOpen = isOpen;
            AllNewGameIDs = allNewGameIDs;
        }
    }
}
