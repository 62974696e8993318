/*
 * Gathers avatars that share a Root path segment. The constructor starts the Avatars list empty,
 * and AddAvatar builds each new Avatar's Url from Root and appends it to that list. GameID reads
 * Root as an integer through TryParseInt.
 */
using System.Collections.Generic;
using Dratavo.Common;
using Dratavo.Common.Base;
using Dratavo.Radium.Avatars;
using Dratavo.Radium.Extensions;

namespace Dratavo.Radium.Avatars
{
    public class AvatarGroup : BaseClass
    {
        private string _name;
        [MirroredProperty]
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        private string _root;
        public string Root
        {
            get { return _root; }
            set { _root = value; }
        }

        private List<Avatar> _avatars;

        public int? GameID { get { return Root.TryParseInt(); } }

        public AvatarGroup()
        {
            _avatars = new List<Avatar>();
        }

        [MirroredProperty]
        public List<Avatar> Avatars
        {
            get { return _avatars; }
            // Replacing the whole list goes through SetField, while AddAvatar changes the existing
            // list in place.
            set { SetField(ref _avatars, value); }
        }

        /// <summary>
        /// Set Root first: with Root "7" and file "a.png", the new Url is "7/a.png".
        /// </summary>
        public void AddAvatar(string name, string file)
        {
            var newAvatar = new Avatar()
            {
                Name = name,
                Url = Root + @"/" + file
            };
            Avatars.Add(newAvatar);

        }
    }
}
