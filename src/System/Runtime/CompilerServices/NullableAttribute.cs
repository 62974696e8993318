/*
 * Stores nullability flags as bytes for the listed targets. A constructor takes either one byte
 * for the whole target or an array of flags for its parts.
 */
using System;

namespace System.Runtime.CompilerServices
{
    [
        AttributeUsage(
            AttributeTargets.Event | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.GenericParameter | AttributeTargets.Class, 
            AllowMultiple = false, Inherited = false)
    ]
    internal sealed class NullableAttribute : Attribute
    {
        public readonly byte[] NullableFlags;

        /// <summary>
        /// Wraps the single byte in a one-element array, so both constructors expose their flags
        /// through the same array field.
        /// </summary>
        public NullableAttribute(byte a)
        {
            NullableFlags = new byte[] { a };
        }
        public NullableAttribute(byte[] a)
        {
            NullableFlags = a;
        }
    }
}
