/*
 * Event data for reporting an application error: a required error type plus optional title and
 * description text. The type is fixed at construction. Title and Description keep public setters
 * and are left out of the JSON when null.
 */
using System;
using System.Runtime.CompilerServices;
using Dratavo.Radium.Desktop.Framework;
using Newtonsoft.Json;

namespace Dratavo.Radium.Desktop.Models.Help
{
    public class NotifyAppErrorEventArgs : EventArgs, IDesktopAdapterModel
    {
        private AppErrorType _type;

        private string _title;

        private string _description;

        [JsonProperty]
        public AppErrorType Type
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _type;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set
            {
                _type = value;
            }
        }

        /// <summary>
        /// With NullValueHandling.Ignore, a null title drops the key from the JSON, while an empty
        /// string is still written.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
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

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Description
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _description;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _description = value;
            }
        }

        /// <summary>
        /// Both text parameters default to null, so new NotifyAppErrorEventArgs(type) serializes
        /// only the Type key until a handler sets Title or Description.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
public NotifyAppErrorEventArgs(AppErrorType type, string title=null, string description=null)
        {
            Type = type;
            Title = title;
            Description = description;
        }
    }
}
