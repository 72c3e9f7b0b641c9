/*
 * Runs the overlay program, which draws the pages of one PDF over the pages of another, and checks
 * the text of both on each output page. The second test shows how an overlay shorter than the
 * source repeats, that without a target the source is overwritten, and that a missing overlay is
 * an error.
 */
using System.IO;
using Xunit;

namespace Enterprise.Tests
{
    public class PDFOverlayTests
    {
        const string App = "006_PDFOverlayApp/PDFOverlay";

        [Fact]
        public void DrawsTheOverlayOverEveryPage()
        {
            string work = Programs.NewFolder();
            Programs.MakePdf(Path.Combine(work, "in", "doc.pdf"), "Page one", "Page two", "Page three");
            Programs.MakePdf(Path.Combine(work, "stamp.pdf"), "OVERLAY");

            // A one-page overlay must appear on all three pages of the source.
            var run = Programs.Run(work, App, "/Source=in/doc.pdf", "/Overlay=stamp.pdf", "/Target=out");
            Assert.Equal(0, run.Code);
            string[] pages = Programs.PageTexts(Path.Combine(work, "out", "doc.pdf"));
            Assert.Equal(3, pages.Length);
            string[] own = { "Page one", "Page two", "Page three" };
            for (int i = 0; i < 3; i++)
            {
                Assert.Contains(own[i], pages[i]);
                Assert.Contains("OVERLAY", pages[i]);
            }
        }

        [Fact]
        public void OverlayPagesNoTargetAndNoOverlay()
        {
            string work = Programs.NewFolder();
            Programs.MakePdf(Path.Combine(work, "doc.pdf"), "Page one", "Page two", "Page three");
            Programs.MakePdf(Path.Combine(work, "two.pdf"), "FIRST", "SECOND");

            // A two-page overlay on three pages: pages 1 and 2 get overlay pages 1 and 2, and page
            // 3 starts again at overlay page 1.
            Programs.Run(work, App, "/Source=doc.pdf", "/Overlay=two.pdf", "/Target=out");
            string[] pages = Programs.PageTexts(Path.Combine(work, "out", "doc.pdf"));
            Assert.Contains("FIRST", pages[0]);
            Assert.Contains("SECOND", pages[1]);
            Assert.DoesNotContain("FIRST", pages[1]);
            Assert.Contains("FIRST", pages[2]);
            Programs.Run(work, App, "/Source=doc.pdf", "/Overlay=two.pdf", "-Target", "out:1");
            Assert.Contains("SECOND", Programs.PageTexts(Path.Combine(work, "out:1", "doc.pdf"))[1]);

            // With no target the result replaces doc.pdf itself.
            var run = Programs.Run(work, App, "/Source=doc.pdf", "/Overlay=two.pdf");
            Assert.Equal(0, run.Code);
            Assert.Contains("SECOND", Programs.PageTexts(Path.Combine(work, "doc.pdf"))[1]);

            // Without /Overlay nothing can be drawn, so the run fails.
            run = Programs.Run(work, App, "/Source=doc.pdf", "/Target=out");
            Assert.Equal(1, run.Code);
            Assert.Contains("ERROR: No Overlay File Specified. [:]", run.Output);
        }
    }
}
