/*
 * Holds the outcome of creating an instance: a result code and its text.
 */
namespace Dratavo.Radium.Minecraft.Desktop.Models
{
    public class CreateMinecraftInstanceResult
    {
        public CreateMinecraftInstanceResultCode ResultCode { get; set; }

        public string ResultText { get; set; }
    }
}
