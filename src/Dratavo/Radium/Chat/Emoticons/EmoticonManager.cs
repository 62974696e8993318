namespace Dratavo.Radium.Chat.Emoticons
{
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;

using Dratavo.Common;
using Dratavo.Common.Base;
using Dratavo.Common.Extensions;
using Dratavo.Radium.Networking;
using Newtonsoft.Json;

#endregion

/// <summary>
/// Global emoticon manager singleton
/// </summary>
[MirroredSingleton]
public class EmoticonManager : BaseSingleton<EmoticonManager>
{
	#region Data members

	private bool _isInitialized;
	private List<EmoticonCollection> _emoticonCollections;
	private EmoticonCollection _current;

	#endregion

	#region Constructors

	public EmoticonManager()
	{
		EmoticonCollections = new List<EmoticonCollection>();
	}

	#endregion

	#region Properties

	public bool IsInitialized { get { return _isInitialized; } }

	#endregion

	/// <summary>
	/// Runs once; the flag is set before the download starts, so a failed download is not retried.
	/// </summary>
	public void Initialize()
	{
		if (_isInitialized) {
			return;
		}

		_isInitialized = true;
		TaskEx.TryRun(DownloadEmoticons);
	}

	protected void DownloadEmoticons()
	{
		// Five is passed to the download helper together with the deserializer.
		EmoticonCollection[] emoticonCollections =
			StaticContentHelper.DownloadObject<EmoticonCollection[]>(
				"json/Radium/Emoticons.json",
				5,
				JsonConvert.DeserializeObject<EmoticonCollection[]>);

		// Parent links are set here because Emoticon ignores Parent in JSON and needs it to build
		// its Url.
		foreach (EmoticonCollection collection in emoticonCollections) {
			foreach (Emoticon emoticon in collection.Emoticons) {
				emoticon.Parent = collection;
			}

			EmoticonCollections.Add(collection);
		}

		// The first collection becomes current; stays null when the list is empty.
		Current = EmoticonCollections.FirstOrDefault();
	}

	/// <summary>
	/// Collection of all available emoticon collections
	/// </summary>
	public List<EmoticonCollection> EmoticonCollections
	{
		get { return _emoticonCollections; }
		set { _emoticonCollections = value; }
	}

	/// <summary>
	/// Currently selected emoticon collection to be displayed
	/// </summary>
	[MirroredProperty]
	public EmoticonCollection Current
	{
		get { return _current; }
		set { SetField(ref _current, value, "Current"); }
	}

	/// <summary>
	/// Verify that a string is an emoticon token
	/// </summary>
	/// <param name="token">Input string</param>
	/// <returns>True if token</returns>
	public bool IsEmoticon(string token)
	{
		if (Current == null) {
			return false;
		}

		// Strips the braces and self-close marker, e.g. "{smile/}" gives "smile", then compares
		// with Name.
		string name = token.Replace("{", "");
		name = name.Replace("/}", "");

		return Current.Emoticons.Any(p => p.Name == name);
	}

	/// <summary>
	/// Gets an emoticon by token, if any
	/// </summary>
	/// <param name="token">Emoticon token</param>
	/// <returns>The emoticon, or null if none matches</returns>
	public Emoticon GetEmoticon(string token)
	{
		if (Current == null) {
			return null;
		}

		// Compares with Tokens exactly, unlike IsEmoticon, which compares with Name.
		Emoticon emoticon = Current.Emoticons.FirstOrDefault(p => p.Tokens.Contains(token));
		if (emoticon == null) {
			return null;
		}

		return emoticon;
	}

	/// <summary>
	/// Turn the message into a tokenized list
	/// </summary>
	/// <param name="input">The string to split</param>
	/// <returns>The list of splits and emoticons</returns>
	public IList<string> ExplodeChatMessage(string input)
	{
		List<string> output = new List<string> { input };

		if (Current == null) {
			return output;
		}

		foreach (var e in Current.Emoticons) {
			foreach (var t in e.Tokens) {
				for (int i = 0; i < output.Count; i += 2) {
					string s = output[i];

					int idx;
					// Each match inserts the text before it and the token, then moves i past both,
					// so the rest of the text lands at i.
					while ((idx = s.IndexOf(t, 0, StringComparison.Ordinal)) >= 0) {
						output.Insert(i, s.Substring(0, idx));
						output.Insert(i + 1, t);
						i += 2;
						s = s.Substring(idx + t.Length);
					}

					// The remaining text replaces the original entry, now pushed to index i.
					output[i] = s;
				}
			}
		}

		return output;
	}
}
}
