/*
 * Recognises chat messages made up entirely of emoticons. ParseEmoticons walks the message one
 * character at a time and asks the EmoticonManager whether the characters gathered so far form a
 * known emoticon tag. It returns the emoticons found, or null when emoticons are switched off, the
 * message has other text, or nothing usable was found. The XAML and HTML variants differ only in
 * the control type they pass on.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Dratavo.Chat.Processors;
using Dratavo.Common.Extensions;
using Dratavo.Radium.Chat.Emoticons;
using Dratavo.Radium.Chat.Parsing;
using Dratavo.Radium.Desktop;
using Dratavo.Radium.Networking;
namespace Dratavo.Radium.Chat.Processors
{
    public class BaseEmoticonProcessor<TControl> : BaseChatProcessor<BaseEmoticonProcessor<TControl>, TControl>
    {
        public static IEnumerable<Emoticon> ParseEmoticons(string message)
        {
            // Returns null before scanning when no emoticon set is loaded or the General.Emoticons
            // setting is off.
            if (EmoticonManager.Instance.Current == null || !Laguna.Config<bool>(c => c.Settings.General.Emoticons, false, false))
            {
                return null;
            }

            var ret = new List<Emoticon>();
            var tag = new StringBuilder();

            // Each character is added to the buffer, and the buffer is cleared as soon as it
            // equals a tag. So for "hi :)" the buffer grows through "h", "hi", ... "hi :)", never
            // equals a tag, and ends non-empty. A matched emoticon with a null Url is consumed but
            // not returned.
            foreach (var c in message)
            {
                tag.Append(c);

                var current = EmoticonManager.Instance.GetEmoticon(tag.ToString());
                if (current != null)
                {
                    tag.Clear();

                    if (current.Url != null)
                    {
                        ret.Add(current);
                    }
                }
            }

            // Leftover characters mean the message held more than emoticons, so the whole message
            // is rejected.
            if (tag.Length != 0)
            {
                return null;
            }

            if (ret.Count == 0)
            {
                return null;
            }

            return ret;
        }
    }

    public class XamlEmoticonProcessor : BaseEmoticonProcessor<InlineUIContainer>
    {
    }

    public class HtmlEmoticonProcessor : BaseEmoticonProcessor<HtmlChatEntry>
    {
    }
}
