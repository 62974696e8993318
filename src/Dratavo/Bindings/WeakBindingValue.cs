/*
 * Holds a value only through a WeakReference and passes default(T) to the base, so keeping this
 * object does not keep its target alive; Value returns default(T) once the target has been
 * collected.
 */
using System;

namespace Dratavo.Bindings
{
	public class WeakBindingValue<T> : BindingValue<T>
	{
		private readonly WeakReference _weakReference;

		public WeakBindingValue(Exception exception)
			: this(BindingValueType.Exception, default(T), exception)
		{
		}

		public WeakBindingValue(T value)
			: this(BindingValueType.Value, value, null)
		{
		}

		private WeakBindingValue(BindingValueType type, T value, Exception exception)
			:base(type, default(T), exception)
		{
			_weakReference = new WeakReference(value);
		}

		public override T Value
		{
			get { return this._weakReference.Target == null ? default(T): (T)_weakReference.Target; }
		}

		public override BindingValueType Type
		{
			get
			{
				// The stored type is returned unless it is Undefined, in which case the liveness
				// of the target decides.
				if (base.Type != BindingValueType.Undefined)
					return base.Type;
				return this._weakReference.IsAlive ? BindingValueType.Value : BindingValueType.TargetNull;
			}
		}
	}
}
