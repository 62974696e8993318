/*
 * Event data with one settable property per kind of value: scalars, text, time values, an enum,
 * arrays, nested lists and a child model.
 */
using System;
using System.Collections.Generic;
using Dratavo.Radium.Desktop.Framework;
using System.Diagnostics;

namespace Dratavo.Radium.Desktop.Models.Voice
{
    public class TestEventArgs : EventArgs, IDesktopAdapterModel
    {
        public bool Bool { get; set; }
        public byte Byte { get; set; }
        public Int16 Short { get; set; }
        public int Int { get; set; }
        public Int64 Long { get; set; }
        public Single Float { get; set; }
        public Double Double { get; set; }
        public String String { get; set; }
        public TimeSpan TimeSpan { get; set; }
        public DateTime DateTime { get; set; }
        /// <summary>
        /// The enum type comes from the System.Diagnostics event log types.
        /// </summary>
        public EventLogEntryType Enum { get; set; }
        public EventLogEntryType[] Array { get; set; }
        /// <summary>
        /// A jagged array, not a rectangular one: each inner array has its own length and may be
        /// null.
        /// </summary>
        public EventLogEntryType[][] Array2D { get; set; }
        public List<EventLogEntryType> List { get; set; }
        public List<List<EventLogEntryType>> List2D { get; set; }
        public TestChildModel ReferenceType { get; set; }
    }
}
