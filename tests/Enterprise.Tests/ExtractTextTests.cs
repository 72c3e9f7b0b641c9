/*
 * Runs the text extraction program on PDFs made by Programs.MakePdf and checks the text file it
 * writes for a whole file, one page, a tree, a missing target and a password-protected source. The
 * second test checks the error messages and exit codes for missing or malformed arguments and how
 * a folder run with a wrong password stops or continues depending on /OnErrorContinue.
 */
using System.IO;
using Xunit;

namespace Enterprise.Tests
{
    public class ExtractTextTests
    {
        const string App = "003_ExtractTextApp/ExtractText";

        [Fact]
        public void ExtractsTheTextOfAPdfIntoATextFile()
        {
            string work = Programs.NewFolder();
            Programs.MakePdf(Path.Combine(work, "in", "report.pdf"), "First page text", "Second page text");
            Programs.MakePdf(Path.Combine(work, "in", "sub", "deep.pdf"), "Deep page");

            var run = Programs.Run(work, App, "/Source=in/report.pdf", "/Target=out");
            Assert.Equal(0, run.Code);
            string text = File.ReadAllText(Path.Combine(work, "out", "report.txt"));
            // IndexOf returns -1 for missing text, which would pass this comparison when the first
            // text is absent, so the next line checks that it is present.
            Assert.True(text.IndexOf("First page text") < text.IndexOf("Second page text"), text);
            Assert.True(text.IndexOf("First page text") >= 0, text);

            // /PageNumber=2 limits the output to the second page.
            Programs.Run(work, App, "/Source=in/report.pdf", "/Target=page", "/PageNumber=2");
            Assert.DoesNotContain("First", File.ReadAllText(Path.Combine(work, "page", "report.txt")));
            Assert.Contains("Second page text", File.ReadAllText(Path.Combine(work, "page", "report.txt")));
            // Both arguments in the dash form, each with its value as the next argument.
            Programs.Run(work, App, "-Source", "in/report.pdf", "-Target", "page:2");
            Assert.Contains("Second page text", File.ReadAllText(Path.Combine(work, "page:2", "report.txt")));

            // In tree mode the text file of in/sub/deep.pdf goes to tree/sub.
            Programs.Run(work, App, "/Source=in", "/SourceType=tree", "/Target=tree");
            Assert.Contains("Deep page", File.ReadAllText(Path.Combine(work, "tree", "sub", "deep.txt")));
            Assert.True(File.Exists(Path.Combine(work, "tree", "report.txt")));

            // With no target the text file is written beside its source.
            Programs.Run(work, App, "/Source=in/sub/deep.pdf");
            Assert.Contains("Deep page", File.ReadAllText(Path.Combine(work, "in", "sub", "deep.txt")));

            // Protect rewrites the source in place, so /Password is needed to open it.
            Programs.Protect(Path.Combine(work, "in", "report.pdf"), "secret");
            run = Programs.Run(work, App, "/Source=in/report.pdf", "/Target=locked", "/Password=secret");
            Assert.Equal(0, run.Code);
            Assert.Contains("Second page text", File.ReadAllText(Path.Combine(work, "locked", "report.txt")));
        }

        [Fact]
        public void StopsOnBadArgumentsAndFailingFiles()
        {
            string work = Programs.NewFolder();
            // Source is checked first, before the target or any file.
            var run = Programs.Run(work, App, "/Target=out");
            Assert.Equal(1, run.Code);
            Assert.Contains("ERROR: No Source Specified. [:]", run.Output);

            run = Programs.Run(work, App, "/Source=missing.pdf");
            Assert.Equal(1, run.Code);
            Assert.Contains("ERROR: The source file you provided does not exist. [:]", run.Output);

            Programs.MakePdf(Path.Combine(work, "in", "a.pdf"), "Locked text");
            Programs.Protect(Path.Combine(work, "in", "a.pdf"), "right");
            Programs.MakePdf(Path.Combine(work, "in", "b.pdf"), "Open text");

            // A page number that is not a number is refused before the file is read.
            run = Programs.Run(work, App, "/Source=in/b.pdf", "/PageNumber=two");
            Assert.Equal(1, run.Code);
            Assert.Contains("PageNumber is a wrong format", run.Output);

            // b.pdf has one page, so page 3 is out of range.
            run = Programs.Run(work, App, "/Source=in/b.pdf", "/Target=range", "/PageNumber=3");
            Assert.Equal(1, run.Code);
            Assert.Contains("ERROR: Page 3 is out of range", run.Output);

            // a.pdf opens with right, not with wrong; without /OnErrorContinue that failure ends
            // the job with exit code 1.
            run = Programs.Run(work, App, "/Source=in", "/SourceType=folder", "/Target=stop", "/Password=wrong");
            Assert.Equal(1, run.Code);
            Assert.Contains("ERROR: a.pdf is protected", run.Output);
            Assert.Contains("Halting Job", run.Output);

            // With /OnErrorContinue the locked file is skipped, the open one is still converted,
            // and the exit code stays 0.
            run = Programs.Run(work, App, "/Source=in", "/SourceType=folder", "/Target=go", "/Password=wrong", "/OnErrorContinue");
            Assert.Equal(0, run.Code);
            Assert.False(File.Exists(Path.Combine(work, "go", "a.txt")));
            Assert.Contains("Open text", File.ReadAllText(Path.Combine(work, "go", "b.txt")));
        }
    }
}
