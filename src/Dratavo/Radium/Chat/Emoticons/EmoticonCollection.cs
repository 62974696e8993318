namespace Dratavo.Radium.Chat.Emoticons
{
#region Using Directives

using System.Collections.Generic;
using System.Linq;

using Dratavo.Common;

#endregion

/// <summary>
/// A collection of emoticons
/// </summary>
public class EmoticonCollection
{
	#region Properties

	/// <summary>
	/// The name of the emoticon collection
	/// </summary>
	[MirroredProperty]
	public string Name { get; set; }

	/// <summary>
	/// The visible emoticons for rendering
	/// </summary>
	[MirroredProperty]
	public List<Emoticon> VisibleEmoticons
	{
		// Returns null rather than an empty list when Emoticons is unset.
		get {
			if (this.Emoticons == null) {
				return null;
			}
			// Filters out hidden emoticons; a new list is built on every read.
			return this.Emoticons.Where(p => !p.IsHidden).ToList();
		}

	}

	/// <summary>
	/// All emoticons in this collection
	/// </summary>
	[MirroredProperty]
	public Emoticon[] Emoticons { get; set; }

	#endregion
}
}
