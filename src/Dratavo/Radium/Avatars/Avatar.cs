/*
 * Describes one selectable avatar by a name and a relative Url. FullUrl adds the avatar host in
 * front of that Url. Order, FullUrl, Group and IsSelected are left out of JSON.
 */
using Dratavo.Common;
using Dratavo.Common.Base;
using Dratavo.Radium.Networking;
using Newtonsoft.Json;

namespace Dratavo.Radium.Avatars
{
    public class Avatar : BaseClass
    {
        public Avatar()
        {
            // Every new avatar starts with Order 10 unless a caller sets it.
            _order = 10;
        }

        private string _name;
        [MirroredProperty]
        public string Name {  get { return _name; } set { _name = value; } }

        private string _url;
        [MirroredProperty]
        public string Url { get { return _url; } set { _url = value; } }

        public bool IsGravatar { get; set; }

        private int _order;
        [MirroredProperty, JsonIgnore]
        public int Order { get { return _order; } set { _order = value; } }

        /// <summary>
        /// For example, Url "12/a.png" gives AvatarHost + "/12/a.png", and a null Url gives null
        /// instead of a bare host path.
        /// </summary>
        [MirroredProperty, JsonIgnore]        
        public virtual string FullUrl { get { if (this.Url == null) return null; return ServiceConstants.AvatarHost + @"/" + this.Url; } }

        [JsonIgnore]
        public string Group { get; set; }

        private bool _isSelected;
        /// <summary>
        /// IsSelected is the only setter here that goes through SetField; the others assign their
        /// field directly.
        /// </summary>
        [MirroredProperty, JsonIgnore]
        public bool IsSelected { get { return _isSelected; } set { SetField(ref _isSelected, value); } }
    }
}
