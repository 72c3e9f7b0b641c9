// Stand-in for the PDF toolkit library the programs were written against: a CSV file drawn as a
// ruled table on portrait A4 pages. CsvHelper parses the file and PdfSharpCore draws the pages.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using CsvHelper;
using PdfSharpCore;
using PdfSharpCore.Drawing;
using PdfSharpCore.Pdf;

namespace Aquaforest.PDF
{
    public class CSVToPDFConverter
    {
        private readonly string CsvPath;

        public CSVToPDFConverter(string csvPath)
        {
            CsvPath = csvPath;
        }

        public void ConvertToPDF(string target, PDFPageSettings pageSettings)
        {
            ConvertToPDF(target, pageSettings, new PDFTableSettings());
        }

        /// <summary>
        /// One row per CSV record, columns of equal width, each cell's text clipped to its cell;
        /// rows that do not fit go on the next page. The PDF is written at target with its
        /// extension set to .pdf.
        /// </summary>
        public void ConvertToPDF(string target, PDFPageSettings pageSettings, PDFTableSettings tableSettings)
        {
            List<string[]> rows = new List<string[]>();
            using (StreamReader reader = new StreamReader(CsvPath))
            using (CsvParser parser = new CsvParser(reader, CultureInfo.InvariantCulture))
            {
                while (parser.Read())
                    rows.Add(parser.Record);
            }

            int columns = rows.Count == 0 ? 1 : rows.Max(row => row.Length);
            double margin = tableSettings.CellMargin;
            double rowHeight = tableSettings.RowHeight > 0 ? tableSettings.RowHeight : pageSettings.FontSize + 2 * margin;
            XFont font = pageSettings.Font.ToXFont(pageSettings.FontSize);
            XPen rule = new XPen(XColors.Black, 0.5);

            PdfDocument document = new PdfDocument();
            PdfPage page = null;
            XGraphics gfx = null;
            double y = 0;
            foreach (string[] row in rows)
            {
                if (page == null || y + rowHeight > page.Height.Point - pageSettings.BottomMargin)
                {
                    gfx?.Dispose();
                    page = document.AddPage();
                    page.Size = PageSize.A4;
                    page.Orientation = PageOrientation.Portrait;
                    gfx = XGraphics.FromPdfPage(page);
                    y = pageSettings.TopMargin;
                }

                double width = (page.Width.Point - pageSettings.LeftMargin - pageSettings.RightMargin) / columns;
                for (int column = 0; column < columns; column++)
                {
                    XRect cell = new XRect(pageSettings.LeftMargin + column * width, y, width, rowHeight);
                    gfx.DrawRectangle(rule, cell);
                    if (column >= row.Length)
                        continue;
                    XGraphicsState state = gfx.Save();
                    gfx.IntersectClip(cell);
                    gfx.DrawString(row[column], font, XBrushes.Black, cell.X + margin, cell.Y + margin, XStringFormats.TopLeft);
                    gfx.Restore(state);
                }
                y += rowHeight;
            }
            gfx?.Dispose();

            PDFToolkit.Save(document, Path.ChangeExtension(target, ".pdf"));
        }
    }
}
