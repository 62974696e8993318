/*
 * Holds a read-only list of path strings that callers can replace wholesale through the setter.
 */
using System.Collections.Generic;

namespace Dratavo.Domain.Modpacks.Import
{
	public class CopyFolderWithExclusionsResult
	{
		public IReadOnlyList<string> CopiedPaths
		{
			get;
			set;
		}
	}
}
