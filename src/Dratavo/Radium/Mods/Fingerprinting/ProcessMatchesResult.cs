namespace Dratavo.Radium.Mods.Fingerprinting
{
  /// <summary>
  /// Contains information about <see cref="PackageFormatManager.PackageFormats"/>
  /// being updated or not after running <see cref="PackageFormatManager.ProcessMatches"/>
  /// </summary>
  internal class ProcessMatchesResult
  {
    /// <summary>
    /// Gets whether or not the matching process was successful.
    /// </summary>
    public bool IsSuccessful { get; }

    /// <summary>
    /// Gets whether or not <see cref="PackageFormatManager.PackageFormats"/> was updated.
    /// </summary>
    public bool DidUpdate { get; }

    /// <summary>
    /// Creates a new instance of the <see cref="ProcessMatchesResult"/>
    /// </summary>
    public ProcessMatchesResult(bool isSuccessful, bool didUpdate)
    {
      // Both flags are fixed at construction, so a result cannot change after ProcessMatches
      // returns it.
      this.IsSuccessful = isSuccessful;
      this.DidUpdate = didUpdate;
    }
  }
}
