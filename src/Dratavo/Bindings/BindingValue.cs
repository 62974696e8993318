/*
 * Holds one binding result in one of three states: a value, an exception, or TargetNull. The
 * setters are private, so the state is fixed once constructed. Value and Type are virtual so
 * WeakBindingValue can supply them from a weak reference. IsSameAs compares by state and by
 * reference identity, and BindingPart uses it to skip a repeated source.
 */
using System;
using System.Diagnostics;

namespace Dratavo.Bindings
{
	// T is the data type of the source binding
	public class BindingValue<T>
	{
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private T value;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private BindingValueType type;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private Exception exception;

		public BindingValue(Exception exception)
			: this(BindingValueType.Exception, default(T), exception)
		{
		}

		public BindingValue(T value)
			: this(BindingValueType.Value, value, null)
		{
		}

		/// <summary>
		/// Derived types use this constructor to set any state, including TargetNull.
		/// </summary>
		protected BindingValue(BindingValueType type, T value, Exception exception)
		{
			Type = type;
			Value = value;
			Exception = exception;
		}

		public virtual T Value
		{
			get { return this.value; }
			private set { this.value = value; }
		}

		public virtual BindingValueType Type
		{
			get { return this.type; }
			private set { this.type = value; }
		}

		public Exception Exception
		{
			get { return this.exception; }
			private set { this.exception = value; }
		}

		public bool HasValue
		{
			get { return Type == BindingValueType.Value; }
		}

		/// <summary>
		/// Each read builds a new instance, so check for this state with Type or IsSameAs rather
		/// than by reference.
		/// </summary>
		public static BindingValue<T> TargetNull
		{
			get { return new BindingValue<T>(BindingValueType.TargetNull, default(T), null); }
		}

		/// <summary>
		/// Compares by reference, not by Equals: two equal strings held in different objects count
		/// as different values.
		/// </summary>
		public bool IsSameAs(BindingValue<T> that)
		{
			if (Type != that.Type)
				return false;

			switch (Type)
			{
				case BindingValueType.TargetNull:
					return true;

				case BindingValueType.Exception:
					return ReferenceEquals(Exception, that.Exception);

				case BindingValueType.Value:
					return ReferenceEquals(Value, that.Value);

				default:
					throw new NotSupportedException(string.Format("Non-supported {0}: '{1}'", typeof(BindingValueType).Name, Type));
			}
		}
	}
}
