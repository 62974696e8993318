namespace Dratavo.Bindings {
  using System;
  using System.Linq.Expressions;
  using System.Reflection;
  using System.Windows;

  /// <summary>
  /// Extends functionality of ExpressionUtility with WPF helpers.
  /// </summary>
  public static class ExpressionUtility2 {
    public const string TypicalDependencyPropertySuffix = "Property";

    #region DependencyProperties

    /// <summary>
    /// Tries to find the corresponding DependencyProperty using the passed name.
    /// </summary>
    /// <typeparam name="T">The type of the dependency object with the dependency property</typeparam>
    /// <param name="dependencyObject">The instance of the object holding the dependency property</param>
    /// <param name="name">The name of the expected dependency property</param>
    /// <returns>A reference to the found dependency property or null on failure</returns>
    public static DependencyProperty FindDependencyProperty<T>(
        T dependencyObject,
        string name) {
      // Uses the static type T, not the runtime type of the instance, so a property declared only
      // on a derived type is not found when T is a base type.
      return FindDependencyProperty(typeof(T), name);
    }

    /// <summary>
    /// Tries to find the corresponding DependencyProperty using the passed name.
    /// </summary>
    /// <typeparam name="T">The type of the dependency object with the dependency property</typeparam>
    /// <param name="name">The name of the expected dependency property</param>
    /// <returns>A reference to the found dependency property or null on failure</returns>
    public static DependencyProperty FindDependencyProperty<T>(string name)
        where T : DependencyObject {
      return FindDependencyProperty(typeof(T), name);
    }

    /// <summary>
    /// Tries to find the corresponding DependencyProperty using the passed name.
    /// </summary>
    /// <param name="dependencyObjectType">The type of the dependency object with the dependency property</param>
    /// <param name="name">The name of the expected dependency property</param>
    /// <returns>A reference to the found dependency property or null on failure</returns>
    public static DependencyProperty FindDependencyProperty(
        Type dependencyObjectType,
        string name) {
      // Names already ending in "Property" skip the appended lookup, so "Title" tries
      // "TitleProperty" then "Title", while "TitleProperty" is only tried as given.
      if (!name.EndsWith(TypicalDependencyPropertySuffix)) {
        // try appending "Property" onto the end
        FieldInfo propertyAppended = dependencyObjectType.GetField(
            name + TypicalDependencyPropertySuffix,
            BindingFlags.Static | BindingFlags.Public | BindingFlags.FlattenHierarchy);

        // A field named with the suffix wins even when it is not a DependencyProperty; the cast
        // then yields null and the plain name is not tried.
        if (propertyAppended != null) {
          return propertyAppended.GetValue(null) as DependencyProperty;
        }
      }

      // try fetching property directly
      FieldInfo property = dependencyObjectType.GetField(
          name, BindingFlags.Static | BindingFlags.Public | BindingFlags.FlattenHierarchy);

      // The match is case-sensitive and limited to public static fields; instance fields and
      // non-public registrations return null.
      if (property != null) {
        return property.GetValue(null) as DependencyProperty;
      }

      return null;
    } // method: FindDependencyProperty
    #endregion DependencyProperties
  } // class: ExpressionUtility2
} // namespace: Dratavo.Bindings
