/*
 * An exception that carries only a message, with no inner exception.
 */
using System;

namespace Dratavo.Radium.Mods
{
    internal class GameModSerializationException : Exception
    {
        public GameModSerializationException(string message) : base(message)
        {
        }
    }
}
