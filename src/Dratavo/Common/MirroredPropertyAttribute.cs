using System;

namespace Dratavo.Common
{
    /// <summary>
    /// Marks a property copied to mirrored instances.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, Inherited = true)]
    public class MirroredPropertyAttribute : Attribute
    {
    }
}
