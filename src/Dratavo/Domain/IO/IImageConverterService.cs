/*
 * Converts an image file to an icon file.
 */
namespace Dratavo.Domain.IO
{
    public interface IImageConverterService
    {
        void ConvertToIcon(string imagePath, string iconPath);
    }
}
