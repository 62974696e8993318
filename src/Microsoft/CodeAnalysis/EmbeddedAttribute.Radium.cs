/*
 * Marker attribute with no members; it carries meaning only by being applied.
 */
using System;
namespace Microsoft.CodeAnalysis
{
    sealed class EmbeddedAttribute : Attribute
    {

    }
}
