/*
 * Detects web-style links in chat text for the XAML and HTML chat renderers, which share this base
 * and differ only in the control type they produce.
 */
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Documents;
using Dratavo.Chat.Processors;
using Dratavo.Common.Extensions;
using Dratavo.Radium.Utilities;

namespace Dratavo.Radium.Chat.Processors
{
    public class BaseHyperlinkProcessor<TControl> : BaseChatProcessor<BaseHyperlinkProcessor<TControl>, TControl>
    {
        static Regex _hyperlinkExpression = new Regex(@"\b((?:(?:https?:\/\/|ftp:\/\/|www.)[^\s+]+))", RegexOptions.Multiline | RegexOptions.Compiled);

        protected override bool HasMatch(string message)
        {
            return _hyperlinkExpression.IsMatch(message);
        }
    }

    public class XamlHyperlinkProcessor : BaseHyperlinkProcessor<Hyperlink>
    {
    }

    public class HtmlHyperlinkProcessor : BaseHyperlinkProcessor<HtmlChatEntry>
    {
    }
}
