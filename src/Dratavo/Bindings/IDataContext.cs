/*
 * Pairs a source object with an expression tree that selects a TTo value from it.
 */
using System;
using System.Linq.Expressions;

namespace Dratavo.Bindings
{
    public interface IDataContext<TFrom, TTo>
    {
        TFrom Source { get; }
        Expression<Func<TFrom, TTo>> Path { get; }
    }
}
