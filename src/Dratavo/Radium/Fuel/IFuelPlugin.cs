namespace Dratavo.Radium.Fuel
{
    /// <summary>   Interface for fuel plugin. </summary>
    public interface IFuelPlugin
    {
        /// <summary>   Attempts to launch a product. </summary>
        ///
        /// <param name="prodId">           Identifier for the product. </param>
        /// <param name="developerRoot">    The developer root. </param>
        void TryLaunchProduct(string prodId, string developerRoot = null);
    }
}
