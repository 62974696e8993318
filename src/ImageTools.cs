using System;
using System.Security.Cryptography;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using WebPWrapper;
using Dratavo.Platform.Adapter;

public static class ImageTools
{
    /// <summary>
    /// Wraps the passed in stream in a decoder for the custom wrapped image format.
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    private static Stream CreateDecoderStream(Stream input)
    {
        CryptoTransformOneCode transform = new CryptoTransformOneCode(new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 });
        return new CryptoStreamEx(input, transform, CryptoStreamMode.Read, true);
    }

    /// <summary>
    /// Attempts to load an image with preserved transparency
    /// </summary>
    /// <param name="filename">File Path</param>
    /// <returns></returns>
    public static Image LoadImageWithAlpha(string filename)
    {
        using (FileStream fileStream = ImageTools.OpenRead(filename, 4096, FileOptions.None))
        {
            MemoryStream memoryStream = new MemoryStream();
            fileStream.CopyTo(memoryStream);
            return ImageTools.LoadImageWithAlpha(memoryStream, -1L);
        }
    }

    /// <summary>
    /// Attempts to load an image with preserved transparency
    /// </summary>
    /// <param name="input">Input Stream</param>
    /// <param name="length">Stream Length</param>
    /// <returns></returns>
    public static Image LoadImageWithAlpha(Stream input, long length = -1L)
    {
		int version;
        return ImageTools.LoadImageWithAlpha(input, out version, length);
    }

	/// <summary>
	/// Attempts to load an image with preserved transparency
	/// </summary>
	/// <param name="input">Input Stream</param>
	/// <param name="length">Stream Length</param>
	/// <param name="version">Gives back which version of file wrapper was read.</param>
	/// <returns></returns>
    public static Image LoadImageWithAlpha(Stream input, out int version, long length = -1L)
    {
        version = 0;
        
        /// If the file begins with RIFF, and then subsequently calls itself WEBP
        /// Then we know that it's a WEBP file, and will need special processing.
        input.Seek(0, SeekOrigin.Begin);
        byte[] buffer = new byte[12];
        input.Read(buffer, 0, 12);
        input.Seek(0, SeekOrigin.Begin);
        if (Encoding.ASCII.GetString(buffer, 0, 4) == "RIFF" && Encoding.ASCII.GetString(buffer, 8, 4) == "WEBP")
        {
            return LoadWebP(input);
        }

        /// Formats that are read natively are returned as they are.
        input.Seek(0, SeekOrigin.Begin);
        Image image = null;
        try { image = Image.FromStream(input, true, true); } catch (ArgumentException) { }
        if (image != null && (image.RawFormat.Equals(ImageFormat.Png) || image.RawFormat.Equals(ImageFormat.Gif) || image.RawFormat.Equals(ImageFormat.Bmp) || image.RawFormat.Equals(ImageFormat.Tiff)))
        {
            input.Seek(0, SeekOrigin.Begin);
            return image;
        }
        input.Seek(0, SeekOrigin.Begin);


        // Wrapped images carry a length prefix and a header in front of the encoded JPEG data.
        // This does attempt to account for that. And if that fails, kick it back out as we don't have any backup handling.
        buffer = new byte[4];
        if (input.Read(buffer, 0, 4) != 4)
        {
            throw new Exception("StreamTooShort");
        }
        uint val = BitConverter.ToUInt32(buffer, 0);
        Stream memory;
        if (((val & 0xFF00FFFF) == 0xE000FFD8))
        {
            memory = input;
        }
        else
        {
            // Check if the file size matches the length and the header
            if ((length == -1 || val != (length - 24)) && (!input.CanSeek || val != (input.Length - 24)))
            {
                // Neither length matches a wrapped image, so we'll back out.
                throw new InvalidDataException("NotAnImage");
            }
      
            // '4 bytes for jpeg header length' and then '20 bytes of magic' are the impacted sizes for extra offages, regardless of what may come of the JPEG Read Stream
            buffer = new byte[20];
            input.Read(buffer, 0, 20);
            version = buffer[12];
            if (version == 0x1 && BitConverter.ToUInt64(buffer, 12) == 1uL)
            {
                version = -1;
            }

            byte[] imageBuffer;
            using (Stream decoder = CreateDecoderStream(input))
            {
                imageBuffer = new byte[val];
                decoder.Read(imageBuffer, 0, (int)val);
            }
            
            // Use memory again..
            memory = new MemoryStream(imageBuffer);

            // Read header again..
            buffer = new byte[4];
            if (memory.Read(buffer, 0, 4) != 4)
            {
                throw new Exception("StreamTooShort");
            }
            val = BitConverter.ToUInt32(buffer, 0);
            if ((val & 0xFF00FFFF) != 0xE000FFD8)
            {
                throw new Exception("ResourceNotAJPEG");
            }
            
            try 
            {
                if (version == 0x2 && imageBuffer.Length > 0x8)
                {
                    int adjust = imageBuffer.Length;
                    // Version 2 data whose trailing bytes are zero, or end in an unexpected FFD9 marker, is flagged as -2.
                    if ((BitConverter.ToUInt64(imageBuffer, adjust - 0x8) == 0 || ((((imageBuffer[adjust - 0x1] << 8) | imageBuffer[adjust - 0x2]) == 55807) && ((((imageBuffer[adjust - 0x9] << 8) | imageBuffer[adjust - 0xA]) != 55807)))))
                    {
                        version = -2;
                    }
                }
            }
            catch { }
        }

        int offsetbyte = 4;
        if ((val & 0xFF00FFFF) == 0xE000FFD8)
        {
            switch ((val & 0xFF000000) >> 24)
            {
                case 0xE0:
                {
                    buffer = new byte[18];
                    if (memory.Read(buffer, 0, 18) != 18)
                    {
                        throw new Exception("StreamTooShort");
                    }
                    if (buffer[1] != 0x10 || Encoding.ASCII.GetString(buffer, 2, 4) != "JFIF")
                    {
                        throw new InvalidDataException("NotAJPEG");
                    }

                    offsetbyte += 18;
                    if (buffer[16] == 0xFF && buffer[17] == 0xE0)
                    {
                        if (memory.Read(buffer, 0, 10) != 10)
                        {
                            throw new Exception("StreamTooShort");
                        }
                        offsetbyte += 10;
                        if (Encoding.ASCII.GetString(buffer, 2, 4) == "ALFA")
                        {
                            buffer = new byte[(buffer[8] << 8) | buffer[9]];
                            memory.Read(buffer, 0, buffer.Length);

                            memory.Seek(-(offsetbyte + buffer.Length), SeekOrigin.Current);
                            Bitmap msk = new Bitmap(memory);

                            Bitmap jpeg = new Bitmap(new MemoryStream(buffer));
                            Bitmap finalImage = ImageTools.MaskImage(msk, jpeg);
                            if (!object.ReferenceEquals(memory, input))
                            {
                                memory.Dispose();
                            }

                            return finalImage;
                        }
                    }
                }
                break;

                case 0xE1:
                {
                    buffer = new byte[2];
                    if (memory.Read(buffer, 0, 2) != 2)
                    {
                        throw new Exception("StreamTooShort");
                    }
                    offsetbyte += 2;

                    int segmentLength = (buffer[1]) | (buffer[0] << 8);
                    buffer = new byte[segmentLength - 2];
                    if (memory.Read(buffer, 0, segmentLength - 2) != (segmentLength - 2))
                    {
                        throw new InvalidDataException("NotAJPEG");
                    }
                    offsetbyte += (segmentLength - 2);
                }
                break;
            }
        
            memory.Seek(-offsetbyte, SeekOrigin.Current);
            return new Bitmap(memory);
        }

        throw new InvalidDataException("NotAJPEG");
    }

    public static FileStream OpenRead(string filename, int bufferSize = 4096, FileOptions options = FileOptions.None)
    {
        return new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Delete | FileShare.Read | FileShare.Write, bufferSize, options);
    }

    public static unsafe Bitmap MaskImage(Bitmap input, Bitmap mask)
    {
        Bitmap b = new Bitmap(input.Width, input.Height, PixelFormat.Format32bppPArgb);
        Rectangle destRect = new Rectangle(0, 0, input.Width, input.Height);
        BitmapData maskData = mask.LockBits(destRect, ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
        BitmapData inputData = input.LockBits(destRect, ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
        BitmapData bandData = b.LockBits(destRect, ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
        for (int i = 0; i < destRect.Height; i++)
        {
            byte* pixelPointer = (byte*)(void*)maskData.Scan0 + i * maskData.Stride;
            byte* inputPointer = (byte*)(void*)inputData.Scan0 + i * inputData.Stride;
            byte* pixelPointer2 = (byte*)(void*)bandData.Scan0 + i * bandData.Stride;
            for (int j = 0; j < destRect.Width; j++)
            {
                int k = j * 3 * 4 / 3;
                pixelPointer2[k] = inputPointer[k];
                pixelPointer2[k + 1] = inputPointer[k + 1];
                pixelPointer2[k + 2] = inputPointer[k + 2];
                pixelPointer2[k + 3] = pixelPointer[k];
            }
        }
        mask.UnlockBits(maskData);
        input.UnlockBits(inputData);
        b.UnlockBits(bandData);
        return b;
    }

    /// <summary>
    /// Takes a Stream and loads it as a WEBP image
    /// </summary>
    /// <param name="input">Stream of data to parse as a WEBP file</param>
    /// <returns>Image that is in PNG format, that will preserve transparency</returns>
    private static Image LoadWebP(Stream input)
    {
        using (var dec = new WebP())
        {
            var image = dec.Load(input);
            MemoryStream output = new MemoryStream();
            {
                image.Save(output, ImageFormat.Png);
                output.Seek(0, SeekOrigin.Begin);
                return Image.FromStream(output);
            }
        }
    }
}
