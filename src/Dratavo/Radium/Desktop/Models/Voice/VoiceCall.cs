namespace Dratavo.Radium.Desktop.Models.Voice
{
    using Dratavo.Common.Base;

    /// <summary>
    /// An empty model deriving from BaseClass; it adds no members of its own.
    /// </summary>
    public class VoiceCall : BaseClass
    {
    }
}
