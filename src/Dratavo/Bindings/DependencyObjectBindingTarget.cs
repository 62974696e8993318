namespace Dratavo.Bindings {
  using System;
  using System.Windows;

  /// <summary>
  /// An implementation of IBindingTarget that dumps bound values (from an IBindingSource)
  /// into a target dependency object. Like a control in a WPF or .NET style application.
  /// </summary>
  /// <typeparam name="T">The type of the value to bind</typeparam>
  public sealed class DependencyObjectBindingTarget<T> : IBindingTarget<T> {
    private readonly WeakReference _target;
    private readonly DependencyProperty _property;

    public DependencyObjectBindingTarget(DependencyObject target, DependencyProperty property) {
      if (target == null) { throw new ArgumentNullException("target"); }
      if (property == null) { throw new ArgumentNullException("property"); }

      _target = new WeakReference(target);
      _property = property;
    }

    public bool OnValueChanged(T value) {
      // The target is held weakly so a binding does not keep a closed or discarded element alive.
      DependencyObject target = _target.Target as DependencyObject;
      // Returning false reports that the target has been collected, so the caller can treat the
      // binding as dead.
      if (target == null) { return false; }
      // SetValue must run on the thread that owns the target element.
      target.SetValue(_property, value);
      return true;
    }

    public string DebugInfo {
      get { return string.Format("{0}.{1}", typeof(T).Name, _property.Name); }
    }
  } // class: DependencyObjectBindingTarget
} // namespace: Dratavo.Bindings
