/*
 * Thrown when a game has no detector implementation. It carries only a message.
 */
using System;

namespace Dratavo.Domain.Games.Detection
{
    public class NoGameDetectorImplementationException : Exception
    {
        public NoGameDetectorImplementationException(string message) : base(message) { }
    }
}
