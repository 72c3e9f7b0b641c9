// Stand-in for the PDF toolkit library the programs were written against: the page settings and
// table settings of a CSV conversion. Sizes are PDF points.
using Aquaforest.PDF.Font;

namespace Aquaforest.PDF
{
    public class PDFPageSettings
    {
        internal float LeftMargin, RightMargin, TopMargin, BottomMargin;

        public PDFFont Font { get; set; }

        public float FontSize { get; set; }

        public void SetMargin(float left, float right, float top, float bottom)
        {
            LeftMargin = left;
            RightMargin = right;
            TopMargin = top;
            BottomMargin = bottom;
        }
    }

    public class PDFTableSettings
    {
        public float CellMargin { get; set; } = 2;

        /// <summary>
        /// Zero means the font size plus a cell margin above and below.
        /// </summary>
        public float RowHeight { get; set; }
    }
}
