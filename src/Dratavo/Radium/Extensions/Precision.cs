namespace Dratavo.Radium.Extensions
{
	// ==================================================

	/// <summary>
	/// Represents the different rounding precisions.
	/// </summary>
	public enum Precision
	{
		/// <summary>
		/// Each value is the scale factor for its digits: D3 = 1000 gives 3 decimal places.
		/// </summary>
		D3 = 1000,
		D4 = 10000,
		D5 = 100000,
		D6 = 1000000
	}

	// ==================================================
}
