/*
 * Receives count bytes of input from buffer, starting at offset.
 */
namespace Dratavo.Radium.Voice.Audio
{
    public delegate void ProcessInputDelegate(byte[] buffer, int offset, int count);
}
