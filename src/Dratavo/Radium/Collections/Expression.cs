/*
 * Extracts a property's name from a lambda, so x => x.Count gives "Count". Every overload forwards
 * to GetPropertyNameInternal. The overloads that take an instance let TObj be inferred from it,
 * and the object-returning forms accept lambdas whose body the compiler wraps in a conversion.
 */
using System;
using System.Linq.Expressions;
using System.Reflection;

namespace Dratavo.Radium.Collections
{
    internal static class Expression
    {
        public static string GetPropertyName<TObj, TProperty>(TObj obj, Expression<Func<TObj, TProperty>> propertyExpression)
        {
            return GetPropertyNameInternal(propertyExpression);
        }

        public static string GetPropertyName<TObj>(TObj obj, Expression<Func<TObj, object>> propertyExpression)
        {
            return GetPropertyNameInternal(propertyExpression);
        }

        public static string GetPropertyName<TObj, TProperty>(this Expression<Func<TObj, TProperty>> propertyExpression)
        {
            return GetPropertyNameInternal(propertyExpression);
        }

        public static string GetPropertyName<TObj>(this Expression<Func<TObj, object>> propertyExpression)
        {
            return GetPropertyNameInternal(propertyExpression);
        }

        public static string GetPropertyName<T>(this Expression<Func<T>> propertyExpression)
        {
            return GetPropertyNameInternal(propertyExpression);
        }

        public static string GetPropertyName(this Expression<Func<object>> propertyExpression)
        {
            return GetPropertyNameInternal(propertyExpression);
        }

        private static string GetPropertyNameInternal(LambdaExpression propertyExpression)
        {
            var memberExpression = propertyExpression.Body as MemberExpression;

            if (memberExpression == null)
            {
                // When a value-type property is returned as object, the body is a Convert
                // UnaryExpression around the member access. A body that is neither a member access
                // nor unary makes this cast throw InvalidCastException.
                memberExpression = ((UnaryExpression)propertyExpression.Body).Operand as MemberExpression;
            }

            if (memberExpression == null) throw new ArgumentException("Invalid argument", "propertyExpression");

            // Field access also produces a MemberExpression, so fields are rejected here.
            if (memberExpression.Member as PropertyInfo == null)
            {
                throw new ArgumentException("Argument is not a property", "propertyExpression");
            }

            return memberExpression.Member.Name;
        }
    }
}
