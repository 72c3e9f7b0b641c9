// Stand-in for the PDF toolkit library the programs were written against: images as PDF pages,
// each page the size of its image, drawn with PdfSharpCore.
using System;
using System.IO;
using System.Linq;
using PdfSharpCore.Drawing;
using PdfSharpCore.Pdf;

namespace Aquaforest.PDF
{
    public class ImageToPDFConverter
    {
        private readonly string Source;
        private readonly string Target;

        public ImageToPDFConverter(string source, string target)
        {
            Source = source;
            Target = target;
        }

        /// <summary>
        /// The image file Source as a one-page PDF at Target.
        /// </summary>
        public void ConvertImageToPDF()
        {
            Write(new[] { Source });
        }

        /// <summary>
        /// Every image file directly in the folder Source, in name order, a page each, into the PDF
        /// at Target.
        /// </summary>
        public void MergeFolderOfImagesToPDF()
        {
            string[] images = Directory.GetFiles(Source)
                .Where(file => ImageFile.Extensions.Contains(Path.GetExtension(file).ToLower()))
                .OrderBy(file => file, StringComparer.Ordinal)
                .ToArray();
            if (images.Length == 0)
                throw new FileNotFoundException("There is no image file in the folder " + Source + ".");
            Write(images);
        }

        private void Write(string[] images)
        {
            PdfDocument document = new PdfDocument();
            foreach (string path in images)
            {
                XImage image = ImageFile.Load(path, out XSize size);
                PdfPage page = document.AddPage();
                page.Width = size.Width;
                page.Height = size.Height;
                using (XGraphics gfx = XGraphics.FromPdfPage(page))
                    gfx.DrawImage(image, 0, 0, size.Width, size.Height);
            }
            PDFToolkit.Save(document, Target);
        }
    }
}
