using System;

namespace Dratavo.Common
{
    /// <summary>
    /// Marks a class whose mirrored methods the UI calls without an instance.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public class MirroredMethodServiceAttribute : Attribute
    {
    }
}
