using System;

namespace Dratavo.ClientService.Models
{
    /// <summary>
    /// UserGrant allows one user (the grantingUser) to define access rights to another user (grantedUser).
    /// </summary>
    public class UserGrant
    {
        /// <summary>
        /// The user who action this grant.
        /// </summary>
        public Int32 CreatedByUserID { get; set; }

        /// <summary>
        /// The user who has received for the granttingUser.
        /// </summary>
        public Int32 GrantedUserID { get; set; }

        /// <summary>
        /// The date the grant was created.
        /// </summary>
        public DateTime DateCreated { get; set; }
    }
}
