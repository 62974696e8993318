using System;
using System.Drawing.Imaging;
using System.IO;

namespace Dratavo.Platform.Adapter.Graphics
{
    /// <summary>
    /// A decoded picture (PNG, JPEG, BMP, GIF or TIFF) that can be written out as PNG.
    /// </summary>
    public class Image : IDisposable
    {
        private readonly System.Drawing.Image _image;

        /// <summary>
        /// Loads the picture in the file; throws when the file is not a picture.
        /// </summary>
        public Image(string path)
        {
            using (var stream = File.OpenRead(path))
            {
                _image = Load(stream);
            }
        }

        private Image(System.Drawing.Image image)
        {
            _image = image;
        }

        /// <summary>
        /// The picture in the stream, or null when the stream holds none.
        /// </summary>
        public static Image FromStream(Stream stream)
        {
            try
            {
                return new Image(Load(stream));
            }
            catch (ArgumentException)
            {
                return null;
            }
        }

        public void SaveToFile(string path)
        {
            using (var stream = File.Create(path))
            {
                _image.Save(stream, ImageFormat.Png);
            }
        }

        public void Dispose()
        {
            _image.Dispose();
        }

        private static System.Drawing.Image Load(Stream stream)
        {
            // The picture is copied so that it no longer needs the stream it was read from.
            using (var image = System.Drawing.Image.FromStream(stream))
            {
                return new System.Drawing.Bitmap(image);
            }
        }
    }
}
