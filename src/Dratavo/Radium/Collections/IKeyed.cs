using System.Reflection;

namespace Dratavo.Radium.Collections
{
    /// <summary>
    /// This interface represents an entity that has a key named property
    /// marked with the KeyAttribute. Entities derived from abstract classes implementing
    /// this interface must provide their own method for resolving the key at
    /// runtime.
    /// </summary>
    public interface IKeyed
    {

        /// <summary>
        /// Represents the reflected property for the class.
        /// </summary>
        MemberInfo KeyProperty { get; }

        /// <summary>
        /// Gets the key based on the property marked with
        /// KeyAttribute.
        /// </summary>
        /// <returns>Returns the key for that specific instance of the object.</returns>
        object GetKey(object item);
    }
}
