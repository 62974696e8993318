/*
 * Request body carrying an array of long file fingerprints; the constructor stores the caller's
 * array without copying it.
 */
namespace Dratavo.Server.Contract.Mods.Fingerprint
{
  public class GetFingerprintsRequest
  {
    public long[] fingerprints;

    public GetFingerprintsRequest(long[] fingerprints)
    {
      this.fingerprints = fingerprints;
    }
  }
}
