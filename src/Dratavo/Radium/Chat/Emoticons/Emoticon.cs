namespace Dratavo.Radium.Chat.Emoticons
{
#region Using Directives

using System.Collections.Generic;
using System.Linq;

using Dratavo.Common;
using Dratavo.Radium.Networking;
using Newtonsoft.Json;

#endregion

/// <summary>
/// Single emoticon data
/// </summary>
public class Emoticon
{
	#region Data members

	private EmoticonCollection _parent;
	private double _width;
	private double _height;
	private string _name;
	private string _title;
	private bool _ishidden;
	private HashSet<string> _tokens;

	#endregion

	#region Constructors

	/// <summary>
	/// Tokens starts as an empty set so lookups work when the JSON has no tokens.
	/// </summary>
	public Emoticon()
	{
		Tokens = new HashSet<string>();
	}

	#endregion

	#region Properties

	/// <summary>
	/// The collection this belongs to
	/// </summary>
	[JsonIgnore]
	public EmoticonCollection Parent
	{
		get { return _parent; }
		set { _parent = value; }
	}

	/// <summary>
	/// The url for the emoticon image in the parent collection
	/// </summary>
	[MirroredProperty]
	[JsonIgnore]
	public string Url
	{
		get { if (Parent == null) {
				return null;
			}
			// The path is built from the collection and emoticon names, e.g.
			// "emoticons/Set/smile.png".
			return ServiceConstants.GetStaticUrl("emoticons/" + Parent.Name + "/" + Name + ".png"); }
	}

	/// <summary>
	/// Width of the emoticon
	/// </summary>
	[MirroredProperty]
	public double Width
	{
		get { return _width; }
		set { _width = value; }
	}

	/// <summary>
	/// Height of the emoticon
	/// </summary>
	[MirroredProperty]
	public double Height
	{
		get { return _height; }
		set { _height = value; }
	}

	/// <summary>
	/// Name of the emoticon
	/// </summary>
	[MirroredProperty]
	public string Name
	{
		get { return _name; }
		set { _name = value; }
	}

	/// <summary>
	/// Title of the emoticon. Defaults to Name
	/// </summary>
	[MirroredProperty]
	public string Title
	{
		// Falls back to Name while no title is set.
		get { if (_title == null) {
				return Name;
			}
			return _title; }
		set { _title = value; }
	}

	/// <summary>
	/// Flag to prevent this emoticon from being shown in the picker
	/// </summary>
	[MirroredProperty]
	public bool IsHidden
	{
		get { return _ishidden; }
		set { _ishidden = value; }
	}

	/// <summary>
	/// The tokens that can be used to reference this emoticon
	/// </summary>
	public HashSet<string> Tokens
	{
		get { return _tokens; }
		set { _tokens = value; }
	}

	#endregion

	#region Generated Properties

	/// <summary>
	/// A default chat token for the emoticon
	/// </summary>
	[MirroredProperty]
	public string DefaultToken
	{
		get { if (Tokens == null) {
				return null;
			}
			// HashSet has no fixed order, so the default token is not guaranteed to be the first
			// one listed in the JSON.
			return Tokens.FirstOrDefault(); }
	}

	/// <summary>
	/// Tool tip, conveys name and token
	/// </summary>
	[MirroredProperty]
	public string ToolTip
	{
		// Returns null when there is no title or no token to show.
		get { if (Title == null || Tokens == null || Tokens.Count == 0) {
				return null;
			}
			return Title + " - " + Tokens.FirstOrDefault(); }
	}

	#endregion
}
}
