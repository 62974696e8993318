/*
 * Takes a whole buffer to transmit, with no offset or count.
 */
namespace Dratavo.Radium.Voice.Audio
{
    public delegate void TransmitDelegate(byte[] buffer);
}
