/*
 * Marks a class as a web bridge controller. AddController uses Path as the leading segment of the
 * URLs the controller serves.
 */
using System;

namespace Dratavo.Radium.WebBridge
{
    [AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
    public class ControllerAttribute : Attribute
    {
        public string Path { get; set; }

        public ControllerAttribute(string path)
        {
            Path = path;
        }
    }
}
