// Stand-in for the PDF toolkit library the programs were written against: the fonts that pages
// and stamps are drawn with. A font is a family name handed to PdfSharpCore's font resolving,
// which on this machine maps any family name to an installed font.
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
}
