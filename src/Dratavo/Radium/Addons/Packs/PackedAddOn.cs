using System.Xml.Serialization;

namespace Dratavo.Radium.Addons.Packs
{
    [System.Serializable]
    [XmlRoot("package")]
    public class PackedAddOnList
    {
        /// <summary>
        /// The addons to be packed
        /// </summary>
        [XmlElement("project")]
        public System.Collections.Generic.List<PackedAddOn> Projects { get; set; }

        /// <summary>
        /// Creates a new PackedAddOnList
        /// </summary>
        public PackedAddOnList()
        {
            // The list is created here so callers can add to it right away; an empty list still
            // writes a package element, just with no project children.
            Projects = new System.Collections.Generic.List<PackedAddOn>();
        }
    }

    /// <summary>
    /// An object containing information needed to describe an
    /// addon in a packed file.
    /// </summary>
    [System.Serializable]
    public class PackedAddOn
    {
        /// <summary>
        /// The addon's id
        /// </summary>
        [XmlAttribute("id")]
        public int ID { get; set; }

        /// <summary>
        /// The nullable field lets the getter report 0 when no file was ever set, so an unset file
        /// and 0 both serialize as file="0".
        /// </summary>
        private int? m_fileId;
        /// <summary>
        /// The addon's file id. If this is not specified, the newest file
        /// should be used.
        /// </summary>
        [XmlAttribute("file")]
        public int FileID { get { return m_fileId ?? 0; } set { m_fileId = value; } }
    }
}
