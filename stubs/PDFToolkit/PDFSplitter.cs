// Stand-in for the PDF toolkit library the programs were written against: a PDF split into
// parts by page ranges, bookmarks (read with PdfPig) or a number of pages, the parts written
// with PdfSharpCore.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UglyToad.PdfPig.Outline;

namespace Aquaforest.PDF
{
    public class PDFSplitter
    {
        private readonly PDFDocument Document;

        public PDFSplitter(PDFDocument document)
        {
            Document = document;
        }

        /// <summary>
        /// The parts are named OutputFileName_n.pdf, n counting from 1.
        /// </summary>
        public string OutputFileName { get; set; }

        /// <summary>
        /// The parts are written into the folder that holds this path.
        /// </summary>
        public string OutputFilePath { get; set; }

        /// <summary>
        /// One part per comma-separated range: "a-b", a single page, or "a-" to the last page.
        /// </summary>
        public void SplitByPageRanges(string pageRanges)
        {
            Write(Ranges(pageRanges, Document.NumberOfPages));
        }

        /// <summary>
        /// The ranges are read within a block of pages and applied to each block in turn; pages
        /// past the end are cut off.
        /// </summary>
        public void SplitByRepeatingPageRanges(string pageRanges, int pages)
        {
            List<(int First, int Last)> ranges = Ranges(pageRanges, pages);
            List<(int First, int Last)> parts = new List<(int First, int Last)>();
            for (int start = 0; start < Document.NumberOfPages; start += pages)
            {
                foreach (var range in ranges.Where(range => start + range.First <= Document.NumberOfPages))
                    parts.Add((start + range.First, Math.Min(start + range.Last, Document.NumberOfPages)));
            }
            Write(parts);
        }

        /// <summary>
        /// One part per top-level bookmark, from its page to the page before the next one's.
        /// </summary>
        public void SplitByTopLevelBookmarks()
        {
            int[] starts;
            using (var document = Document.Read())
            {
                starts = document.TryGetBookmarks(out Bookmarks bookmarks)
                    ? bookmarks.Roots.OfType<DocumentBookmarkNode>().Select(bookmark => bookmark.PageNumber).OrderBy(page => page).ToArray()
                    : new int[0];
            }
            if (starts.Length == 0)
                throw new InvalidOperationException("The PDF has no top-level bookmark to split by.");
            Write(starts.Select((first, i) => (first, i + 1 < starts.Length ? Math.Max(first, starts[i + 1] - 1) : Document.NumberOfPages)).ToList());
        }

        /// <summary>
        /// Pages start to end in parts of the given number of pages; the last may be shorter.
        /// </summary>
        public void SplitByRepeatingNumber(int start, int end, int pages)
        {
            if (start < 1 || end < start || end > Document.NumberOfPages || pages < 1)
                throw new ArgumentException("Cannot split pages " + start + " to " + end + " in parts of " + pages + ": the document has " + Document.NumberOfPages + " pages.");
            List<(int First, int Last)> parts = new List<(int First, int Last)>();
            for (int first = start; first <= end; first += pages)
                parts.Add((first, Math.Min(first + pages - 1, end)));
            Write(parts);
        }

        private void Write(List<(int First, int Last)> parts)
        {
            PdfSharpCore.Pdf.PdfDocument source = Document.Import();
            string folder = Path.GetDirectoryName(Path.GetFullPath(OutputFilePath));
            for (int n = 0; n < parts.Count; n++)
            {
                PdfSharpCore.Pdf.PdfDocument part = new PdfSharpCore.Pdf.PdfDocument();
                for (int page = parts[n].First; page <= parts[n].Last; page++)
                    part.AddPage(source.Pages[page - 1]);
                PDFToolkit.Save(part, Path.Combine(folder, OutputFileName + "_" + (n + 1) + ".pdf"));
            }
        }

        /// <summary>
        /// Reads "1-3,5,7-" as page ranges within pages 1 to last.
        /// </summary>
        private static List<(int First, int Last)> Ranges(string text, int last)
        {
            List<(int First, int Last)> ranges = new List<(int First, int Last)>();
            foreach (string item in text.Split(','))
            {
                string[] ends = item.Split('-');
                int first = 0, end = last;
                if (ends.Length > 2 || !int.TryParse(ends[0], out first)
                    || (ends.Length == 1 && !int.TryParse(ends[0], out end))
                    || (ends.Length == 2 && ends[1].Trim() != "" && !int.TryParse(ends[1], out end)))
                    throw new FormatException("The page range \"" + item + "\" cannot be read.");
                if (first < 1 || end < first || end > last)
                    throw new ArgumentException("The page range \"" + item + "\" is outside pages 1 to " + last + ".");
                ranges.Add((first, end));
            }
            return ranges;
        }
    }
}
