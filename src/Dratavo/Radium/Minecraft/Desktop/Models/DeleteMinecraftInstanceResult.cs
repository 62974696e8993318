/*
 * Holds the outcome of deleting an instance: a result code and its text.
 */
namespace Dratavo.Radium.Minecraft.Desktop.Models
{
    public class DeleteMinecraftInstanceResult
    {
        public DeleteMinecraftInstanceResultCode ResultCode { get; set; }

        public string ResultText { get; set; }
    }
}
