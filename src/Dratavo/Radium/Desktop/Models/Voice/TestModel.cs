/*
 * Plain model with the same property set as TestEventArgs but no EventArgs base, plus
 * TestChildModel, a nested model holding one enum; every property has a public getter and setter
 * with no validation.
 */
using System;
using System.Collections.Generic;
using Dratavo.Radium.Desktop.Framework;
using System.Diagnostics;

namespace Dratavo.Radium.Desktop.Models.Voice
{
    public class TestModel : IDesktopAdapterModel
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
        public EventLogEntryType Enum { get; set; }
        public EventLogEntryType[] Array { get; set; }
        /// <summary>
        /// Jagged: inner arrays can differ in length.
        /// </summary>
        public EventLogEntryType[][] Array2D { get; set; }
        public List<EventLogEntryType> List { get; set; }
        public List<List<EventLogEntryType>> List2D { get; set; }
        public TestChildModel ReferenceType { get; set; }
    }

    /// <summary>
    /// Also implements IDesktopAdapterModel, so the ReferenceType property points to another model
    /// of the same kind.
    /// </summary>
    public class TestChildModel : IDesktopAdapterModel
    {
        public EventLogEntryType Enum { get; set; }
    }
}
