using System.Collections.Generic;
using System.Text;
using System.Runtime.CompilerServices;
using Dratavo.Radium.Chat.Parsing;

namespace Dratavo.Radium.Chat
{
    /// <summary>
    /// Represents a single logical sentence entry for a chat room.
    /// </summary>
    public class HtmlChatEntry : IChatMessageContainer
    {
        string _renderedHtml;
        bool _sanitize;
        readonly List<HtmlChatEntry> _children;
        bool _useLegacy;
        bool _displayDeferredContent;
        bool _isRendered;
        string _htmlBody;

        /// <summary>
        /// Whether to use the older Adobe Air chat renderer.
        /// </summary>
        public bool UseLegacy
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _useLegacy; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { _useLegacy = value; }
        }

        /// <summary>
        /// Whether to render the content of this chat element when it is deferred. Generally, inline elements do not get rendered in this case.
        /// </summary>
        public bool DisplayDeferredContent
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _displayDeferredContent; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { _displayDeferredContent = value; }
        }

        /// <summary>
        /// Whether to sanitize the HTML in place of rendering the raw HTML.
        /// </summary>
        public bool Sanitize
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _sanitize; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { _sanitize = value; }
        }

        /// <summary>
        /// HTML word/sentence/message for display.
        /// </summary>
        public string HtmlBody
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _htmlBody; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { _htmlBody = value; }
        }

        /// <summary>
        /// Child display words, sentences, or messages.
        /// </summary>
        public List<HtmlChatEntry> Children
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _children; }
        }

        /// <summary>
        /// Children render after this entry's own body, in the order they are added.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AddChild(HtmlChatEntry child)
        {
            _children.Add(child);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public HtmlChatEntry(string htmlBody)
        {
            _children = new List<HtmlChatEntry>();
            HtmlBody = htmlBody;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public HtmlChatEntry()
        {
            _children = new List<HtmlChatEntry>();
        }

        /// <summary>
        /// Append this element's HTML option, plus all of it's children to the specified StringBuilder
        /// </summary>
        /// <param name="sb"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AppendChildHtml(StringBuilder sb)
        {
            // A null body appends nothing, so an empty container renders only its children.
            sb.Append(HtmlBody);
            // Depth-first: each child's whole subtree is written before the next sibling.
            foreach (HtmlChatEntry entry in Children)
            {
                entry.AppendChildHtml(sb);
            }
        }

        /// <summary>
        /// Renders this element and all of it's children.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string Render()
        {
            // The output is computed once and reused; changing the body, flags or children after
            // the first call does not change what this returns.
            if (!_isRendered)
            {
                // Set before building, so a re-entrant call during rendering would return the
                // still-null cached value.
                _isRendered = true;

                var sb = new StringBuilder();
                AppendChildHtml(sb);
                _renderedHtml = sb.ToString();
            }
            return _renderedHtml;
        }
    }
}
