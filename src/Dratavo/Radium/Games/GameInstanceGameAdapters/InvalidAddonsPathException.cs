/*
 * Message-only exception raised when no mods folder path can be resolved.
 */
using System;

namespace Dratavo.Radium.Games.GameInstanceGameAdapters
{
    internal class InvalidAddonsPathException : Exception
    {
        public InvalidAddonsPathException(string message) : base(message) { }
    }
}
