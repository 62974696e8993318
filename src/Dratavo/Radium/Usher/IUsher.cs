/*
 * Contract that reads cookies for a username as a list of dictionaries.
 */
using System.Collections.Generic;

namespace Dratavo.Radium.Usher
{
	public interface IUsher
	{
		List<Dictionary<string, object>> ReadCookies(string username);
	}
}
