/*
 * Returns a page of user grants together with a page count.
 */
using System.Collections.Generic;

namespace Dratavo.ClientService.Models
{
    public class UserGrantResponse
    {
        public IEnumerable<UserGrant> UserGrants { get; set; }
        public int PageCount { get; set; }
    }
}
