/*
 * Wraps a Project for caching and exposes its id and files-cache fields. Only the private project
 * field is tagged for JSON, as "parentAddon", and the empty constructor lets deserialization build
 * the object.
 */
using System;
using Dratavo.Domain.Projects;
using Newtonsoft.Json;

namespace Dratavo.Radium.Addons
{
    public class CachedProjectItem
    {
        [JsonProperty( "parentAddon" )]
        Project _parentAddon;

        public CachedProjectItem()
        {
        }

        public CachedProjectItem( Project parentAddon )
        {
            if ( parentAddon == null )
                throw new ArgumentNullException( nameof( parentAddon ) );

            _parentAddon = parentAddon;
            ModID = parentAddon.Id;
        }

        public Project ParentAddon { get { return _parentAddon; } }
        public int ModID { get; private set; }

        public Project Mod { get { return ParentAddon; } }
        public bool IsFilesCacheExpired { get { return ParentAddon.IsFilesCacheExpired; } }
        public DateTime FilesCacheDate { get { return ParentAddon.FilesCacheDate; } set { ParentAddon.FilesCacheDate = value; } }

        /// <summary>
        /// Swaps in the new project but keeps the ModID taken by the constructor.
        /// </summary>
        public void UpdateParentAddOn( Project value )
        {
            _parentAddon = value;
        }
    }
}
