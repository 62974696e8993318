/*
 * Runs one message through a list of chat processors in the order they were added. Each non-null
 * result is cast to T and collected. The run ends early at the first result that asks to stop
 * processing.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Dratavo.Radium.Chat.Processors;

namespace Dratavo.Radium.Chat
{
    public class ChatProcessorManager<T> where T:IChatProcessorResult
    {
        private readonly List<IChatProcessor> _processors;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Initialize()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public IEnumerable<T> Process(string message)
        {
            var results = new List<T>();
            // Iterates the same list that AddProcessor appends to, so registration order decides
            // which processor sees the message first.
            foreach (IChatProcessor processor in Processors)
            {
                var processorResult = processor.Process(message);

                if (processorResult != null)
                {
                    // The cast throws InvalidCastException if a processor returns an
                    // IChatProcessorResult that is not a T.
                    if (processorResult != null) results.Add((T)processorResult);
                    // A result that stops processing is still included in the returned list; only
                    // the processors after it are skipped.
                    if (processorResult.StopsFrutherProcessing)
                        return results;
                }
            }

            return results;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AddProcessor(IChatProcessor processor)
        {
            _processors.Add(processor);
        }

        public List<IChatProcessor> Processors
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _processors; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ChatProcessorManager()
        {
            // The list exists from construction, so AddProcessor works without calling Initialize
            // first.
            _processors = new List<IChatProcessor>();
        }
    }
}
