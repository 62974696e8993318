/*
 * PushToTalk, at 0, is the default mode; Voice is 1.
 */
namespace Dratavo.Radium.Voice
{
    public enum MicrophoneActivationModes
    {
        PushToTalk = 0,
        Voice = 1
    }
}
