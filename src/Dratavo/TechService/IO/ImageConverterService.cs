using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using Dratavo.Domain.IO;

namespace Dratavo.TechService.IO
{
	/// <summary>
	/// Writes an image as a Windows icon file: one 256x256 (or smaller, never enlarged) PNG entry,
	/// the image scaled into a square with its proportions kept.
	/// </summary>
	public class ImageConverterService : IImageConverterService
	{
		private const int kMaxIconSize = 256;

		public void ConvertToIcon(string imagePath, string iconPath)
		{
			byte[] png;
			int size;
			using (var image = Image.FromFile(imagePath))
			{
				size = Math.Min(kMaxIconSize, Math.Max(image.Width, image.Height));
				var scale = (float)size / Math.Max(image.Width, image.Height);
				var width = (int)Math.Round(image.Width * scale);
				var height = (int)Math.Round(image.Height * scale);
				using (var bitmap = new Bitmap(size, size, PixelFormat.Format32bppArgb))
				using (var graphics = Graphics.FromImage(bitmap))
				using (var memory = new MemoryStream())
				{
					graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
					graphics.DrawImage(image, (size - width) / 2, (size - height) / 2, width, height);
					bitmap.Save(memory, ImageFormat.Png);
					png = memory.ToArray();
				}
			}

			var folder = Path.GetDirectoryName(iconPath);
			if (!string.IsNullOrEmpty(folder))
			{
				Directory.CreateDirectory(folder);
			}

			using (var writer = new BinaryWriter(File.Create(iconPath)))
			{
				// ICONDIR: reserved, type 1 (icon), one entry.
				writer.Write((short)0);
				writer.Write((short)1);
				writer.Write((short)1);
				// ICONDIRENTRY: 0 stands for 256 in the size bytes; the PNG follows the 22 header bytes.
				writer.Write((byte)(size >= kMaxIconSize ? 0 : size));
				writer.Write((byte)(size >= kMaxIconSize ? 0 : size));
				writer.Write((byte)0);
				writer.Write((byte)0);
				writer.Write((short)1);
				writer.Write((short)32);
				writer.Write(png.Length);
				writer.Write(6 + 16);
				writer.Write(png);
			}
		}
	}
}
