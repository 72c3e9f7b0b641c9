// Stand-in for the PDF toolkit library the programs were written against: the fonts that pages
// and stamps are drawn with. A font is a family name handed to PdfSharpCore's font resolving,
// which on this machine maps any family name to an installed font, or a TrueType file's path.
using PdfSharpCore.Drawing;
using PdfSharpCore.Pdf;

namespace Aquaforest.PDF.Font
{
    public abstract class PDFFont
    {
        internal string FamilyName;

        internal XFont ToXFont(double size)
        {
            return new XFont(FamilyName, size, XFontStyle.Regular, new XPdfFontOptions(PdfFontEncoding.Unicode));
        }
    }

    public class PDFType1Font : PDFFont
    {
        public static PDFType1Font GetStandardFont(string name)
        {
            return new PDFType1Font { FamilyName = name };
        }
    }

    public class PDFTrueTypeFont : PDFFont
    {
        /// <summary>
        /// A font read from the TrueType file at path.
        /// </summary>
        public static PDFTrueTypeFont LoadTTF(PDFDocument doc, string path)
        {
            return new PDFTrueTypeFont { FamilyName = FontFiles.Register(path) };
        }
    }
}
