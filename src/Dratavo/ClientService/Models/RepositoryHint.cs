/*
 * Identifies an addon by game slug, addon slug and numeric addon ID, and carries no serialization
 * attributes.
 */
using System;

namespace Dratavo.ClientService.Models
{
    public class RepositoryHint
    {
        #region Properties

        public String GameSlug { get; set; }

        public String AddonSlug { get; set; }

        public Int32 AddonID { get; set; }
        #endregion
    }
}
