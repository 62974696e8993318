using System;

namespace Dratavo.Common
{
    /// <summary>
    /// Marks a method the UI may call on a mirrored object.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, Inherited = true)]
    public class MirroredMethodAttribute : Attribute
    {
    }
}
