// Stand-in for the PDF toolkit library the programs were written against: image files read for
// drawing on PDF pages. ImageSharp reads their size and resolution and PdfSharpCore draws them;
// WBMP, which ImageSharp does not read, is read here.
using System;
using System.IO;
using PdfSharpCore.Drawing;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Formats;
using SixLabors.ImageSharp.Formats.Bmp;
using SixLabors.ImageSharp.Formats.Png;
using SixLabors.ImageSharp.Metadata;
using SixLabors.ImageSharp.PixelFormats;

namespace Aquaforest.PDF
{
    internal static class ImageFile
    {
        internal static readonly string[] Extensions = { ".jpeg", ".jpg", ".png", ".bmp", ".wbmp", ".tif", ".tiff" };

        /// <summary>
        /// The image at path, and its size in points at its resolution (72 dpi when the file gives
        /// none).
        /// </summary>
        internal static XImage Load(string path, out XSize size)
        {
            byte[] bytes = File.ReadAllBytes(path);
            try
            {
                if (Path.GetExtension(path).ToLower() == ".wbmp")
                {
                    using (Image<L8> image = ReadWbmp(bytes))
                    {
                        MemoryStream png = new MemoryStream();
                        image.SaveAsPng(png);
                        bytes = png.ToArray();
                        size = new XSize(image.Width, image.Height);
                    }
                }
                else
                {
                    IImageInfo info = Image.Identify(bytes, out IImageFormat format);
                    if (info == null)
                        throw new InvalidDataException("the file is not in an image format that can be read");
                    size = new XSize(info.Width * 72 / Dpi(info.Metadata, info.Metadata.HorizontalResolution, format),
                        info.Height * 72 / Dpi(info.Metadata, info.Metadata.VerticalResolution, format));
                }
            }
            catch (Exception e)
            {
                throw new InvalidDataException("Cannot read the image " + path + ": " + e.Message, e);
            }
            return XImage.FromStream(() => new MemoryStream(bytes));
        }

        /// <summary>
        /// ImageSharp reports its own default of 96 per inch when a file gives no resolution. PNG
        /// and BMP can state theirs per metre only, so for them that default means none.
        /// </summary>
        private static double Dpi(ImageMetadata metadata, double resolution, IImageFormat format)
        {
            double dpi;
            switch (metadata.ResolutionUnits)
            {
                case PixelResolutionUnit.PixelsPerInch:
                    dpi = format is PngFormat || format is BmpFormat ? 72 : resolution;
                    break;
                case PixelResolutionUnit.PixelsPerCentimeter:
                    dpi = resolution * 2.54;
                    break;
                case PixelResolutionUnit.PixelsPerMeter:
                    dpi = resolution * 0.0254;
                    break;
                default:
                    dpi = 72;
                    break;
            }
            return dpi > 0 ? dpi : 72;
        }

        /// <summary>
        /// WBMP type 0: a type byte 0, a header byte, width and height as multi-byte integers, then
        /// rows of bits padded to whole bytes, 1 white and 0 black.
        /// </summary>
        private static Image<L8> ReadWbmp(byte[] bytes)
        {
            if (bytes.Length < 4 || bytes[0] != 0)
                throw new InvalidDataException("only WBMP type 0 can be read");
            int at = 2;
            int width = MultiByteInteger(bytes, ref at);
            int height = MultiByteInteger(bytes, ref at);
            int stride = (width + 7) / 8;
            if (bytes.Length < at + stride * height)
                throw new InvalidDataException("the WBMP data is shorter than its size");
            Image<L8> image = new Image<L8>(width, height);
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                    image[x, y] = new L8((bytes[at + y * stride + x / 8] & (0x80 >> (x % 8))) != 0 ? (byte)255 : (byte)0);
            return image;
        }

        private static int MultiByteInteger(byte[] bytes, ref int at)
        {
            int value = 0;
            byte part;
            do
            {
                part = bytes[at++];
                value = (value << 7) | (part & 0x7F);
            } while ((part & 0x80) != 0);
            return value;
        }
    }
}
