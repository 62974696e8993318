/*
 * Groups a list of tag strings under one category name. Both are fixed at construction.
 */
using System.Collections.Generic;

namespace Dratavo.Domain.Projects.Files
{
	public class ModTags
	{
		#region Properties & Fields

		public string Category { get; private set; }
		public IEnumerable<string> Tags { get; private set; }

		#endregion

		#region Constructors

		public ModTags(string category, IEnumerable<string> tags)
		{
			Category = category;
			Tags = tags;
		}

		#endregion
	}
}
