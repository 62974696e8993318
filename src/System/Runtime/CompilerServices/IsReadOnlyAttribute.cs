#pragma warning disable 1591

#nullable enable

// ReSharper disable once CheckNamespace
namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// Compiler-required marker declared locally because netstandard2.0 lacks it.
    /// </summary>
    internal sealed class IsReadOnlyAttribute : Attribute { }
}
