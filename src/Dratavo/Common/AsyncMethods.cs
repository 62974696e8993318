/*
 * Provides small shared helpers: event argument types carrying one, two or three values, each
 * adding one value to its parent; a disposable that runs a given delegate; and a builder for
 * late-bound calls. CreateMethodInvoker compiles a target and MethodInfo into an Action over an
 * object array, and routes every element through ConvertArgument so loosely typed input such as
 * JSON tokens, strings or numbers reaches the method in its declared parameter types.
 */
using System;
using System.Reflection;
using System.Reflection.Emit;
using System.Linq.Expressions;
using System.Globalization;
using Newtonsoft.Json.Linq;

namespace Dratavo.Common
{
	public class CEventArgs<T> : EventArgs
	{
		private T m_value;
		public T Value => m_value;
		public CEventArgs(T value) { m_value = value; }
	}

	public class CEventArgs<T, U> : CEventArgs<T>
	{
		private U m_value2;
		public U Value2 => m_value2;
		public CEventArgs(T value, U value2) : base(value) { m_value2 = value2; }
	}

	public class CEventArgs<T, U, V> : CEventArgs<T, U>
	{
		private V m_value3;
		public V Value3 => m_value3;
		public CEventArgs(T value, U value2, V value3) : base(value, value2) { m_value3 = value3; }
	}

	public sealed class DisposeAction : IDisposable
	{
		private readonly Action _dispose;

		public DisposeAction(Action dispose)
		{
			if (dispose == null)
			{
				throw new ArgumentNullException(nameof(dispose));
			}

			_dispose = dispose;
		}

		/// <summary>
		/// Explicit implementation, so Dispose is reached only through IDisposable, such as a using
		/// block; each call runs the delegate again.
		/// </summary>
		void IDisposable.Dispose() => _dispose();
	}

	public static class MethodInvoker
	{
		public static Action<object[]> CreateMethodInvoker(object target, MethodInfo method)
		{

			ParameterInfo[] parameters = method.GetParameters();
			ParameterExpression argsParam = Expression.Parameter(typeof(object[]), "args");

			// Build list of converted args for method call
			Expression[] convertedArgs = new Expression[parameters.Length];
			for (int i = 0; i < parameters.Length; i++)
			{
				Type paramType = parameters[i].ParameterType;
				BinaryExpression arrayIndex = Expression.ArrayIndex(argsParam, Expression.Constant(i));
				MethodInfo convertMethod = typeof(MethodInvoker).GetMethod(nameof(ConvertArgument), BindingFlags.NonPublic | BindingFlags.Static);
				MethodCallExpression convertedValue = Expression.Call(convertMethod, arrayIndex, Expression.Constant(paramType, typeof(Type)));
				// ConvertArgument returns object, so this casts or unboxes to the parameter type;
				// a null result works for reference and Nullable parameters but throws at call
				// time for a plain value type.
				convertedArgs[i] = Expression.Convert(convertedValue, paramType);
			}

			// Build method call
			MethodCallExpression methodCall = Expression.Call(Expression.Constant(target), method, convertedArgs);
			Expression<Action<object[]>> lambda = Expression.Lambda<Action<object[]>>(methodCall, argsParam);

			return lambda.Compile();
		}

		private static object ConvertArgument(object arg, Type targetType)
		{
			if (arg == null)
			{
				return null;
			}

			if (targetType.IsInstanceOfType(arg))
			{
				return arg;
			}

			// Convert.ChangeType cannot target Nullable<T>, so the underlying type is used: for an
			// int? parameter, "5" becomes int 5, which then boxes into the nullable.
			Type underlyingType = Nullable.GetUnderlyingType(targetType);
			Type effectiveType = underlyingType ?? targetType;

			// JToken's built-in ToObject method can cover the vast majority of conversions.
			if (arg is JToken jt)
			{
				return jt.ToObject(targetType);
			}

			if (effectiveType.IsEnum)
			{
				// Names match ignoring case, so "red" parses to a member named Red; numbers go
				// through the enum's underlying type, so a long 2 becomes int 2 and then that enum
				// value.
				if (arg is string str)
				{
					return Enum.Parse(effectiveType, str, true);
				}
				else
				{
					Type underlyingEnumType = Enum.GetUnderlyingType(effectiveType);
					object convertedIntValue = Convert.ChangeType(arg, underlyingEnumType, CultureInfo.InvariantCulture);
					return Enum.ToObject(effectiveType, convertedIntValue);
				}
			}

			return Convert.ChangeType(arg, effectiveType, CultureInfo.InvariantCulture);
		}
	}
}
