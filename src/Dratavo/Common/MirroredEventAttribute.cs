using System;

namespace Dratavo.Common
{
    /// <summary>
    /// Marks an event forwarded to the UI.
    /// </summary>
    [AttributeUsage(AttributeTargets.Event, Inherited = true)]
    public class MirroredEventAttribute : Attribute
    {
    }
}
