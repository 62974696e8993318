/*
 * Declares an internal NullableAttribute that stores nullability flags as a byte array. It may
 * appear once on a class, event, field, generic parameter, parameter, property or return value.
 */
#pragma warning disable 1591

#nullable disable

// ReSharper disable once CheckNamespace
namespace System.Runtime.CompilerServices
{
    using System;

    [AttributeUsage(
        AttributeTargets.Class | 
        AttributeTargets.Event | 
        AttributeTargets.Field | 
        AttributeTargets.GenericParameter | 
        AttributeTargets.Parameter | 
        AttributeTargets.Property | 
        AttributeTargets.ReturnValue, 
        AllowMultiple = false, 
        Inherited = false)]
    internal sealed partial class NullableAttribute : Attribute
    {
        /// <summary>
        /// A single flag is wrapped in a one-element array, so both constructors store the same
        /// array form.
        /// </summary>
        public NullableAttribute(byte flag)
        {
            NullableFlags = new[] { flag };
        }

        public NullableAttribute(byte[] flags)
        {
            NullableFlags = flags;
        }
    }
}
