/*
 * Runs the split program end to end and checks which part files it writes. Each test first calls
 * MakeDocument for a fresh work folder holding a ten-page PDF with three top-level bookmarks. It
 * then passes Programs.Run that folder and slash-style arguments, with Source and Target given
 * relative to it. Parts reads the written files back as strings such as "3:Page 1", so whole runs
 * can be compared with one Assert.Equal.
 */
using System.IO;
using System.Linq;
using PdfSharpCore.Pdf;
using PdfSharpCore.Pdf.IO;
using Xunit;

namespace Enterprise.Tests
{
    public class SplitPDFTests
    {
        /// <summary>
        /// Program path given to Programs.Run by every test in this class.
        /// </summary>
        const string App = "008_SplitPDFApp/SplitPDF";

        /// <summary>
        /// in/doc.pdf: ten pages "Page 1" to "Page 10", top-level bookmarks at pages 1, 4 and 8.
        /// </summary>
        static string MakeDocument()
        {
            string work = Programs.NewFolder();
            string path = Path.Combine(work, "in", "doc.pdf");
            Programs.MakePdf(path, Enumerable.Range(1, 10).Select(page => "Page " + page).ToArray());
            // The file is reopened in Modify mode because bookmarks can only be added after
            // MakePdf has written the pages; saving to the same path replaces it.
            PdfDocument document = PdfReader.Open(path, PdfDocumentOpenMode.Modify);
            foreach (int page in new[] { 1, 4, 8 })
                document.Outlines.Add("Chapter at " + page, document.Pages[page - 1]);
            document.Save(path);
            return work;
        }

        /// <summary>
        /// Each part's page count and the first line of its first page.
        /// </summary>
        static string[] Parts(string folder, string name)
        {
            // Ordering by path length before text puts a name ending _9 ahead of one ending _10,
            // which plain string order would reverse.
            return Directory.GetFiles(folder, name + "_*.pdf").OrderBy(file => file.Length).ThenBy(file => file).Select(file =>
            {
                string[] pages = Programs.PageTexts(file);
                // Keeping only the first line of the first page identifies each part by where it
                // starts, e.g. "3:Page 1" for pages 1 to 3.
                return pages.Length + ":" + pages[0].Split('\n')[0];
            }).ToArray();
        }

        [Fact]
        public void SplitsByPageRanges()
        {
            string work = MakeDocument();
            // "1-3,5" is expected to give two parts, pages 1 to 3 and page 5 alone.
            var run = Programs.Run(work, App, "/Operation=PageRange", "/Source=in/doc.pdf", "/Target=out", "/Prefix=part", "/PageRange=1-3,5");
            Assert.Equal(0, run.Code);
            Assert.Equal(new[] { "3:Page 1", "1:Page 5" }, Parts(Path.Combine(work, "out"), "part"));

            // With RepeatRange=4 the two-page range recurs every four pages, starting at 1, 5 and
            // 9; a fourth copy would start at 13, past page 10.
            Programs.Run(work, App, "/Operation=PageRange", "/Source=in/doc.pdf", "/Target=repeat", "/Prefix=part", "/PageRange=1-2", "/RepeatRange=4");
            Assert.Equal(new[] { "2:Page 1", "2:Page 5", "2:Page 9" }, Parts(Path.Combine(work, "repeat"), "part"));
        }

        [Fact]
        public void SplitsByTopLevelBookmarks()
        {
            string work = MakeDocument();
            // Parts are looked up under "doc", so %filename is expected to become the source's
            // base name; chapters run 1-3, 4-7 and 8-10.
            var run = Programs.Run(work, App, "/Operation=Bookmark", "/Source=in/doc.pdf", "/Target=out", "/Prefix=%filename");
            Assert.Equal(0, run.Code);
            Assert.Equal(new[] { "3:Page 1", "4:Page 4", "3:Page 8" }, Parts(Path.Combine(work, "out"), "doc"));
        }

        [Fact]
        public void SplitsEveryNPages()
        {
            string work = MakeDocument();
            // Ten pages in fours leaves a last part of 2 pages starting at page 9.
            var run = Programs.Run(work, App, "/Operation=NormalSplit", "/Source=in/doc.pdf", "/Target=out", "/Prefix=part", "/SplitNumber=4");
            Assert.Equal(0, run.Code);
            Assert.Equal(new[] { "4:Page 1", "4:Page 5", "2:Page 9" }, Parts(Path.Combine(work, "out"), "part"));

            // Without Target the parts are expected in the source folder under "doc", here pages
            // 3-4 and 5-6.
            Programs.Run(work, App, "/Operation=NormalSplit", "/Source=in/doc.pdf", "/Prefix=part", "/StartPage=3", "/EndPage=6", "/SplitNumber=2");
            Assert.Equal(new[] { "2:Page 3", "2:Page 5" }, Parts(Path.Combine(work, "in"), "doc"));
        }

        [Fact]
        public void RefusesUnknownOperationMissingPrefixAndRangePastTheEnd()
        {
            string work = MakeDocument();
            // A refused command is expected to exit with 1 and print an ERROR line ending in
            // "[:]".
            var run = Programs.Run(work, App, "/Operation=Shred", "/Source=in/doc.pdf", "/Prefix=part");
            Assert.Equal(1, run.Code);
            Assert.Contains("ERROR: Operation \"Shred\" is not valid. [:]", run.Output);

            run = Programs.Run(work, App, "/Operation=PageRange", "/Source=in/doc.pdf", "/PageRange=1-2");
            Assert.Equal(1, run.Code);
            Assert.Contains("ERROR: No Prefix Specified. [:]", run.Output);

            // 9-12 runs past page 10, so the whole job halts, including the valid 1-2 range.
            run = Programs.Run(work, App, "/Operation=PageRange", "/Source=in/doc.pdf", "/Target=out", "/Prefix=part", "/PageRange=1-2,9-12");
            Assert.Equal(1, run.Code);
            Assert.Contains("Halting Job", run.Output);
            Assert.Contains("ERROR: The page range \"9-12\" is outside pages 1 to 10. [:]", run.Output);
            // Passes only if out is missing or empty, so not even the 1-2 part may be written
            // before the error.
            Assert.False(Directory.Exists(Path.Combine(work, "out")) && Directory.GetFiles(Path.Combine(work, "out")).Length > 0);
        }
    }
}
