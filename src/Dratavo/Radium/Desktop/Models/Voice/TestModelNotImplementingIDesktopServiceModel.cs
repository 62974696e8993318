/*
 * Holds a single enum property and, unlike the neighbouring models, implements no interface.
 */
using System;
using System.Diagnostics;

namespace Dratavo.Radium.Desktop.Models.Voice
{
    public class TestModelNotImplementingIDesktopServiceModel 
    {
        public EventLogEntryType Enum { get; set; }
    }
}
