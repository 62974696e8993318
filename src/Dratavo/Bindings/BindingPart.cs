/*
 * Represents one link in a binding chain: it takes source values of type TFrom, reads one property
 * from them through a getter, and publishes the result as a BindingValue<TTo> to NextBindingValue
 * subscribers. OnNext stores the incoming source, publishes its property value, and moves the
 * PropertyChanged subscription from the old source to the new one. When the stored source raises
 * PropertyChanged for the bound property name, the re-read is handed to the dispatcher and the
 * fresh value is published. The field _previous is shared by OnNext, LatestValue, the dispatched
 * re-read and Dispose.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;
using System.Security.Permissions;

using Dratavo;
using Dratavo.Logging;

namespace Dratavo.Bindings
{
	/// <summary>
	/// This section contains all of the BindINgPart information
	/// this basically allows us to bind some of the common events,
	/// and will allow us to do some simple bidningn.
	/// 
	/// it's a bit tougher when you get into some of the more complex chain type
	/// bindings
	/// </summary>
	internal class BindingPart<TFrom, TTo> : IDisposable
	{
		/// <summary>
		/// These static lambdas take the instance as an argument, so WeakDelegate.Create can pair
		/// them with this instance in the constructor; WeakOnNext exposes the paired OnNext
		/// wrapper.
		/// </summary>
		internal static readonly System.Action<BindingPart<TFrom, TTo>, BindingValue<TFrom>> UnboundOnNext = (thisRef, value) => thisRef.OnNext(value);
		private static readonly System.Action<BindingPart<TFrom, TTo>, object, System.ComponentModel.PropertyChangedEventArgs> UnboundOnPropertyChanged = (thisRef, sender, e) => thisRef.OnPropertyChanged(sender, e);

		private readonly string _propertyName;
		private readonly System.Func<TFrom, TTo> _getPropertyValue;
		/// <summary>
		/// When set, a property value whose runtime type is not exactly this type is published as
		/// TargetNull.
		/// </summary>
		private readonly Type _typeCast;
		/// <summary>
		/// When set, a property value assignable to this type is published as TargetNull.
		/// </summary>
		private readonly Type _notType;
		/// <summary>
		/// When false, no PropertyChanged handler is ever attached to a source.
		/// </summary>
		private readonly bool _isSourceReferenceType;
		private readonly IBindingDispatcher _dispatcher;
		private readonly WeakDelegate<object, System.ComponentModel.PropertyChangedEventArgs> _onPropertyChanged;
		private readonly WeakDelegate<BindingValue<TFrom>> _onNext;
		private readonly WeakEventAction<BindingValue<TTo>> _nextBindingValue = new WeakEventAction<BindingValue<TTo>>();
		/// <summary>
		/// The last accepted source; null before the first OnNext and after Dispose.
		/// </summary>
		private BindingValue<TFrom> _previous;

		/// <summary>
		/// The name and getter come from the expression, no type filters are applied, and the
		/// reference-type flag is taken from TFrom.
		/// </summary>
		public BindingPart(System.Linq.Expressions.Expression<System.Func<TFrom, TTo>> property)
			: this(ExpressionUtility.GetPropertyName(property), ExpressionUtility.GetGetter(property), null, null, typeof(TFrom).IsValueType == false)
		{
		}

		protected BindingPart(
			string propertyName, System.Func<TFrom, TTo> getPropertyValue, Type typeCast, Type notType, bool isSourceReferenceType)
		{
			if (propertyName == null)
			{
				throw new ArgumentNullException("propertyName");
			}
			if (getPropertyValue == null)
			{
				throw new ArgumentNullException("getPropertyValue");
			}

			this._propertyName = propertyName;
			this._getPropertyValue = getPropertyValue;
			// Read once here, so this part keeps the dispatcher that was the default at
			// construction time.
			this._dispatcher = BindingManager.Instance.DefaultBindingDispatcher;
			this._typeCast = typeCast;
			this._notType = notType;
			this._isSourceReferenceType = isSourceReferenceType;
			this._onNext = WeakDelegate.Create<BindingPart<TFrom, TTo>, BindingValue<TFrom>>(this, UnboundOnNext);
			this._onPropertyChanged = WeakDelegate.Create<BindingPart<TFrom, TTo>, object, System.ComponentModel.PropertyChangedEventArgs>(this, UnboundOnPropertyChanged);
		}

		/// <summary>
		/// the thing you use to listen for bindings on the thing ...
		/// </summary>
		public event System.Action<BindingValue<TTo>> NextBindingValue
		{
			add { this._nextBindingValue.Add(value); }
			remove { this._nextBindingValue.Remove(value); }
		}

		/// <summary>
		/// gets the latest value ...
		/// </summary>
		public BindingValue<TTo> LatestValue
		{
			// Recomputed from the stored source on each read rather than cached; before any OnNext
			// it is TargetNull.
			get { var previous = this._previous; return previous == null ? BindingValue<TTo>.TargetNull : this.GetValue(previous); }
		}

		public WeakDelegate<BindingValue<TFrom>> WeakOnNext
		{
			get { return this._onNext; }
		}

		public void OnNext(TFrom value)
		{
			this.OnNext(new BindingValue<TFrom>(value));
		}

		public void OnNext(BindingValue<TFrom> current)
		{
			if (current == null)
				return;

			if (this._previous != null)
			{
				// A source with the same state and the same object reference is ignored, so
				// subscribers are not notified twice and the handler is not attached twice.
				if (current.IsSameAs(this._previous))
					return;

				//remove old property changed handler
				this.TryRemovePropertyChangedHandler(this._previous);
				this._previous = null;
			}

			// Stored before raising, so a subscriber that reads LatestValue during the event
			// already sees the new source.
			this._previous = WrapPreviousValue(current);
			this.RaiseNextBindingValue(this.GetValue(current));

			//add new property change handler
			this.TryAddPropertyChangedHandler(current);
		}

		/// <summary>
		/// Null values become TargetNull, value types are kept as they are, and reference values
		/// are wrapped in WeakBindingValue so _previous does not keep the source object alive. An
		/// unexpected type is logged and yields null, which leaves _previous empty.
		/// </summary>
		private static BindingValue<TFrom> WrapPreviousValue(BindingValue<TFrom> current)
		{
			switch (current.Type)
			{
				case BindingValueType.TargetNull:
				case BindingValueType.Exception:
					return current;

				case BindingValueType.Value:
					if (current.Value == null)
						return BindingValue<TFrom>.TargetNull;
					return current.Value.GetType().IsValueType ? current : new WeakBindingValue<TFrom>(current.Value);

				default:
					{
						Logger.Error(string.Format("Unexpected '{0}' value '{1}'", typeof(TTo).Name, current.Type), null);
						return null;
					}
			}
		}

		private void OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			// Only the exact bound name counts; events for other names, including a null name, are
			// ignored.
			if (e.PropertyName != this._propertyName) return;

			this._dispatcher.BeginInvoke(() =>
			{
				// _previous is read when the dispatched action runs, so a source replaced or
				// disposed in the meantime is used or skipped accordingly.
				var previous = this._previous;
				if (previous == null || !previous.HasValue)
					return;
				this.RaiseNextBindingValue(this.GetValue(previous));
			});
		}

		private void RaiseNextBindingValue(BindingValue<TTo> value)
		{
			this._nextBindingValue.Invoke(value);
		}

		/// <summary>
		/// Exception states pass the same exception through. Example: with _typeCast set to string
		/// and a property value that is a boxed int, the result is TargetNull; with _notType set to
		/// Exception and a property value that is an ArgumentException, the result is also
		/// TargetNull.
		/// </summary>
		private BindingValue<TTo> GetValue(BindingValue<TFrom> value)
		{
			switch (value.Type)
			{
				case BindingValueType.TargetNull:
					return BindingValue<TTo>.TargetNull;

				case BindingValueType.Exception:
					return new BindingValue<TTo>(value.Exception);

				case BindingValueType.Value:
					{
						if (value.Value == null)
							return BindingValue<TTo>.TargetNull;

						try
						{
							var propertyValue = this._getPropertyValue(value.Value);
							if (propertyValue == null)
								return BindingValue<TTo>.TargetNull;
							if (_typeCast != null)
							{
								if (propertyValue.GetType() != _typeCast)
									return BindingValue<TTo>.TargetNull;
							}
							if (_notType != null)
							{
								if (_notType.IsAssignableFrom(propertyValue.GetType()))
									return BindingValue<TTo>.TargetNull;
							}

							return new BindingValue<TTo>(propertyValue);
						}
						catch (Exception ex)
						{
							Utility.Logger.Error("GetValue Failed.", ex);
							return new BindingValue<TTo>(ex);
						}
					}

				default:
					throw new System.NotSupportedException(string.Format("Non-supported {0}: '{1}'", typeof(BindingValueType).Name, value.Type));
			}
		}

		private void TryAddPropertyChangedHandler(BindingValue<TFrom> value)
		{
			var notifyPropertyChanged = this.GetNotifyPropertyChanged(value);
			if (notifyPropertyChanged != null)
			{
				// The same method group is used here and in the removal, so the two delegates
				// compare equal and -= detaches this handler.
				notifyPropertyChanged.PropertyChanged += this._onPropertyChanged.Invoke;
			}
		}

		private void TryRemovePropertyChangedHandler(BindingValue<TFrom> value)
		{
			var notifyPropertyChanged = this.GetNotifyPropertyChanged(value);
			if (notifyPropertyChanged != null)
			{
				notifyPropertyChanged.PropertyChanged -= this._onPropertyChanged.Invoke;
			}
		}

		private System.ComponentModel.INotifyPropertyChanged GetNotifyPropertyChanged(BindingValue<TFrom> value)
		{
			// Null unless a stored value is present and TFrom is a reference type; a value that
			// does not implement INotifyPropertyChanged also gives null.
			return (null == value || !value.HasValue || !this._isSourceReferenceType) ? null : value.Value as System.ComponentModel.INotifyPropertyChanged;
		}

		public void Dispose()
		{
			// Detaches from the current source and clears it; NextBindingValue subscribers remain
			// attached.
			this.TryRemovePropertyChangedHandler(this._previous);
			this._previous = null;
		}
	}
}
