/*
 * Holds one processor's output as either an inline element, which replaces text in place, or a
 * deferred element, which is shown after the message. The private constructor means instances come
 * only from FromElement, which fills exactly one of the two slots.
 */
using System.Runtime.CompilerServices;

namespace Dratavo.Radium.Chat
{
    public class HtmlChatProcessorResult : IChatProcessorResult
    {
        HtmlChatEntry _inlineElement;
        HtmlChatEntry _deferredElement;

        [MethodImpl(MethodImplOptions.NoInlining)]
        HtmlChatProcessorResult()
        {
        }

        public bool StopsFrutherProcessing
        {
            // Only an inline result stops further processing. A deferred-only result lets later
            // processors still act on the same word.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return InlineElement != null; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IChatProcessorResult FromElement(object deferredElement, bool isDeferred)
        {
            var o = new HtmlChatProcessorResult();
            if (isDeferred)
                o.DeferredElement = (HtmlChatEntry)deferredElement;
            else
                o.InlineElement = (HtmlChatEntry)deferredElement;
            return o;
        }

        public HtmlChatEntry InlineElement
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _inlineElement; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { _inlineElement = value; }
        }

        public HtmlChatEntry DeferredElement
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _deferredElement; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { _deferredElement = value; }
        }
    }
}
