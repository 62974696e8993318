using System;

namespace Dratavo.Common
{
    /// <summary>
    /// Marks a class whose single instance is mirrored to the UI.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public class MirroredSingletonAttribute : Attribute
    {
    }
}
