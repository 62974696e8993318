/*
 * Turns chat message text into WPF inline content. The constructor registers the YouTube, Imgur,
 * hyperlink and emoticon processors, each building XamlChatProcessorResult objects. In the normal
 * path, Traverse splits text into words and keeps whitespace and plain words in a text buffer. It
 * flushes that buffer before each inline element a processor returns, and appends deferred
 * elements after a line break. Containers flagged UseLegacy go through LegacyTraverse instead,
 * which maps bracket tokens such as "[b" or "[url" to formatted inlines and recurses through
 * Traverse for nested text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;
using Dratavo.Chat.Processors;
using Dratavo.Common.Extensions;
using Dratavo.Radium.Chat.Parsing;
using Dratavo.Radium.Chat.Processors;
using Dratavo.Radium.Desktop;
using Dratavo.Radium.Networking;
using Dratavo.Radium.Utilities;

namespace Dratavo.Radium.Chat
{
    public sealed class XamlChatMessageParser : BaseChatMessageParser<XamlChatProcessorResult>
    {
        /// <summary>
        /// A shared instance is exposed, but the public constructor still allows other instances,
        /// each registering its own processors.
        /// </summary>
        static readonly XamlChatMessageParser instance = new XamlChatMessageParser();
        public static XamlChatMessageParser Instance { get { return instance; } }

        public XamlChatMessageParser()
            : base()
        {
            // Each processor is given FromElement, so its output becomes an inline or deferred
            // result depending on the isDeferred flag passed to that factory.
            ProcessorManager.AddProcessor(new XamlYouTubeProcessor { FactoryMethod = XamlChatProcessorResult.FromElement });
            ProcessorManager.AddProcessor(new XamlImgurProcessor { FactoryMethod = XamlChatProcessorResult.FromElement });
            ProcessorManager.AddProcessor(new XamlHyperlinkProcessor { FactoryMethod = XamlChatProcessorResult.FromElement });
            ProcessorManager.AddProcessor(new XamlEmoticonProcessor { FactoryMethod = XamlChatProcessorResult.FromElement });
        }

        /// <summary>
        /// Only absolute http, https and ftp URIs count. Relative URIs and other schemes are
        /// rejected, so such legacy links get no NavigateUri.
        /// </summary>
        private static bool IsWebScheme(Uri uri)
        {
            return uri.IsAbsoluteUri
                && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps || uri.Scheme == Uri.UriSchemeFtp);
        }

        /// <summary>
        /// Builds a 1-unit-high coloured border wrapped in an InlineUIContainer. Its width is bound
        /// to the container's ConversationWindowWidth, so the rule follows the conversation
        /// window's size.
        /// </summary>
        private InlineUIContainer CreateDefaultHorizontalRuleLabel(IChatMessageContainer messageContainer)
        {
            Border border = new Border()
            {
                Height = 1D,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch,
                Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#5a5644")),
                Margin = new Thickness(-6, 4, -6, 4)
            };

            InlineUIContainer rule = new InlineUIContainer(border);

            // Bind the width to the conversation window width.
            Binding widthBinding = new Binding
            {
                Source = messageContainer,
                Path = new System.Windows.PropertyPath("ConversationWindowWidth"),
                ConverterParameter = 12
            };

            // The binding uses messageContainer as its source, so the rule tracks that container's
            // ConversationWindowWidth property.
            border.SetBinding(Border.WidthProperty, widthBinding);

            return rule;
        }

        /// <summary>
        /// Non-legacy path. Text that no processor turns into an inline is kept as plain strings in
        /// the returned Span. For example, if "see", " " and a link arrive as separate words and
        /// the link yields a Hyperlink, the Span gets "see " followed by the Hyperlink.
        /// </summary>
        public Inline Traverse(string value, IChatMessageContainer parent)
        {
            if (parent.UseLegacy)
            {
                return LegacyTraverse(value, parent);
            }

            Span ret = new Span();
            StringBuilder currentString = new StringBuilder();
            List<FrameworkElement> deferredElements = new List<FrameworkElement>();

            // The true argument to AsWords is relied on to yield whitespace pieces too, which the
            // check below copies into the buffer unchanged.
            foreach (string word in value.AsWords(true))
            {
                // Whitespace is never sent to the processors.
                if (string.IsNullOrWhiteSpace(word))
                {
                    currentString.Append(word);
                    continue;
                }

                // process
                var results = ProcessChatSegment(word).ToArray();
                // When any result has an inline element, the word's own text is dropped and only
                // the elements are added. Results without an inline element add nothing here.
                if (results.Count(s => s.InlineElement != null) > 0)
                {
                    foreach (var result in results)
                    {
                        if (result.InlineElement != null)
                        {
                            // The buffered text is flushed before each inline element to keep the
                            // original order. With several inline results for one word, an empty
                            // string is added before each later one.
                            ret.Inlines.Add(currentString.ToString());
                            currentString.Clear();
                            ret.Inlines.Add(result.InlineElement);
                        }
                    }
                }
                else
                {
                    currentString.Append(word);
                }

                // prepare deferred
                if (results != null && Laguna.Config<bool>(c => c.Settings.General.RichChat, false, false))
                {
                    // Deferred elements are collected only while the General.RichChat setting is
                    // on, even though the processors have already produced them.
                    foreach (var result in results)
                    {
                        if (result.DeferredElement != null)
                        {
                            deferredElements.Add(result.DeferredElement);
                        }
                    }
                }
            }

            // Add the final text stored
            ret.Inlines.Add(currentString.ToString());

            // Deferred elements are appended only when the container asks for deferred content and
            // at least one was collected, each centred on the baseline after one shared line
            // break.
            if (parent.DisplayDeferredContent && deferredElements.Any())
            {
                // Separate deferred elements with a newline.
                ret.Inlines.Add(new LineBreak());

                foreach (FrameworkElement deferredElement in deferredElements)
                {
                    ret.Inlines.Add(new InlineUIContainer(deferredElement) { BaselineAlignment = BaselineAlignment.Center });
                }
            }

            return ret;
        }

        /// <summary>
        /// Converts an inline token back into an inline element
        /// </summary>
        /// <param name="value">The string value to convert from</param>
        /// <param name="parent">The message container for sanitization and for getting certain dependancy properties</param>
        /// <returns>The Xaml inline element</returns>
        private Inline LegacyTraverse(string value, IChatMessageContainer parent)
        {
            // A value that splits into several sections becomes a Span of each section's Traverse
            // result. A single section is checked for a bracket token.
            var sections = SplitIntoSections(value);
            if (sections.Length == 1)
            {
                var section = sections[0];

                string token;
                int start, end;

                // text is null when the token length equals end - start, so tokens such as "[br"
                // and "[hr" carry no inner text. Otherwise text is taken from the section after
                // the token.
                if (GetTokenInfo(section, out token, out start, out end))
                {
                    string text = token.Length.Equals(end - start) ? null : section.Substring(token.Length, section.Length - 1 - token.Length * 2);

                    switch (token)
                    {
                        case "[url":
                            // Link text is sanitised for display, while the raw text is parsed
                            // into a URI. A UriFormatException leaves the link without a
                            // NavigateUri.
                            var link = new Hyperlink(new Run(this.SanitizeString(text, true, parent)));
                            Uri linkUri = null;
                            try
                            {
                                linkUri = new UriBuilder(text).Uri;
                            }
                            catch (UriFormatException)
                            {
                            }
                            if (linkUri != null && IsWebScheme(linkUri))
                            {
                                link.NavigateUri = linkUri;
                            }
                            // The click handler opens NavigateUri.OriginalString through
                            // LinkUtility only when a web-scheme URI was set. Other links do
                            // nothing when clicked.
                            link.Click += (sender, args) =>
                            {
                                Hyperlink sentLink = (Hyperlink)sender;
                                if (link.NavigateUri != null)
                                {
                                    LinkUtility.LaunchWebsite(link.NavigateUri.OriginalString);
                                }
                            };
                            return link;
                        case "[b":
                            // Bold and strong are handled identically. Both re-enter Traverse, so
                            // their inner text is parsed again, including any nested tokens.
                            var bold = new Bold(this.Traverse(text, parent));
                            bold.FontWeight = FontWeights.SemiBold;
                            return bold;
                        case "[strong":
                            var strong = new Bold(this.Traverse(text, parent));
                            strong.FontWeight = FontWeights.SemiBold;
                            return strong;
                        case "[i":
                            return new Italic(this.Traverse(text, parent));
                        // Code and spoiler text are sanitised and shown as a white Run without
                        // further parsing. The spoiler is also semi-bold.
                        case "[code":
                            var code = new Run(this.SanitizeString(text, true, parent));
                            code.Foreground = new SolidColorBrush(Colors.White);
                            return code;
                        case "[spoiler":
                            var spoiler = new Run(this.SanitizeString(text, true, parent));
                            spoiler.Foreground = new SolidColorBrush(Colors.White);
                            spoiler.FontWeight = FontWeights.SemiBold;
                            return spoiler;
                        case "[br":
                            return new LineBreak();
                        case "[hr":
                            return this.CreateDefaultHorizontalRuleLabel(parent);
                    }
                }

                // Unrecognised tokens and sections with no token are shown as the whole sanitised
                // section.
                return new Run(this.SanitizeString(section, true, parent));
            }
            else
            {
                var span = new Span();

                foreach (string section in sections)
                {
                    span.Inlines.Add(this.Traverse(section, parent));
                }

                return span;
            }
        }
    }

    /// <summary>
    /// Holds either an inline element or a deferred element, chosen by the factory that creates it.
    /// </summary>
    public class XamlChatProcessorResult : IChatProcessorResult
    {
        /// <summary>
        /// True only when an inline element is set, so a purely deferred result does not report
        /// that it stops further processing.
        /// </summary>
        public bool StopsFrutherProcessing
        {
            get { return InlineElement != null; }
        }

        /// <summary>
        /// The protected constructor means results are created through the static factories or
        /// subclasses.
        /// </summary>
        protected XamlChatProcessorResult()
        {
        }

        /// <summary>
        /// The object is cast to FrameworkElement when isDeferred is true and to Inline otherwise,
        /// so an object of the wrong type throws InvalidCastException.
        /// </summary>
        public static IChatProcessorResult FromElement(object deferredElement, bool isDeferred)
        {
            var result = new XamlChatProcessorResult();
            if (isDeferred)
            {
                result.DeferredElement = (FrameworkElement)deferredElement;
            }
            else
            {
                result.InlineElement = (Inline)deferredElement;
            }

            return result;
        }

        /// <summary>
        /// Always produces an inline result, whatever the producing processor's deferral flag is.
        /// </summary>
        public static IChatProcessorResult FromInlineElement(object deferredElement)
        {
            return new XamlChatProcessorResult
            {
                InlineElement = (Inline)deferredElement
            };
        }

        public Inline InlineElement
        {
            get;
            set;
        }

        public FrameworkElement DeferredElement
        {
            get;
            set;
        }
    }
}
