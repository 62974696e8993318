/*
 * Internal sealed marker attribute with no members beyond its parameterless constructor.
 */
using System;

namespace Microsoft.CodeAnalysis
{
    internal sealed class EmbeddedAttribute : System.Attribute
    {
        public EmbeddedAttribute() : base()
        {
        }
    }
}
