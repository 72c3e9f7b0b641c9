/*
 * Stamps a three-page PDF in several ways and checks the result by reading it back with PdfPig.
 * The checks cover where the first letter of stamped text lands, the extracted page text, image
 * bounds, font name, colour and opacity. Each test builds its own work folder with MakeDocument
 * before running the program, and some also check exit codes and error text for refused commands.
 * Positions are PDF points measured from the page's bottom-left corner.
 */
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using UglyToad.PdfPig.Content;
using Xunit;

namespace Enterprise.Tests
{
    public class StampPDFTests
    {
        const string App = "009_StampPDFAPP/StampPDF";

        /// <summary>
        /// Writes in/doc.pdf with one line of text on each of three pages.
        /// </summary>
        static string MakeDocument()
        {
            string work = Programs.NewFolder();
            Programs.MakePdf(Path.Combine(work, "in", "doc.pdf"), "Page one", "Page two", "Page three");
            return work;
        }

        /// <summary>
        /// A null letter means the stamp text was not found on that page; the third argument is a
        /// tolerance of half a point, not a digit count.
        /// </summary>
        static void AssertAt(Letter letter, double x, double y)
        {
            Assert.NotNull(letter);
            Assert.Equal(x, letter.StartBaseLine.X, 0.5);
            Assert.Equal(y, letter.StartBaseLine.Y, 0.5);
        }

        [Fact]
        public void StampsTextAsStringOnEveryPageOrOne()
        {
            string work = MakeDocument();
            // With Xaxis and Yaxis given and no PageNumber, every page is expected to carry the
            // stamp at (100, 700).
            var run = Programs.Run(work, App, "/Operation=StampTextAsString", "/Source=in/doc.pdf", "/Target=out", "/StampObject=CONFIDENTIAL", "/Xaxis=100", "/Yaxis=700");
            Assert.Equal(0, run.Code);
            foreach (Letter letter in Programs.FirstLetters(Path.Combine(work, "out", "doc.pdf"), "CONFIDENTIAL"))
                AssertAt(letter, 100, 700);

            // PageNumber=2 is one-based, so only index 1 is stamped; with no axes the text is
            // expected at (20, 20).
            Programs.Run(work, App, "/Operation=StampTextAsString", "/Source=in/doc.pdf", "/Target=one", "/StampObject=CONFIDENTIAL", "/PageNumber=2");
            Letter[] letters = Programs.FirstLetters(Path.Combine(work, "one", "doc.pdf"), "CONFIDENTIAL");
            Assert.Null(letters[0]);
            AssertAt(letters[1], 20, 20);
            Assert.Null(letters[2]);
        }

        [Fact]
        public void StampsPdfText()
        {
            string work = MakeDocument();
            // No Target is given, so the source file itself is read back and is expected to be
            // stamped in place.
            var run = Programs.Run(work, App, "/Operation=StampPDFText", "/Source=in/doc.pdf", "/StampObject=DRAFT", "/Xaxis=300", "/Yaxis=400");
            Assert.Equal(0, run.Code);
            foreach (Letter letter in Programs.FirstLetters(Path.Combine(work, "in", "doc.pdf"), "DRAFT"))
                AssertAt(letter, 300, 400);
        }

        [Fact]
        public void StampsVariablesForEachPage()
        {
            string work = MakeDocument();
            // The placeholders differ in case, and each page is expected to get its own number and
            // the total of 3.
            Programs.Run(work, App, "/Operation=StampVariable", "/Source=in/doc.pdf", "/Target=out", "/StampObject=Page %PageNumber% of %numberofpages%");
            string[] pages = Programs.PageTexts(Path.Combine(work, "out", "doc.pdf"));
            Assert.Contains("Page 1 of 3", pages[0]);
            Assert.Contains("Page 2 of 3", pages[1]);
        }

        [Fact]
        public void StampsAnImageOnEachPage()
        {
            string work = MakeDocument();
            // A solid green 40 by 20 PNG is created, and the using block disposes of it once it is
            // saved.
            using (Image<Rgb24> logo = new Image<Rgb24>(40, 20, new Rgb24(0, 90, 0)))
                logo.Save(Path.Combine(work, "logo.png"));
            Programs.Run(work, App, "/Operation=StampPDFImage", "/Source=in/doc.pdf", "/Target=out", "/StampObject=logo.png", "/Xaxis=50", "/Yaxis=60");
            using (var document = UglyToad.PdfPig.PdfDocument.Open(Path.Combine(work, "out", "doc.pdf")))
            {
                foreach (Page page in document.GetPages())
                {
                    // Assert.Single fails on zero or several images, so the logo must be drawn
                    // exactly once per page, with its lower-left corner at Xaxis and Yaxis.
                    IPdfImage image = Assert.Single(page.GetImages());
                    Assert.Equal(50, image.BoundingBox.Left, 0.5);
                    Assert.Equal(60, image.BoundingBox.Bottom, 0.5);
                }
            }
        }

        [Fact]
        public void StampsPageNumbersFromTheStartPage()
        {
            string work = MakeDocument();
            // Numbering starts at 5 on page 2, so page 1 has no "5", page 2 shows 5 and page 3
            // shows 6.
            Programs.Run(work, App, "/Operation=StampPageNumber", "/Source=in/doc.pdf", "/Target=out", "/StartNumber=5", "/StartPage=2", "/Xaxis=500", "/Yaxis=30");
            Assert.Null(Programs.FirstLetters(Path.Combine(work, "out", "doc.pdf"), "5")[0]);
            AssertAt(Programs.FirstLetters(Path.Combine(work, "out", "doc.pdf"), "5")[1], 500, 30);
            AssertAt(Programs.FirstLetters(Path.Combine(work, "out", "doc.pdf"), "6")[2], 500, 30);
        }

        [Fact]
        public void StampsBatesNumbers()
        {
            string work = MakeDocument();
            // BateLength=6 zero-pads the counter to six digits, so page 1 becomes ABC000001-X.
            Programs.Run(work, App, "/Operation=StampPageNumberBates", "/Source=in/doc.pdf", "/Target=out", "/BatePrefix=ABC", "/BateSuffix=-X", "/BateLength=6");
            string[] pages = Programs.PageTexts(Path.Combine(work, "out", "doc.pdf"));
            // Comparing as a bool array shows which page lacks its number when the assert fails.
            Assert.Equal(new[] { true, true, true }, new[] { "ABC000001-X", "ABC000002-X", "ABC000003-X" }.Select((bates, i) => pages[i].Contains(bates)));
        }

        [Fact]
        public void FontColourAndRefusedCommands()
        {
            string work = MakeDocument();
            Programs.Run(work, App, "/Operation=StampTextAsString", "/Source=in/doc.pdf", "/Target=out", "/StampObject=MONO",
                "/FontName=/usr/share/fonts/truetype/dejavu/DejaVuSansMono.ttf", "/StampColor=Red", "/Opacity=50");
            string output = Path.Combine(work, "out", "doc.pdf");
            Letter letter = Programs.FirstLetters(output, "MONO")[0];
            // EndsWith skips the subset tag that an embedded font name carries before the plus
            // sign.
            Assert.EndsWith("+DejaVu Sans Mono", letter.FontName);
            Assert.Equal((1.0, 0.0, 0.0), letter.Color.ToRGBValues());
            // Latin-1 maps each byte to one character, so the raw file can be searched for the
            // first /ca fill opacity; Opacity=50 should give 0.5, checked to two decimal places.
            Match alpha = Regex.Match(Encoding.Latin1.GetString(File.ReadAllBytes(output)), @"/ca (0\.\d+)");
            Assert.Equal(0.5, double.Parse(alpha.Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture), 2);
            // The standard name Courier-Bold is expected to come out as the bold DejaVu Sans Mono
            // face.
            Programs.Run(work, App, "/Operation=StampTextAsString", "/Source=in/doc.pdf", "/Target=bold", "/StampObject=BOLD", "/FontName=Courier-Bold");
            Assert.EndsWith("+DejaVu Sans Mono,Bold", Programs.FirstLetters(Path.Combine(work, "bold", "doc.pdf"), "BOLD")[0].FontName);

            // StampPDFText without a StampObject is refused with exit code 1.
            var run = Programs.Run(work, App, "/Operation=StampPDFText", "/Source=in/doc.pdf", "/Target=out");
            Assert.Equal(1, run.Code);
            Assert.Contains("ERROR: StampObject Not Specified. [:]", run.Output);

            run = Programs.Run(work, App, "/Operation=StampHologram", "/Source=in/doc.pdf", "/StampObject=x");
            Assert.Equal(1, run.Code);
            Assert.Contains("ERROR: Operation \"StampHologram\" is not valid. [:]", run.Output);
        }
    }
}
