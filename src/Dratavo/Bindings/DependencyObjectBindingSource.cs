/*
 * Wraps one dependency property of a DependencyObject as a binding source. The constructor checks
 * that the property type equals TTo and registers a value-changed handler through
 * DependencyPropertyDescriptor. Each change reads the current value and passes it to ValueChanged
 * subscribers through a WeakEventAction. The expression constructor resolves the property by name,
 * then throws if nothing is found. Dispose removes the handler the constructor added.
 */
namespace Dratavo.Bindings {
  using System;
  using System.ComponentModel;
  using System.Linq.Expressions;
  using System.Reflection;
  using System.Windows;

  /// <summary>
  /// Implementation of IBindingSource pushes any values out of a dependency object on its
  /// property changed events, usually used with WPF controls.
  /// </summary>
  /// <typeparam name="TFrom">The type of the source DependencyObject</typeparam>
  /// <typeparam name="TTo">The new type of the value of the property to bind from</typeparam>
  public sealed class DependencyObjectBindingSource<TFrom, TTo>
      : IBindingSource<TTo> where TFrom : DependencyObject {
    private readonly TFrom _source;
    private readonly DependencyProperty _property;
    private readonly WeakEventAction<TTo> _valueChanged = new WeakEventAction<TTo>();
    private readonly WeakDelegate<object, EventArgs>
        _onNextBindingValue;

    /// <param name="source">The source of the dependency object</param>
    /// <param name="property">An expression selecting the property, for instance w => w.Title</param>
    public DependencyObjectBindingSource(
        TFrom source,
        Expression<Func<TFrom, TTo>> property)
        : this(source, GetDependencyProperty(property)) {
    }

    #region Binding

    public event Action<TTo> ValueChanged {
      add { _valueChanged.Add(value); }
      remove { _valueChanged.Remove(value); }
    }

    public DependencyObjectBindingSource(TFrom source, DependencyProperty property) {
      if (source == null) { throw new ArgumentNullException("source"); }
      if (property == null) { throw new ArgumentNullException("property"); }
      // Exact type equality: a string property with TTo of object is rejected, so the cast in
      // LatestValue cannot fail on type.
      if (property.PropertyType != typeof(TTo)) {
        throw new ArgumentException(string.Format(
          "DepdendencyProperty '{0}' type did not match generic parameter type '{1}",
          property.PropertyType.FullName,
          typeof(TTo).FullName),
          "property");
      }

      _source = source;
      _property = property;
      // Kept in a field so Dispose can build an equal Invoke delegate (same target and method) and
      // so remove the handler.
      _onNextBindingValue = WeakDelegate.Create<object, EventArgs>(OnNextBindingValue);

      // The descriptor is looked up for the runtime type of the source, which may be more derived
      // than TFrom.
      DependencyPropertyDescriptor.FromProperty(
          property, _source.GetType()).AddValueChanged(_source, _onNextBindingValue.Invoke);
    }

    /// <summary>
    /// Reads the effective value at the moment of the call, not a cached copy from the last change.
    /// </summary>
    public TTo LatestValue { get { return (TTo)_source.GetValue(_property); } }

    private void OnNextBindingValue(object sender, EventArgs e) {
      RaiseValueChanged(LatestValue);
    }

    private void RaiseValueChanged(TTo value) {
      _valueChanged.Invoke(value);
    }

    private static DependencyProperty GetDependencyProperty(
        Expression<Func<TFrom, TTo>> property) {
      // Fetch the name of the target property
      string name = ExpressionUtility.GetPropertyName(property);

      // Get the DependencyProperty from the type
      DependencyProperty dp =
          ExpressionUtility2.FindDependencyProperty<TFrom>(name);
      // Null means no match under either name. For w => w.Title, FindDependencyProperty tries
      // TitleProperty first, then Title; a name already ending in Property skips the suffixed try.
      if (dp == null) {
        throw new ArgumentException(string.Format(
          "DepdendencyProperty could not be found on DependencyObject type '{0}' from "
          + "expression '{1}', checked for DependencyProperties with names '{2}' and "
          + "'{3}'.",
          typeof(TFrom).FullName,
          property.GetType().FullName,
          name,
          name + ExpressionUtility2.TypicalDependencyPropertySuffix), 
          "property");
      }
      return dp;
    } // method: GetDependencyProperty

    #endregion Binding

    #region Reflection

    public static DependencyProperty GetDependencyPropertyByName(
        DependencyObject dependencyObject,
        string dpName) {
      return GetDependencyPropertyByName(dependencyObject.GetType(), dpName);
    }

    public static DependencyProperty GetDependencyPropertyByName(
        Type dependencyObjectType,
        string dpName) {
      DependencyProperty property = null;

      // FlattenHierarchy lets public static fields declared on base classes be found.
      FieldInfo propertyField = dependencyObjectType.GetField(
          dpName, BindingFlags.Static | BindingFlags.Public | BindingFlags.FlattenHierarchy);

      if (propertyField != null) {
        // The as cast leaves null when a field of that name exists but does not hold a
        // DependencyProperty.
        property = propertyField.GetValue(null) as DependencyProperty;
      }

      return property;
    } // method: GetDependencyPropertyByName

    #endregion Reflection

    /// <summary>
    /// Until this runs, the descriptor keeps the handler registered on the source.
    /// </summary>
    public void Dispose() {
      DependencyPropertyDescriptor.FromProperty(
          _property, _source.GetType()).RemoveValueChanged(_source, _onNextBindingValue.Invoke);
    }

    public string DebugInfo {
      // Uses the generic TFrom name, not the runtime type of the source.
      get { return string.Format("{0}.{1}", typeof(TFrom).Name, _property.Name); }
    }
  } // class: DependencyObjectBindingSource
} // namespace: Dratavo.Bindings
