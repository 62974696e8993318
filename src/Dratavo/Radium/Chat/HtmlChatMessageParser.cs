/*
 * Turns a raw chat message into a tree of HtmlChatEntry objects. Whitespace runs are copied with
 * line breaks rewritten as <br>. Every other word goes to the registered processors; unmatched
 * words pile up as plain text in a StringBuilder, and each inline element flushes that text into
 * its own entry first. Deferred elements from all words are gathered and placed after the inline
 * content, under a single root entry. One shared parser is built by the static constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Text;
using Dratavo.Chat.Processors;
using Dratavo.Common.Extensions;
using Dratavo.Radium.Chat;
using Dratavo.Radium.Chat.Parsing;
using Dratavo.Radium.Chat.Processors;

namespace Dratavo.Radium.Chat
{
    /// <summary>
    /// Parses HTML and replaces raw information with chat extensions such as emoticons and highlighted text.
    /// </summary>
    public sealed class HtmlChatMessageParser : BaseChatMessageParser<HtmlChatProcessorResult>
    {
        static readonly HtmlChatMessageParser _instance;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public HtmlChatMessageParser()
        {
            // Each processor gets FromElement as its factory, so whatever it produces is wrapped
            // as an HtmlChatProcessorResult.
            ProcessorManager.AddProcessor(new HtmlYouTubeProcessor { FactoryMethod = HtmlChatProcessorResult.FromElement });
            ProcessorManager.AddProcessor(new HtmlHyperlinkProcessor { FactoryMethod = HtmlChatProcessorResult.FromElement });
            ProcessorManager.AddProcessor(new HtmlEmoticonProcessor { FactoryMethod = HtmlChatProcessorResult.FromElement });
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string SanitizeHTML(string value)
        {
            string text = WebUtility.HtmlEncode(value);
            // Forces single quotes to &#39;, so encoded text cannot close a single-quoted HTML
            // attribute.
            text = text.Replace("'", "&#39;");
            return text;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public HtmlChatEntry Traverse(string value, bool sanitizeString)
        {
            var children = new List<HtmlChatEntry>();
            StringBuilder sb = new StringBuilder();
            var deferredChildren = new List<HtmlChatEntry>();

            foreach (string word in value.AsWords(true))
            {
                if(word == null)
                    continue;

                // Whitespace-only words are neither processed nor sanitized; only their line
                // breaks change.
                if (string.IsNullOrWhiteSpace(word))
                {
                    var normalized = NormalizeLineBreaks(word);
                    sb.Append(normalized);
                    continue;
                }

                var processed = ProcessChatSegment(word).ToArray();
                // No processor matched, so the word joins the pending text run, HTML-encoded when
                // sanitizeString is set.
                if (processed.Length == 0)
                {
                    var s = sanitizeString ? SanitizeHTML(word) : word;
                    sb.Append(s);
                }
                else
                {
                    // Flushing the pending text before each inline element keeps output order
                    // equal to input order. For example, "hi :)" with an emoticon match gives
                    // children "hi ", the emoticon entry, then a final empty text entry.
                    foreach (var r in processed.Where(r => r.InlineElement != null))
                    {
                        var str = sb.ToString();
                        if (!string.IsNullOrEmpty(str))
                        {
                            children.Add(new HtmlChatEntry(str));
                            sb.Clear();
                        }

                        children.Add(r.InlineElement);
                    }

                    // Deferred elements do not break the text run; they are collected across every
                    // word and added after all inline children.
                    var deferredEntries = processed.Where(r => r.DeferredElement != null).Select(r => r.DeferredElement);
                    deferredChildren.AddRange(deferredEntries);
                }
            }

            // The trailing text run is always added, even when empty, so the root always has at
            // least one child.
            children.Add(new HtmlChatEntry(sb.ToString()));

            return Collapse(children.Concat(deferredChildren));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string NormalizeLineBreaks(string input)
        {
            // Capacity is 10% above the input length because each break grows from one character
            // to four.
            var builder = new StringBuilder((int)(input.Length * 1.1));

            bool skipLt = false;
            foreach (char c in input)
            {
                // After a '\r', one directly following '\n' is skipped, so "\r\n" yields a single
                // <br>. For example, "a\r\n\rb" becomes "a<br><br>b".
                if (skipLt)
                {
                    skipLt = false;
                    if (c == '\n')
                        continue;
                }

                switch (c)
                {
                    case '\r':
                        builder.Append("<br>");
                        skipLt = true;
                        break;
                    case '\n':
                        builder.Append("<br>");
                        break;
                    default:
                        builder.Append(c);
                        break;
                }
            }

            return builder.ToString();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static HtmlChatEntry Collapse(IEnumerable<HtmlChatEntry> childEntries)
        {
            // The root entry has no body of its own; its rendered HTML is just its children's HTML
            // in order.
            var entry = new HtmlChatEntry();
            foreach (var child in childEntries)
            {
                entry.AddChild(child);
            }
            return entry;
        }

        public static HtmlChatMessageParser Instance
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _instance; }
        }
        static HtmlChatMessageParser()
        {
            _instance = new HtmlChatMessageParser();
        }
    }
}
