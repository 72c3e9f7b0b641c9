// Stand-in for the PDF toolkit library the programs were written against: the licence key and the
// one save helper that every PDF written by this stand-in goes through.
using System.IO;
using PdfSharpCore.Drawing;
using PdfSharpCore.Pdf;

namespace Aquaforest.PDF
{
    public static class PDFToolkit
    {
        /// <summary>
        /// Kept as the program hands it in. The stand-in has no way to check a key, so it accepts
        /// none and always runs unlicensed.
        /// </summary>
        public static string LicenseKey { get; set; }

        /// <summary>
        /// An unlicensed toolkit marks its work: every page gets one short grey line at its foot.
        /// Then the document is written at path, its folder created when missing.
        /// </summary>
        internal static void Save(PdfDocument document, string path)
        {
            XFont font = new XFont("Arial", 6);
            foreach (PdfPage page in document.Pages)
            {
                using (XGraphics gfx = XGraphics.FromPdfPage(page, XGraphicsPdfPageOptions.Append))
                    gfx.DrawString("Unlicensed evaluation copy", font, XBrushes.Gray, 4, page.Height.Point - 4);
            }
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            document.Save(path);
        }
    }
}
