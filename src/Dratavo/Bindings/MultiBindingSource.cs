using System;
using System.Diagnostics;
using System.Text;
using Dratavo.Logging;

namespace Dratavo.Bindings
{
    /// <summary>
    /// Contains extensions and overloads that can be used to quickly create <see cref="MultiBindingSource{TFrom,TFrom1,TTo}"/> instances.
    /// </summary>
    public static class MultiBindingSource
    {
        /// <summary>
        /// Creates a two-way <see cref="MultiBindingSource{TFrom0,TFrom1,TTo}"/> with the specified converter that can be used to convert values.
        /// </summary>
        public static MultiBindingSource<TFrom, TFrom1, TTo> Create<TFrom, TFrom1, TTo>(IBindingSource<TFrom> source0, IBindingSource<TFrom1> source1, IConverter<TFrom, TFrom1, TTo> converter)
        {
            return new MultiBindingSource<TFrom, TFrom1, TTo>(source0, source1, converter);
        }

        /// <summary>
        /// Creates a 3-way <see cref="MultiBindingSource{TFrom0,TFrom1,TFrom2,TTo}"/> with the specified converter that can be used to convert values.
        /// </summary>
        public static MultiBindingSource<TFrom, TFrom1, TFrom2, TTo> Create<TFrom, TFrom1, TFrom2, TTo>(IBindingSource<TFrom> source0, IBindingSource<TFrom1> source1, IBindingSource<TFrom2> source2, IConverter<TFrom, TFrom1, TFrom2, TTo> converter)
        {
            return new MultiBindingSource<TFrom, TFrom1, TFrom2, TTo>(source0, source1, source2, converter);
        }

        /// <summary>
        /// Creates a 4-way <see cref="MultiBindingSource{TFrom0,TFrom1,TFrom2,TFrom3,TTo}"/> with the specified converter that can be used to convert values.
        /// </summary>
        public static MultiBindingSource<TFrom, TFrom1, TFrom2, TFrom3, TTo> Create<TFrom, TFrom1, TFrom2, TFrom3, TTo>(IBindingSource<TFrom> source0, IBindingSource<TFrom1> source1, IBindingSource<TFrom2> source2, IBindingSource<TFrom3> source3, IConverter<TFrom, TFrom1, TFrom2, TFrom3, TTo> converter)
        {
            return new MultiBindingSource<TFrom, TFrom1, TFrom2, TFrom3, TTo>(source0, source1, source2, source3, converter);
        }

        /// <summary>
        /// Creates a 5-way <see cref="MultiBindingSource{TFrom0,TFrom1,TFrom2,TFrom3,TFrom4,TTo}"/> with the specified converter that can be used to convert values.
        /// </summary>
        public static MultiBindingSource<TFrom, TFrom1, TFrom2, TFrom3, TFrom4, TTo> Create<TFrom, TFrom1, TFrom2, TFrom3, TFrom4, TTo>(IBindingSource<TFrom> source0, IBindingSource<TFrom1> source1, IBindingSource<TFrom2> source2, IBindingSource<TFrom3> source3, IBindingSource<TFrom4> source4, IConverter<TFrom, TFrom1, TFrom2, TFrom3, TFrom4, TTo> converter)
        {
            return new MultiBindingSource<TFrom, TFrom1, TFrom2, TFrom3, TFrom4, TTo>(source0, source1, source2, source3, source4, converter);
        }

        /// <summary>
        /// Creates a 6-way <see cref="MultiBindingSource{TFrom0,TFrom1,TFrom2,TFrom3,TFrom4,TFrom5,TTo}"/> with the specified converter that can be used to convert values.
        /// </summary>
        public static MultiBindingSource<TFrom, TFrom1, TFrom2, TFrom3, TFrom4, TFrom5, TTo> Create<TFrom, TFrom1, TFrom2, TFrom3, TFrom4, TFrom5, TTo>(IBindingSource<TFrom> source0, IBindingSource<TFrom1> source1, IBindingSource<TFrom2> source2, IBindingSource<TFrom3> source3, IBindingSource<TFrom4> source4, IBindingSource<TFrom5> source5, IConverter<TFrom, TFrom1, TFrom2, TFrom3, TFrom4, TFrom5, TTo> converter)
        {
            return new MultiBindingSource<TFrom, TFrom1, TFrom2, TFrom3, TFrom4, TFrom5, TTo>(source0, source1, source2, source3, source4, source5, converter);
        }

        /// <summary>
        /// Creates a two-way <see cref="MultiBindingSource{TFrom0,TFrom1,TTo}"/> with a <see cref="AnonymousConverter{TFrom0,TFrom1,TTo}"/> that can be used to convert values.
        /// </summary>
        public static MultiBindingSource<TFrom, TFrom1, TTo> Create<TFrom, TFrom1, TTo>(IBindingSource<TFrom> source0, IBindingSource<TFrom1> source1, Func<TFrom, TFrom1, TTo> convert)
        {
            // The delegate is wrapped in an AnonymousConverter so the same class serves both
            // overload families.
            return new MultiBindingSource<TFrom, TFrom1, TTo>(source0, source1, new AnonymousConverter<TFrom, TFrom1, TTo>(convert));
        }

        /// <summary>
        /// Creates a 3-way <see cref="MultiBindingSource{TFrom0,TFrom1,TFrom2,TTo}"/> with a <see cref="AnonymousConverter{TFrom0,TFrom1,TFrom2,TTo}"/> that can be used to convert values.
        /// </summary>
        public static MultiBindingSource<TFrom, TFrom1, TFrom2, TTo> Create<TFrom, TFrom1, TFrom2, TTo>(IBindingSource<TFrom> source0, IBindingSource<TFrom1> source1, IBindingSource<TFrom2> source2, Func<TFrom, TFrom1, TFrom2, TTo> convert)
        {
            return new MultiBindingSource<TFrom, TFrom1, TFrom2, TTo>(source0, source1, source2, new AnonymousConverter<TFrom, TFrom1, TFrom2, TTo>(convert));
        }

        /// <summary>
        /// Creates a 4-way <see cref="MultiBindingSource{TFrom0,TFrom1,TFrom2,TFrom3,TTo}"/> with a <see cref="AnonymousConverter{TFrom0,TFrom1,TFrom2,TFrom3,TTo}"/> that can be used to convert values.
        /// </summary>
        public static MultiBindingSource<TFrom, TFrom1, TFrom2, TFrom3, TTo> Create<TFrom, TFrom1, TFrom2, TFrom3, TTo>(IBindingSource<TFrom> source0, IBindingSource<TFrom1> source1, IBindingSource<TFrom2> source2, IBindingSource<TFrom3> source3, Func<TFrom, TFrom1, TFrom2, TFrom3, TTo> convert)
        {
            return new MultiBindingSource<TFrom, TFrom1, TFrom2, TFrom3, TTo>(source0, source1, source2, source3, new AnonymousConverter<TFrom, TFrom1, TFrom2, TFrom3, TTo>(convert));
        }

        /// <summary>
        /// Creates a 5-way <see cref="MultiBindingSource{TFrom0,TFrom1,TFrom2,TFrom3,TFrom4,TTo}"/> with a <see cref="AnonymousConverter{TFrom0,TFrom1,TFrom2,TFrom3,TFrom4,TTo}"/> that can be used to convert values.
        /// </summary>
        public static MultiBindingSource<TFrom, TFrom1, TFrom2, TFrom3, TFrom4, TTo> Create<TFrom, TFrom1, TFrom2, TFrom3, TFrom4, TTo>(IBindingSource<TFrom> source0, IBindingSource<TFrom1> source1, IBindingSource<TFrom2> source2, IBindingSource<TFrom3> source3, IBindingSource<TFrom4> source4, Func<TFrom, TFrom1, TFrom2, TFrom3, TFrom4, TTo> convert)
        {
            return new MultiBindingSource<TFrom, TFrom1, TFrom2, TFrom3, TFrom4, TTo>(source0, source1, source2, source3, source4, new AnonymousConverter<TFrom, TFrom1, TFrom2, TFrom3, TFrom4, TTo>(convert));
        }

        /// <summary>
        /// Creates a 6-way <see cref="MultiBindingSource{TFrom0,TFrom1,TFrom2,TFrom3,TFrom4,TFrom5,TTo}"/> with a <see cref="AnonymousConverter{TFrom0,TFrom1,TFrom2,TFrom3,TFrom4,TFrom5,TTo}"/> that can be used to convert values.
        /// </summary>
        public static MultiBindingSource<TFrom, TFrom1, TFrom2, TFrom3, TFrom4, TFrom5, TTo> Create<TFrom, TFrom1, TFrom2, TFrom3, TFrom4, TFrom5, TTo>(IBindingSource<TFrom> source0, IBindingSource<TFrom1> source1, IBindingSource<TFrom2> source2, IBindingSource<TFrom3> source3, IBindingSource<TFrom4> source4, IBindingSource<TFrom5> source5, Func<TFrom, TFrom1, TFrom2, TFrom3, TFrom4, TFrom5, TTo> convert)
        {
            // The delegate is wrapped in an AnonymousConverter; null checks on the sources happen
            // in the constructor.
            return new MultiBindingSource<TFrom, TFrom1, TFrom2, TFrom3, TFrom4, TFrom5, TTo>(source0, source1, source2, source3, source4, source5, new AnonymousConverter<TFrom, TFrom1, TFrom2, TFrom3, TFrom4, TFrom5, TTo>(convert));
        }
    }

    /// <summary>
    /// Represents an <see cref="IBindingSource{TTo}"/> that has multiple inputs.
    /// </summary>
    [DebuggerDisplay("{DebugInfo}")]
    public class MultiBindingSource<TFrom, TFrom1, TFrom2, TFrom3, TFrom4, TFrom5, TTo> : IBindingSource<TTo>, IBindingSourceBase<TTo>
    {
        #region Fields

        /// <summary>
        /// Captured once in the constructor, so every recompute of this instance runs on the same
        /// dispatcher even if the default changes later.
        /// </summary>
        private readonly IBindingDispatcher _dispatcher;

        #endregion

        #region Ctors

        /// <summary>
        /// Initializes a new instance of  <see cref="MultiBindingSource{TFrom0,TFrom1, TFrom2, TFrom3, TFrom4,TFrom5, TTo}"/>.
        /// </summary>
        public MultiBindingSource(
            IBindingSource<TFrom> source0,
            IBindingSource<TFrom1> source1,
            IBindingSource<TFrom2> source2,
            IBindingSource<TFrom3> source3,
            IBindingSource<TFrom4> source4,
            IBindingSource<TFrom5> source5,
            IConverter<TFrom, TFrom1, TFrom2, TFrom3, TFrom4, TFrom5, TTo> converter)
        {
            // All arguments are checked before anything is assigned or subscribed, so a throw
            // leaves no handler attached to any source.
            if (source0 == null)
            {
                throw new ArgumentNullException("source0");
            }
            if (source1 == null)
            {
                throw new ArgumentNullException("source1");
            }
            if (source2 == null)
            {
                throw new ArgumentNullException("source2");
            }
            if (source3 == null)
            {
                throw new ArgumentNullException("source3");
            }
            if (source4 == null)
            {
                throw new ArgumentNullException("source4");
            }
            if (source5 == null)
            {
                throw new ArgumentNullException("source5");
            }
            if (converter == null)
            {
                throw new ArgumentNullException("converter");
            }

            // Sources and converter are stored before the subscriptions below, so a handler that
            // fires at once always finds every source and the converter set.
            this.Source0 = source0;
            this.Source1 = source1;
            this.Source2 = source2;
            this.Source3 = source3;
            this.Source4 = source4;
            this.Source5 = source5;
            this.Converter = converter;
            // Every recompute is queued to or run on this dispatcher, so the converter and the
            // subscribers of ValueChanged are called on it rather than on the thread that raised
            // the source event.
            this._dispatcher = BindingManager.Instance.DefaultBindingDispatcher;

            // Each source gets its own handler so the value carried by its event can be passed to
            // the converter in the right position.
            this.Source0.ValueChanged += this.DispatchOnValueChanged0;
            this.Source1.ValueChanged += this.DispatchOnValueChanged1;
            this.Source2.ValueChanged += this.DispatchOnValueChanged2;
            this.Source3.ValueChanged += this.DispatchOnValueChanged3;
            this.Source4.ValueChanged += this.DispatchOnValueChanged4;
            this.Source5.ValueChanged += this.DispatchOnValueChanged5;
        }

        #endregion

        #region Properties

        /// <summary>
        /// The first source of our <see cref="MultiBindingSource{TFrom0,TFrom1, TFrom2,TFrom3,TFrom4,TFrom5,TTo}"/> instance.
        /// </summary>
        public IBindingSource<TFrom> Source0 { get; private set; }

        /// <summary>
        /// The second source of our <see cref="MultiBindingSource{TFrom0,TFrom1,TFrom2,TFrom3,TFrom4,TFrom5,TTo}"/> instance.
        /// </summary>
        public IBindingSource<TFrom1> Source1 { get; private set; }

        /// <summary>
        /// The third source of our <see cref="MultiBindingSource{TFrom0,TFrom1,TFrom2,TFrom3,TFrom4,TFrom5,TTo}"/> instance.
        /// </summary>
        public IBindingSource<TFrom2> Source2 { get; private set; }

        /// <summary>
        /// The four source of our <see cref="MultiBindingSource{TFrom0,TFrom1,TFrom2,TFrom3,TFrom4,TFrom5,TTo}"/> instance.
        /// </summary>
        public IBindingSource<TFrom3> Source3 { get; private set; }

        /// <summary>
        /// The fifth source of our <see cref="MultiBindingSource{TFrom0,TFrom1,TFrom2,TFrom3,TFrom4,TFrom5,TTo}"/> instance.
        /// </summary>
        public IBindingSource<TFrom4> Source4 { get; private set; }

        /// <summary>
        /// The sixth source of our <see cref="MultiBindingSource{TFrom0,TFrom1,TFrom2,TFrom3,TFrom4,TFrom5,TTo}"/> instance.
        /// </summary>
        public IBindingSource<TFrom5> Source5 { get; private set; }

        /// <summary>
        /// The converter that will be used to convert values.
        /// </summary>
        public IConverter<TFrom, TFrom1, TFrom2, TFrom3, TFrom4, TFrom5, TTo> Converter { get; private set; }

        /// <summary>
        /// Returns the latest value of this binding source.
        /// </summary>
        /// <returns>The latest value of this binding source.</returns>
        public TTo LatestValue
        {
            // The source values are read on the calling thread, then converted synchronously on
            // the dispatcher; the caller waits for the result. A converter failure yields
            // default(TTo) here as well.
            get { return this.DispatchTryConvert(this.Source0.LatestValue, this.Source1.LatestValue, this.Source2.LatestValue, this.Source3.LatestValue, this.Source4.LatestValue, this.Source5.LatestValue); }
        }

        #endregion

        #region Events

        /// <summary>
        /// <see cref="IBindingSource{TTo}"/>.
        /// </summary>
        public event Action<TTo> ValueChanged;

        #endregion

        #region Event handlers

        /// <summary>
        /// Dispatches the event handler.
        /// </summary>
        private void DispatchOnValueChanged0(TFrom bindingValue)
        {
            // The value is captured in the closure, so the queued recompute uses the value this
            // event carried even if Source0 changes again before it runs. The caller returns
            // before the conversion happens.
            this._dispatcher.BeginInvoke(() => this.OnValueChanged0(bindingValue));
        }

        /// <summary>
        /// A handler for <see cref="IBindingSource{TFrom}.ValueChanged"/>.
        /// </summary>
        private void OnValueChanged0(TFrom bindingValue)
        {
            // Only the changed input uses the event's value; the other five are read from their
            // sources when the queued work runs, not when the event was raised.
            var value = this.TryConvert(bindingValue, this.Source1.LatestValue, this.Source2.LatestValue, this.Source3.LatestValue, this.Source4.LatestValue, this.Source5.LatestValue);
            this.RaiseValueChanged(value);
        }

        /// <summary>
        /// Dispatches the event handler.
        /// </summary>
        private void DispatchOnValueChanged1(TFrom1 bindingValue)
        {
            // Queued rather than run inline, so the raising thread never waits on the converter or
            // on subscribers.
            this._dispatcher.BeginInvoke(() => this.OnValueChanged1(bindingValue));
        }

        /// <summary>
        /// A handler for <see cref="IBindingSource{TFrom1}.ValueChanged"/>.
        /// </summary>
        private void OnValueChanged1(TFrom1 bindingValue)
        {
            // Source1 takes the event's value; the others are read fresh when this runs on the
            // dispatcher.
            var value = this.TryConvert(this.Source0.LatestValue, bindingValue, this.Source2.LatestValue, this.Source3.LatestValue, this.Source4.LatestValue, this.Source5.LatestValue);
            this.RaiseValueChanged(value);
        }

        /// <summary>
        /// Dispatches the event handler.
        /// </summary>
        private void DispatchOnValueChanged2(TFrom2 bindingValue)
        {
            this._dispatcher.BeginInvoke(() => this.OnValueChanged2(bindingValue));
        }

        /// <summary>
        /// A handler for <see cref="IBindingSource{TFrom2}.ValueChanged"/>.
        /// </summary>
        private void OnValueChanged2(TFrom2 bindingValue)
        {
            // Source2 takes the event's value; the others are read fresh when this runs on the
            // dispatcher.
            var value = this.TryConvert(this.Source0.LatestValue, this.Source1.LatestValue, bindingValue, this.Source3.LatestValue, this.Source4.LatestValue, this.Source5.LatestValue);
            this.RaiseValueChanged(value);
        }

        /// <summary>
        /// Dispatches the event handler.
        /// </summary>
        private void DispatchOnValueChanged3(TFrom3 bindingValue)
        {
            this._dispatcher.BeginInvoke(() => this.OnValueChanged3(bindingValue));
        }

        /// <summary>
        /// A handler for <see cref="IBindingSource{TFrom3}.ValueChanged"/>.
        /// </summary>
        private void OnValueChanged3(TFrom3 bindingValue)
        {
            // Source3 takes the event's value; the others are read fresh when this runs on the
            // dispatcher.
            var value = this.TryConvert(this.Source0.LatestValue, this.Source1.LatestValue, this.Source2.LatestValue, bindingValue, this.Source4.LatestValue, this.Source5.LatestValue);
            this.RaiseValueChanged(value);
        }

        /// <summary>
        /// Dispatches the event handler.
        /// </summary>
        private void DispatchOnValueChanged4(TFrom4 bindingValue)
        {
            this._dispatcher.BeginInvoke(() => this.OnValueChanged4(bindingValue));
        }

        /// <summary>
        /// A handler for <see cref="IBindingSource{TFrom4}.ValueChanged"/>.
        /// </summary>
        private void OnValueChanged4(TFrom4 bindingValue)
        {
            // Source4 takes the event's value; the others are read fresh when this runs on the
            // dispatcher.
            var value = this.TryConvert(this.Source0.LatestValue, this.Source1.LatestValue, this.Source2.LatestValue, this.Source3.LatestValue, bindingValue, this.Source5.LatestValue);
            this.RaiseValueChanged(value);
        }

        /// <summary>
        /// Dispatches the event handler.
        /// </summary>
        private void DispatchOnValueChanged5(TFrom5 bindingValue)
        {
            this._dispatcher.BeginInvoke(() => this.OnValueChanged5(bindingValue));
        }

        /// <summary>
        /// A handler for <see cref="IBindingSource{TFrom5}.ValueChanged"/>.
        /// </summary>
        private void OnValueChanged5(TFrom5 bindingValue)
        {
            // Source5 takes the event's value; the others are read fresh when this runs on the
            // dispatcher.
            var value = this.TryConvert(this.Source0.LatestValue, this.Source1.LatestValue, this.Source2.LatestValue, this.Source3.LatestValue, this.Source4.LatestValue, bindingValue);
            this.RaiseValueChanged(value);
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Raises the <see cref="ValueChanged"/> event.
        /// </summary>
        private void RaiseValueChanged(TTo value)
        {
            // Copying the delegate first means a subscriber removed on another thread between the
            // null check and the call cannot cause a null reference.
            var handler = this.ValueChanged;
            if (handler != null)
            {
                // Subscribers are called on every recompute, including when the result equals the
                // previous one or is default(TTo) after a failed conversion.
                handler(value);
            }
        }

        /// <summary>
        /// Invokes <see cref="TryConvert"/> on the binding dispatcher.
        /// </summary>
        private TTo DispatchTryConvert(TFrom value0, TFrom1 value1, TFrom2 value2, TFrom3 value3, TFrom4 value4, TFrom5 value5)
        {
            // Invoke blocks until the conversion has run on the dispatcher and returns its result.
            return this._dispatcher.Invoke(() => this.TryConvert(value0, value1, value2, value3, value4, value5));
        }

        /// <summary>
        /// Attempts to convert the specified values and will log any exception that might occur.
        /// </summary>
        private TTo TryConvert(TFrom value0, TFrom1 value1, TFrom2 value2, TFrom3 value3, TFrom4 value4, TFrom5 value5)
        {
            // Any exception from the converter is caught, so one bad input never stops later
            // recomputes or escapes into the dispatcher.
            try
            {
                return this.Converter.Convert(value0, value1, value2, value3, value4, value5);
            }
            catch (Exception ex)
            {
                Utility.Logger.Error("Failed TryConvert.", ex);
                // Subscribers cannot tell this default from a real converted value; for reference
                // types it is null.
                return default(TTo);
            }
        }

        #endregion

        #region IBindingSource<TTo> Members

        /// <summary>
        /// <see cref="IDisposable"/>.
        /// </summary>
        public void Dispose()
        {
            // Unsubscribes in the reverse order of the constructor's subscriptions, using the same
            // method groups so each removal matches the handler added.
            this.Source5.ValueChanged -= this.DispatchOnValueChanged5;
            this.Source4.ValueChanged -= this.DispatchOnValueChanged4;
            this.Source3.ValueChanged -= this.DispatchOnValueChanged3;
            this.Source2.ValueChanged -= this.DispatchOnValueChanged2;
            this.Source1.ValueChanged -= this.DispatchOnValueChanged1;
            this.Source0.ValueChanged -= this.DispatchOnValueChanged0;
        }

        #endregion

        #region IBindingSourceBase<TTo> Members

        /// <summary>
        /// Shown through DebuggerDisplay. For two string sources it yields the header line, one
        /// tab-indented line per source with that source's own DebugInfo, and a last line such as
        /// "-&gt;[String]" naming the result type.
        /// </summary>
        public string DebugInfo
        {
            get
            {
                var sb = new StringBuilder();
                sb.AppendLine("MultiBinding - ");
                sb.Append("\t Source0-");
                sb.AppendLine(this.Source0.DebugInfo);
                sb.Append("\t Source1-");
                sb.AppendLine(this.Source1.DebugInfo);
                sb.Append("\t Source2-");
                sb.AppendLine(this.Source2.DebugInfo);
                sb.Append("\t Source3-");
                sb.AppendLine(this.Source3.DebugInfo);
                sb.Append("\t Source4-");
                sb.AppendLine(this.Source4.DebugInfo);
                sb.Append("\t Source5-");
                sb.AppendLine(this.Source5.DebugInfo);
                // The result type is given by its short name only, without namespace or generic
                // arguments.
                sb.AppendFormat("\t ->[{0}]", typeof(TTo).Name);
                return sb.ToString();
            }
        }

        #endregion
    }

    /// <summary>
    /// Represents an <see cref="IBindingSource{TTo}"/> that has multiple inputs.
    /// </summary>
    [DebuggerDisplay("{DebugInfo}")]
    public class MultiBindingSource<TFrom, TFrom1, TFrom2, TFrom3, TFrom4, TTo> : IBindingSource<TTo>, IBindingSourceBase<TTo>
    {
        #region Fields

        /// <summary>
        /// Captured once in the constructor, so every recompute of this instance runs on the same
        /// dispatcher even if the default changes later.
        /// </summary>
        private readonly IBindingDispatcher _dispatcher;

        #endregion

        #region Ctors

        /// <summary>
        /// Initializes a new instance of  <see cref="MultiBindingSource{TFrom0,TFrom1, TFrom2, TFrom3, TFrom4, TTo}"/>.
        /// </summary>
        public MultiBindingSource(
            IBindingSource<TFrom> source0,
            IBindingSource<TFrom1> source1,
            IBindingSource<TFrom2> source2,
            IBindingSource<TFrom3> source3,
            IBindingSource<TFrom4> source4,
            IConverter<TFrom, TFrom1, TFrom2, TFrom3, TFrom4, TTo> converter)
        {
            // All arguments are checked before anything is assigned or subscribed, so a throw
            // leaves no handler attached to any source.
            if (source0 == null)
            {
                throw new ArgumentNullException("source0");
            }
            if (source1 == null)
            {
                throw new ArgumentNullException("source1");
            }
            if (source2 == null)
            {
                throw new ArgumentNullException("source2");
            }
            if (source3 == null)
            {
                throw new ArgumentNullException("source3");
            }
            if (source4 == null)
            {
                throw new ArgumentNullException("source4");
            }
            if (converter == null)
            {
                throw new ArgumentNullException("converter");
            }

            // Sources and converter are stored before the subscriptions below, so a handler that
            // fires at once always finds every source and the converter set.
            this.Source0 = source0;
            this.Source1 = source1;
            this.Source2 = source2;
            this.Source3 = source3;
            this.Source4 = source4;
            this.Converter = converter;
            // Every recompute is queued to or run on this dispatcher, so the converter and the
            // subscribers of ValueChanged are called on it.
            this._dispatcher = BindingManager.Instance.DefaultBindingDispatcher;

            // Each source gets its own handler so the value carried by its event can be passed to
            // the converter in the right position.
            this.Source0.ValueChanged += this.DispatchOnValueChanged0;
            this.Source1.ValueChanged += this.DispatchOnValueChanged1;
            this.Source2.ValueChanged += this.DispatchOnValueChanged2;
            this.Source3.ValueChanged += this.DispatchOnValueChanged3;
            this.Source4.ValueChanged += this.DispatchOnValueChanged4;
        }

        #endregion

        #region Properties

        /// <summary>
        /// The first source of our <see cref="MultiBindingSource{TFrom0,TFrom1,TFrom2,TFrom3,TFrom4,TTo}"/> instance.
        /// </summary>
        public IBindingSource<TFrom> Source0 { get; private set; }

        /// <summary>
        /// The second source of our <see cref="MultiBindingSource{TFrom0,TFrom1,TFrom2,TFrom3,TFrom4,TTo}"/> instance.
        /// </summary>
        public IBindingSource<TFrom1> Source1 { get; private set; }

        /// <summary>
        /// The third source of our <see cref="MultiBindingSource{TFrom0,TFrom1,TFrom2,TFrom3,TFrom4,TTo}"/> instance.
        /// </summary>
        public IBindingSource<TFrom2> Source2 { get; private set; }

        /// <summary>
        /// The four source of our <see cref="MultiBindingSource{TFrom0,TFrom1,TFrom2,TFrom3,TFrom4,TTo}"/> instance.
        /// </summary>
        public IBindingSource<TFrom3> Source3 { get; private set; }

        /// <summary>
        /// The fifth source of our <see cref="MultiBindingSource{TFrom0,TFrom1,TFrom2,TFrom3,TFrom4,TTo}"/> instance.
        /// </summary>
        public IBindingSource<TFrom4> Source4 { get; private set; }

        /// <summary>
        /// The converter that will be used to convert values.
        /// </summary>
        public IConverter<TFrom, TFrom1, TFrom2, TFrom3, TFrom4, TTo> Converter { get; private set; }

        /// <summary>
        /// Returns the latest value of this binding source.
        /// </summary>
        /// <returns>The latest value of this binding source.</returns>
        public TTo LatestValue
        {
            // The source values are read on the calling thread, then converted synchronously on
            // the dispatcher; the caller waits for the result. A converter failure yields
            // default(TTo) here as well.
            get { return this.DispatchTryConvert(this.Source0.LatestValue, this.Source1.LatestValue, this.Source2.LatestValue, this.Source3.LatestValue, this.Source4.LatestValue); }
        }

        #endregion

        #region Events

        /// <summary>
        /// <see cref="IBindingSource{TTo}"/>.
        /// </summary>
        public event Action<TTo> ValueChanged;

        #endregion

        #region Event handlers

        /// <summary>
        /// Dispatches the event handler.
        /// </summary>
        private void DispatchOnValueChanged0(TFrom bindingValue)
        {
            // The value is captured in the closure, so the queued recompute uses the value this
            // event carried even if Source0 changes again before it runs.
            this._dispatcher.BeginInvoke(() => this.OnValueChanged0(bindingValue));
        }

        /// <summary>
        /// A handler for <see cref="IBindingSource{TFrom}.ValueChanged"/>.
        /// </summary>
        private void OnValueChanged0(TFrom bindingValue)
        {
            // Only the changed input uses the event's value; the other four are read from their
            // sources when the queued work runs, not when the event was raised.
            var value = this.TryConvert(bindingValue, this.Source1.LatestValue, this.Source2.LatestValue, this.Source3.LatestValue, this.Source4.LatestValue);
            this.RaiseValueChanged(value);
        }

        /// <summary>
        /// Dispatches the event handler.
        /// </summary>
        private void DispatchOnValueChanged1(TFrom1 bindingValue)
        {
            this._dispatcher.BeginInvoke(() => this.OnValueChanged1(bindingValue));
        }

        /// <summary>
        /// A handler for <see cref="IBindingSource{TFrom1}.ValueChanged"/>.
        /// </summary>
        private void OnValueChanged1(TFrom1 bindingValue)
        {
            // Source1 takes the event's value; the others are read fresh when this runs on the
            // dispatcher.
            var value = this.TryConvert(this.Source0.LatestValue, bindingValue, this.Source2.LatestValue, this.Source3.LatestValue, this.Source4.LatestValue);
            this.RaiseValueChanged(value);
        }

        /// <summary>
        /// Dispatches the event handler.
        /// </summary>
        private void DispatchOnValueChanged2(TFrom2 bindingValue)
        {
            this._dispatcher.BeginInvoke(() => this.OnValueChanged2(bindingValue));
        }

        /// <summary>
        /// A handler for <see cref="IBindingSource{TFrom2}.ValueChanged"/>.
        /// </summary>
        private void OnValueChanged2(TFrom2 bindingValue)
        {
            // Source2 takes the event's value; the others are read fresh when this runs on the
            // dispatcher.
            var value = this.TryConvert(this.Source0.LatestValue, this.Source1.LatestValue, bindingValue, this.Source3.LatestValue, this.Source4.LatestValue);
            this.RaiseValueChanged(value);
        }

        /// <summary>
        /// Dispatches the event handler.
        /// </summary>
        private void DispatchOnValueChanged3(TFrom3 bindingValue)
        {
            this._dispatcher.BeginInvoke(() => this.OnValueChanged3(bindingValue));
        }

        /// <summary>
        /// A handler for <see cref="IBindingSource{TFrom3}.ValueChanged"/>.
        /// </summary>
        private void OnValueChanged3(TFrom3 bindingValue)
        {
            // Source3 takes the event's value; the others are read fresh when this runs on the
            // dispatcher.
            var value = this.TryConvert(this.Source0.LatestValue, this.Source1.LatestValue, this.Source2.LatestValue, bindingValue, this.Source4.LatestValue);
            this.RaiseValueChanged(value);
        }

        /// <summary>
        /// Dispatches the event handler.
        /// </summary>
        private void DispatchOnValueChanged4(TFrom4 bindingValue)
        {
            this._dispatcher.BeginInvoke(() => this.OnValueChanged4(bindingValue));
        }

        /// <summary>
        /// A handler for <see cref="IBindingSource{TFrom4}.ValueChanged"/>.
        /// </summary>
        private void OnValueChanged4(TFrom4 bindingValue)
        {
            // Source4 takes the event's value; the others are read fresh when this runs on the
            // dispatcher.
            var value = this.TryConvert(this.Source0.LatestValue, this.Source1.LatestValue, this.Source2.LatestValue, this.Source3.LatestValue, bindingValue);
            this.RaiseValueChanged(value);
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Raises the <see cref="ValueChanged"/> event.
        /// </summary>
        private void RaiseValueChanged(TTo value)
        {
            // Copying the delegate first means a subscriber removed on another thread between the
            // null check and the call cannot cause a null reference.
            var handler = this.ValueChanged;
            if (handler != null)
            {
                // Subscribers are called on every recompute, including when the result is
                // unchanged or is default(TTo) after a failed conversion.
                handler(value);
            }
        }

        /// <summary>
        /// Invokes <see cref="TryConvert"/> on the binding dispatcher.
        /// </summary>
        private TTo DispatchTryConvert(TFrom value0, TFrom1 value1, TFrom2 value2, TFrom3 value3, TFrom4 value4)
        {
            // Invoke blocks until the conversion has run on the dispatcher and returns its result.
            return this._dispatcher.Invoke(() => this.TryConvert(value0, value1, value2, value3, value4));
        }

        /// <summary>
        /// Attempts to convert the specified values and will log any exception that might occur.
        /// </summary>
        private TTo TryConvert(TFrom value0, TFrom1 value1, TFrom2 value2, TFrom3 value3, TFrom4 value4)
        {
            // Any exception from the converter is caught, so one bad input never stops later
            // recomputes or escapes into the dispatcher.
            try
            {
                return this.Converter.Convert(value0, value1, value2, value3, value4);
            }
            catch (Exception ex)
            {
                Utility.Logger.Error("Failed TryConvert.", ex);
                // Subscribers cannot tell this default from a real converted value; for reference
                // types it is null.
                return default(TTo);
            }
        }

        #endregion

        #region IBindingSource<TTo> Members

        /// <summary>
        /// <see cref="IDisposable"/>.
        /// </summary>
        public void Dispose()
        {
            // Unsubscribes in the reverse order of the constructor's subscriptions, using the same
            // method groups so each removal matches the handler added.
            this.Source4.ValueChanged -= this.DispatchOnValueChanged4;
            this.Source3.ValueChanged -= this.DispatchOnValueChanged3;
            this.Source2.ValueChanged -= this.DispatchOnValueChanged2;
            this.Source1.ValueChanged -= this.DispatchOnValueChanged1;
            this.Source0.ValueChanged -= this.DispatchOnValueChanged0;
        }

        #endregion

        #region IBindingSourceBase<TTo> Members

        /// <summary>
        /// Shown through DebuggerDisplay: a header line, one tab-indented line per source with its
        /// own DebugInfo, and a last line naming the result type.
        /// </summary>
        public string DebugInfo
        {
            get
            {
                var sb = new StringBuilder();
                sb.AppendLine("MultiBinding - ");
                sb.Append("\t Source0-");
                sb.AppendLine(this.Source0.DebugInfo);
                sb.Append("\t Source1-");
                sb.AppendLine(this.Source1.DebugInfo);
                sb.Append("\t Source2-");
                sb.AppendLine(this.Source2.DebugInfo);
                sb.Append("\t Source3-");
                sb.AppendLine(this.Source3.DebugInfo);
                sb.Append("\t Source4-");
                sb.AppendLine(this.Source4.DebugInfo);
                // The result type is given by its short name only, without namespace or generic
                // arguments.
                sb.AppendFormat("\t ->[{0}]", typeof(TTo).Name);
                return sb.ToString();
            }
        }

        #endregion
    }
}
