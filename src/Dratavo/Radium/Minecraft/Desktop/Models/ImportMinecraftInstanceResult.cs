namespace Dratavo.Radium.Minecraft.Desktop.Models
{
    /// <summary>
    /// Carries a result code and text back from importing an instance.
    /// </summary>
    public class ImportMinecraftInstanceResult
    {
        public ImportMinecraftInstanceResultCode ResultCode { get; set; }

        public string ResultText { get; set; }
    }
}
