/*
 * Holds a window's top and left coordinates and compares positions within a tolerance of 0.0001
 * instead of exact floating-point equality.
 */
namespace Dratavo.Radium.Voice
{
    using System;

    /// <summary>
    /// A class that defines a window's position.
    /// </summary>
    public class WindowPosition
    {
        public double Top { get; set; }

        public double Left { get; set; }

        public override string ToString()
        {
            return " Top: " + Top + " Left: " + Left;
        }
        public bool IsDefault()
        {
            // Both coordinates must lie within 0.0001 of zero, so (0.00005, 0) counts as default.
            return Math.Abs(this.Top) < 0.0001 && Math.Abs(this.Left) < 0.0001;
        }
        public bool IsEqualTo(WindowPosition p)
        {
            // Expects a non-null p, whose members are read directly.
            return Math.Abs(this.Top - p.Top) < 0.0001 && Math.Abs(this.Left - p.Left) < 0.0001;
        }
    }
}
