// Stand-in for the PDF toolkit library the programs were written against: text, variables,
// images, page numbers and Bates numbers stamped on the pages of a PDF with PdfSharpCore. Each
// stamp draws, then writes the document at the stamper's target.
using System;
using System.Drawing;
using System.Text.RegularExpressions;
using Aquaforest.PDF.Font;
using PdfSharpCore.Drawing;
using PdfSharpCore.Pdf;

namespace Aquaforest.PDF
{
    public class PDFStamper
    {
        private readonly PDFDocument Document;
        private readonly string Target;

        public PDFStamper(PDFDocument doc, string target)
        {
            Document = doc;
            Target = target;
        }

        public PDFFont Font { get; set; }

        public float FontSize { get; set; }

        /// <summary>
        /// Its alpha is kept, and scaled by StampOpacity.
        /// </summary>
        public Color StampColor { get; set; } = Color.Black;

        /// <summary>
        /// Percent; 100 is opaque.
        /// </summary>
        public int StampOpacity { get; set; } = 100;

        public void StampTextAsString(string text, float x, float y)
        {
            StampPDFText(text, x, y);
        }

        public void StampTextAsString(string text, float x, float y, int page)
        {
            StampPDFText(text, x, y, page);
        }

        /// <summary>
        /// The text with its baseline starting at (x, y) on every page.
        /// </summary>
        public void StampPDFText(string text, float x, float y)
        {
            Stamp(1, Document.NumberOfPages, (gfx, number) => DrawText(gfx, text, x, y));
        }

        public void StampPDFText(string text, float x, float y, int page)
        {
            Stamp(Document.CheckPage(page), page, (gfx, number) => DrawText(gfx, text, x, y));
        }

        /// <summary>
        /// The text with %PageNumber%, %NumberOfPages% and %Date% replaced for each page.
        /// </summary>
        public void StampVariable(string text, float x, float y)
        {
            Stamp(1, Document.NumberOfPages, (gfx, number) => DrawText(gfx, Variables(text, number), x, y));
        }

        public void StampVariable(string text, float x, float y, int page)
        {
            Stamp(Document.CheckPage(page), page, (gfx, number) => DrawText(gfx, Variables(text, number), x, y));
        }

        /// <summary>
        /// The image at its own size with its lower-left corner at (x, y) on every page.
        /// </summary>
        public void StampPDFImage(string imagePath, float x, float y)
        {
            StampImage(imagePath, x, y, 1, Document.NumberOfPages);
        }

        public void StampPDFImage(string imagePath, float x, float y, int page)
        {
            StampImage(imagePath, x, y, Document.CheckPage(page), page);
        }

        /// <summary>
        /// From startPage to the last page, numbers counting from startNumber.
        /// </summary>
        public void StampPageNumber(int startNumber, float x, float y, int startPage)
        {
            Stamp(Document.CheckPage(startPage), Document.NumberOfPages, (gfx, number) => DrawText(gfx, (startNumber + number - startPage).ToString(), x, y));
        }

        /// <summary>
        /// From startPage on, prefix + the number padded with zeros to length digits + suffix,
        /// counting from startNumber.
        /// </summary>
        public void StampPageNumberBates(int length, string suffix, string prefix, int startNumber, int startPage, float x, float y)
        {
            Stamp(Document.CheckPage(startPage), Document.NumberOfPages,
                (gfx, number) => DrawText(gfx, prefix + (startNumber + number - startPage).ToString().PadLeft(length, '0') + suffix, x, y));
        }

        private void StampImage(string imagePath, float x, float y, int first, int last)
        {
            XImage image = ImageFile.Load(imagePath, out XSize size);
            Stamp(first, last, (gfx, number) => gfx.DrawImage(image, x, gfx.PageSize.Height - y - size.Height, size.Width, size.Height));
        }

        private string Variables(string text, int page)
        {
            text = Regex.Replace(text, "%PageNumber%", page.ToString(), RegexOptions.IgnoreCase);
            text = Regex.Replace(text, "%NumberOfPages%", Document.NumberOfPages.ToString(), RegexOptions.IgnoreCase);
            return Regex.Replace(text, "%Date%", DateTime.Today.ToString("yyyy-MM-dd"), RegexOptions.IgnoreCase);
        }

        private void DrawText(XGraphics gfx, string text, float x, float y)
        {
            XColor color = XColor.FromArgb(StampColor.A * StampOpacity / 100, StampColor.R, StampColor.G, StampColor.B);
            gfx.DrawString(text, Font.ToXFont(FontSize), new XSolidBrush(color), x, gfx.PageSize.Height - y, XStringFormats.BaseLineLeft);
        }

        /// <summary>
        /// Draws on pages first to last of a copy of the document, then writes it at Target.
        /// </summary>
        private void Stamp(int first, int last, Action<XGraphics, int> draw)
        {
            PdfSharpCore.Pdf.PdfDocument document = Document.Copy();
            for (int number = first; number <= last; number++)
            {
                using (XGraphics gfx = XGraphics.FromPdfPage(document.Pages[number - 1], XGraphicsPdfPageOptions.Append))
                    draw(gfx, number);
            }
            PDFToolkit.Save(document, Target);
        }
    }
}
