namespace Dratavo.Radium.Collections
{
    /// <summary>
    /// This interface represents an entity that has a key named property
    /// marked with the KeyAttribute.
    /// </summary>
    public interface IKeyed<TKey, TValue>
    {
        /// <summary>
        /// Gets the key based on the property marked with
        /// KeyAttribute.
        /// </summary>
        /// <returns>Returns the key for that specific instance of the object.</returns>
        TKey GetKey(TValue item);
    }
}
