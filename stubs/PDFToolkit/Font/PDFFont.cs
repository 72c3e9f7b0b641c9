// Stand-in for the PDF toolkit library the programs were written against: the fonts that pages
// and stamps are drawn with. A font is a family name handed to PdfSharpCore's font resolving,
// which on this machine maps any family name to an installed font, or a TrueType file's path.
// The standard Type 1 names are drawn with the installed DejaVu family that stands for each.
using System;
using PdfSharpCore.Drawing;
using PdfSharpCore.Pdf;

namespace Aquaforest.PDF.Font
{
    public abstract class PDFFont
    {
        internal string FamilyName;
        internal XFontStyle Style = XFontStyle.Regular;

        internal XFont ToXFont(double size)
        {
            return new XFont(FamilyName, size, Style, new XPdfFontOptions(PdfFontEncoding.Unicode));
        }
    }

    public class PDFType1Font : PDFFont
    {
        // The standard Type 1 families, matched from the start of the name, and the installed
        // family that draws each.
        private static readonly string[][] Standard =
        {
            new[] { "Helvetica", "DejaVu Sans" }, new[] { "Arial", "DejaVu Sans" },
            new[] { "Times", "DejaVu Serif" }, new[] { "Courier", "DejaVu Sans Mono" }
        };

        public static PDFType1Font GetStandardFont(string name)
        {
            foreach (string[] standard in Standard)
            {
                if (!name.StartsWith(standard[0], StringComparison.OrdinalIgnoreCase))
                    continue;
                XFontStyle style = XFontStyle.Regular;
                if (name.IndexOf("Bold", StringComparison.OrdinalIgnoreCase) >= 0)
                    style |= XFontStyle.Bold;
                if (name.IndexOf("Italic", StringComparison.OrdinalIgnoreCase) >= 0 || name.IndexOf("Oblique", StringComparison.OrdinalIgnoreCase) >= 0)
                    style |= XFontStyle.Italic;
                return new PDFType1Font { FamilyName = standard[1], Style = style };
            }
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
