/*
 * Raises and listens for property-change notifications that name the property through a lambda
 * expression rather than a string, reading the name out of the expression tree.
 */
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Reflection;

namespace Dratavo.Common.Extensions
{
    public static class NotificationExtensions
    {
        public static void Notify( this PropertyChangedEventHandler EventHandler, Expression<Func<object>> Property ) {
            if ( EventHandler != null ) {
                // A value-type property is wrapped in a conversion to object, so the member access
                // is unwrapped from that UnaryExpression first.
                MemberExpression MemberExpression = ( ( ( Property.Body is UnaryExpression ) ? ( (UnaryExpression)Property.Body ).Operand as MemberExpression : Property.Body as MemberExpression ) );
                // The sender is the constant the member is read from, so the lambda has to read
                // the property directly off an instance such as this.
                var SenderExpression = MemberExpression.Expression as ConstantExpression;
                var Info = MemberExpression.Member as PropertyInfo;
                // Each subscriber is called separately through DynamicInvoke.
                foreach ( var Ev in EventHandler.GetInvocationList() ) {
                    Ev.DynamicInvoke( SenderExpression.Value, new PropertyChangedEventArgs( Info.Name ) );
                }
            }
        }

        public delegate void PropertyChangedHandler<TSender>( TSender sender );

        /// <summary>
        /// The handler receives only the notifying object, and no reference to the anonymous
        /// delegate is kept, so it cannot be detached through this method.
        /// </summary>
        public static void SubscribeToChange<T>( this T ObjectThatNotifies, Expression<Func<object>> Property, PropertyChangedHandler<T> Handler ) where T : INotifyPropertyChanged {
            ObjectThatNotifies.PropertyChanged += delegate (object s, PropertyChangedEventArgs e) {
                var InnerProperty = Property;
                // The name is looked up on every event, and the handler runs on an exact,
                // case-sensitive match, or when a null name signals that all properties changed.
                var Info = ( ( ( InnerProperty.Body is UnaryExpression ) ? ( (UnaryExpression)InnerProperty.Body ).Operand as MemberExpression : InnerProperty.Body as MemberExpression ).Member as PropertyInfo );
                if ( e.PropertyName == null || e.PropertyName.Equals( Info.Name ) ) {
                    Handler.Invoke( ObjectThatNotifies );
                }
            };
        }
    }
}
