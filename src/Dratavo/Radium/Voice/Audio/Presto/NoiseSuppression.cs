/*
 * Noise suppression strength, from None at 0 up to VeryHigh at 4.
 */
namespace Dratavo.Radium.Voice.Audio.Presto
{
    public enum NoiseSuppression
    {
        None = 0,
        Low = 1,
        Moderate = 2,
        High = 3,
        VeryHigh = 4
    }
}
