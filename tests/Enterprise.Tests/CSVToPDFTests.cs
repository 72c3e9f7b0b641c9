/*
 * Runs the CSV-to-PDF program in its own process on a generated 60-row CSV and checks the text of
 * the PDF it writes, where the output lands for a file, a tree and no target, and how font options
 * change page count and embedded font. WritePeople builds the input, Programs.Run starts the
 * program in a fresh folder, and Programs.PageTexts and Programs.FirstLetters read the result
 * back. A failure is checked by exit code 1 and a message in the captured output.
 */
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace Enterprise.Tests
{
    public class CSVToPDFTests
    {
        const string App = "001_CSVToPDFApp/CSVToPDF";

        /// <summary>
        /// A header line and then 60 rows; row 7's Note is a quoted field holding a comma and
        /// doubled quotes, so the converter must follow CSV quoting to show it as one cell with
        /// single quotes.
        /// </summary>
        static void WritePeople(string path)
        {
            StringBuilder csv = new StringBuilder("Name,City,Note\n");
            // The first test expects these 60 rows to need more than one page at the default
            // settings.
            for (int i = 1; i <= 60; i++)
                csv.Append("Person " + i + ",Town " + i + "," + (i == 7 ? "\"Smith, John \"\"JJ\"\"\"" : "note " + i) + "\n");
            // The file may sit in a subfolder that does not exist yet.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, csv.ToString());
        }

        [Fact]
        public void ConvertsACsvFileIntoAPdfTable()
        {
            string work = Programs.NewFolder();
            WritePeople(Path.Combine(work, "in", "people.csv"));
            WritePeople(Path.Combine(work, "in", "sub", "more.csv"));

            // Relative paths are resolved against the work folder, which Programs.Run makes the
            // working directory.
            var run = Programs.Run(work, App, "/Source=in/people.csv", "/Target=out");
            Assert.Equal(0, run.Code);
            string[] pages = Programs.PageTexts(Path.Combine(work, "out", "people.pdf"));
            Assert.True(pages.Length > 1);
            string text = string.Join("\n", pages);
            foreach (string field in new[] { "Name", "City", "Note", "Person 60", "Town 60", "note 60", "Smith, John \"JJ\"" })
                Assert.Contains(field, text);
            // The first two lines starting with Person must be rows 1 and 2, their cells joined by
            // single spaces, which checks both row order and that each row stays on one line of
            // text.
            Assert.Equal(new[] { "Person 1 Town 1 note 1", "Person 2 Town 2 note 2" }, text.Split('\n').Where(line => line.StartsWith("Person")).Take(2));

            // The dash form takes its value as the next argument, and a colon in the target is
            // kept as part of the folder name.
            Programs.Run(work, App, "/Source=in/people.csv", "-Target", "out:1");
            Assert.True(File.Exists(Path.Combine(work, "out:1", "people.pdf")));

            // In tree mode the subfolders of the source are repeated under the target.
            Programs.Run(work, App, "/Source=in", "/SourceType=tree", "/Target=tree");
            Assert.True(File.Exists(Path.Combine(work, "tree", "people.pdf")));
            Assert.True(File.Exists(Path.Combine(work, "tree", "sub", "more.pdf")));

            // With no target the PDF is written beside its source, and the CSV there must be left
            // unchanged.
            Programs.Run(work, App, "/Source=in/sub/more.csv");
            Assert.True(File.Exists(Path.Combine(work, "in", "sub", "more.pdf")));
            Assert.StartsWith("Name,City,Note", File.ReadAllText(Path.Combine(work, "in", "sub", "more.csv")));
        }

        [Fact]
        public void FontSizeRowHeightAndBadInput()
        {
            string work = Programs.NewFolder();
            WritePeople(Path.Combine(work, "people.csv"));

            // Same input twice, once at the defaults and once with a smaller font and row height,
            // so the second must take fewer pages.
            Programs.Run(work, App, "/Source=people.csv", "/Target=big");
            Programs.Run(work, App, "/Source=people.csv", "/Target=small", "/FontSize=8", "/RowHeight=12", "/FontName=Courier");
            int big = Programs.PageTexts(Path.Combine(work, "big", "people.pdf")).Length;
            int small = Programs.PageTexts(Path.Combine(work, "small", "people.pdf")).Length;
            Assert.True(small < big, small + " pages against " + big);
            // The embedded font name carries a subset tag before the plus sign, so only its end is
            // compared: the default font comes out as DejaVu Sans and Courier as DejaVu Sans Mono.
            Assert.EndsWith("+DejaVu Sans", Programs.FirstLetters(Path.Combine(work, "big", "people.pdf"), "Name")[0].FontName);
            Assert.EndsWith("+DejaVu Sans Mono", Programs.FirstLetters(Path.Combine(work, "small", "people.pdf"), "Name")[0].FontName);

            // The extension decides: this file holds CSV text but is still refused.
            File.WriteAllText(Path.Combine(work, "people.txt"), "a,b");
            var run = Programs.Run(work, App, "/Source=people.txt", "/Target=out");
            Assert.Equal(1, run.Code);
            Assert.Contains("ERROR: Input File must be a csv File [:]", run.Output);

            // A FontSize that is not a number stops the run before any conversion.
            run = Programs.Run(work, App, "/Source=people.csv", "/FontSize=abc");
            Assert.Equal(1, run.Code);
            Assert.Contains("FontSize is a wrong format", run.Output);
        }
    }
}
