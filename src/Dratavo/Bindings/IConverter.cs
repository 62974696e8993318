namespace Dratavo.Bindings
{
    /// <summary>
    /// Indicates that the implementation can convert between <see cref="TFrom"/> and <see cref="TTo"/>.
    /// </summary>
    /// <typeparam name="TFrom">The first argument's type.</typeparam>
    /// <typeparam name="TTo">The return type.</typeparam>
    public interface IConverter<in TFrom, out TTo>
    {
        /// <summary>
        /// Single-input conversion; contravariant in the input and covariant in the output, so a
        /// converter over broader or narrower types can be passed where this one is expected.
        /// </summary>
        TTo Convert(TFrom value);
    }

    /// <summary>
    /// Indicates that the implementation can convert between <see cref="TFrom"/> and <see cref="TTo"/>.
    /// </summary>
    /// <typeparam name="TFrom">The first argument's type.</typeparam>
    /// <typeparam name="TFrom1">The second argument's type.</typeparam>
    /// <typeparam name="TTo">The return type.</typeparam>
    public interface IConverter<in TFrom, in TFrom1, out TTo>
    {
        /// <summary>
        /// Two-input form, combining two source values into one result; values arrive in declared
        /// parameter order.
        /// </summary>
        TTo Convert(TFrom value0, TFrom1 value1);
    }

    /// <summary>
    /// Indicates that the implementation can convert between <see cref="TFrom"/> and <see cref="TTo"/>.
    /// </summary>
    /// <typeparam name="TFrom">The first argument's type.</typeparam>
    /// <typeparam name="TFrom1">The second argument's type.</typeparam>
    /// <typeparam name="TFrom2">The third argument's type.</typeparam>
    /// <typeparam name="TTo">The return type.</typeparam>
    public interface IConverter<in TFrom, in TFrom1, in TFrom2, out TTo>
    {
        /// <summary>
        /// Three-input form; the same variance rules apply to every input and to the result.
        /// </summary>
        TTo Convert(TFrom value0, TFrom1 value1, TFrom2 value2);
    }

    /// <summary>
    /// Indicates that the implementation can convert between <see cref="TFrom"/> and <see cref="TTo"/>.
    /// </summary>
    /// <typeparam name="TFrom">The first argument's type.</typeparam>
    /// <typeparam name="TFrom1">The second argument's type.</typeparam>
    /// <typeparam name="TFrom2">The third argument's type.</typeparam>
    /// <typeparam name="TFrom3">The fourth argument's type.</typeparam>
    /// <typeparam name="TTo">The return type.</typeparam>
    public interface IConverter<in TFrom, in TFrom1, in TFrom2, in TFrom3, out TTo>
    {
        /// <summary>
        /// Four-input form, each parameter matched by position to its type argument.
        /// </summary>
        TTo Convert(TFrom value0, TFrom1 value1, TFrom2 value2, TFrom3 value3);
    }

    /// <summary>
    /// Indicates that the implementation can convert between <see cref="TFrom"/> and <see cref="TTo"/>.
    /// </summary>
    /// <typeparam name="TFrom">The first argument's type.</typeparam>
    /// <typeparam name="TFrom1">The second argument's type.</typeparam>
    /// <typeparam name="TFrom2">The third argument's type.</typeparam>
    /// <typeparam name="TFrom3">The fourth argument's type.</typeparam>
    /// <typeparam name="TFrom4">The fifth argument's type.</typeparam>
    /// <typeparam name="TTo">The return type.</typeparam>
    public interface IConverter<in TFrom, in TFrom1, in TFrom2, in TFrom3, in TFrom4, out TTo>
    {
        /// <summary>
        /// Five-input form, each parameter matched by position to its type argument.
        /// </summary>
        TTo Convert(TFrom value0, TFrom1 value1, TFrom2 value2, TFrom3 value3, TFrom4 value4);
    }

    /// <summary>
    /// Indicates that the implementation can convert between <see cref="TFrom"/> and <see cref="TTo"/>.
    /// </summary>
    /// <typeparam name="TFrom">The first argument's type.</typeparam>
    /// <typeparam name="TFrom1">The second argument's type.</typeparam>
    /// <typeparam name="TFrom2">The third argument's type.</typeparam>
    /// <typeparam name="TFrom3">The fourth argument's type.</typeparam>
    /// <typeparam name="TFrom4">The fifth argument's type.</typeparam>
    /// <typeparam name="TFrom5">The sixth argument's type.</typeparam>
    /// <typeparam name="TTo">The return type.</typeparam>
    public interface IConverter<in TFrom, in TFrom1, in TFrom2, in TFrom3, in TFrom4, in TFrom5, out TTo>
    {
        /// <summary>
        /// Six-input form, the widest arity declared; more inputs need another overload of this
        /// interface.
        /// </summary>
        TTo Convert(TFrom value0, TFrom1 value1, TFrom2 value2, TFrom3 value3, TFrom4 value4, TFrom5 value5);
    }
}
