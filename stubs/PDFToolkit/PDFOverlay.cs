// Stand-in for the PDF toolkit library the programs were written against: the pages of one PDF
// drawn over the pages of another with PdfSharpCore.
using System.IO;
using PdfSharpCore.Drawing;
using PdfSharpCore.Pdf;

namespace Aquaforest.PDF
{
    public class PDFOverlay
    {
        private readonly PDFDocument Overlay;
        private readonly PDFDocument Document;

        public PDFOverlay(PDFDocument overlay, PDFDocument pdf)
        {
            Overlay = overlay;
            Document = pdf;
        }

        /// <summary>
        /// Page i of the overlay is drawn over page i of the PDF, scaled to that page; a shorter
        /// overlay repeats from its first page. The result is written at target.
        /// </summary>
        public void ApplyOverlay(string target)
        {
            // XPdfForm reads a PDF without a password, so the overlay goes in as an unprotected copy.
            MemoryStream overlayCopy = new MemoryStream();
            Overlay.Copy().Save(overlayCopy, false);
            overlayCopy.Position = 0;
            XPdfForm form = XPdfForm.FromStream(overlayCopy);

            PdfSharpCore.Pdf.PdfDocument result = Document.Copy();
            for (int i = 0; i < result.PageCount; i++)
            {
                PdfPage page = result.Pages[i];
                form.PageNumber = i % form.PageCount + 1;
                using (XGraphics gfx = XGraphics.FromPdfPage(page, XGraphicsPdfPageOptions.Append))
                    gfx.DrawImage(form, 0, 0, page.Width.Point, page.Height.Point);
            }
            PDFToolkit.Save(result, target);
        }
    }
}
