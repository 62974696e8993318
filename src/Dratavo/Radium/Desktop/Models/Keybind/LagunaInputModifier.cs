/*
 * Encodes keyboard modifiers as bit flags so that one value can hold any combination. For example,
 * Control | Shift is 1 | 4 = 5, and None is 0.
 */
using System;

namespace Dratavo.Radium.Desktop.Models.Keybind
{
    [Flags]
    public enum LagunaInputModifier
    {
        None    = 0,
        Control = 1 << 0,
        Alt     = 1 << 1,
        Shift   = 1 << 2,
        Meta    = 1 << 3
    }
}
