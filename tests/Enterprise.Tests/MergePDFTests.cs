/*
 * Runs the PDF merge program on folders of PDFs made by Programs.MakePdf and checks the merged
 * page order, the output name, tree output and the rejection of a single-file source. The second
 * test shows that an empty folder in a tree halts the job unless /OnErrorContinue is given.
 */
using System.IO;
using Xunit;

namespace Enterprise.Tests
{
    public class MergePDFTests
    {
        const string App = "005_MergePDFApp/MergePDF";

        [Fact]
        public void MergesTheFolderPdfsInNameOrder()
        {
            string work = Programs.NewFolder();
            // b.pdf is written before a.pdf so the test checks name order, not creation order.
            Programs.MakePdf(Path.Combine(work, "in", "b.pdf"), "b one", "b two", "b three");
            Programs.MakePdf(Path.Combine(work, "in", "a.pdf"), "a one", "a two");

            var run = Programs.Run(work, App, "/Source=in", "/Target=out");
            Assert.Equal(0, run.Code);
            string[] pages = Programs.PageTexts(Path.Combine(work, "out", "in.pdf"));
            // The first line of each page is its own text, so pages of a.pdf must come before
            // those of b.pdf.
            Assert.Equal(new[] { "a one", "a two", "b one", "b two", "b three" }, System.Array.ConvertAll(pages, page => page.Split('\n')[0]));

            Programs.Run(work, App, "/Source=in", "-Target", "out:1");
            Assert.Equal(5, Programs.PageTexts(Path.Combine(work, "out:1", "in.pdf")).Length);

            // Merging needs a folder, so the file source type is refused.
            run = Programs.Run(work, App, "/Source=in/a.pdf", "/SourceType=file", "/Target=file");
            Assert.Equal(1, run.Code);
            Assert.Contains("ERROR: Source Type \"file\" is not valid. [:]", run.Output);
        }

        [Fact]
        public void TreeOutputAndEmptyFolders()
        {
            string work = Programs.NewFolder();
            Programs.MakePdf(Path.Combine(work, "in", "a.pdf"), "a one");
            Programs.MakePdf(Path.Combine(work, "in", "sub", "c.pdf"), "c one", "c two");

            // In tree mode each folder gets a PDF named after it; the top one holds only a.pdf's
            // page.
            Programs.Run(work, App, "/Source=in", "/SourceType=tree", "/Target=tree");
            Assert.Single(Programs.PageTexts(Path.Combine(work, "tree", "in.pdf")));
            Assert.Equal(2, Programs.PageTexts(Path.Combine(work, "tree", "sub", "sub.pdf")).Length);

            // /Output replaces the folder-based name of the merged file.
            Programs.Run(work, App, "/Source=in", "/SourceType=folder", "/Target=named", "/Output=all.pdf");
            Assert.True(File.Exists(Path.Combine(work, "named", "all.pdf")));

            // An empty subfolder makes the tree run fail with exit code 1.
            Directory.CreateDirectory(Path.Combine(work, "in", "sub", "empty"));
            var run = Programs.Run(work, App, "/Source=in", "/SourceType=tree", "/Target=stop");
            Assert.Equal(1, run.Code);
            Assert.Contains("ERROR: There is no PDF file in the folder", run.Output);

            // With /OnErrorContinue the empty folder is skipped and the other folders are still
            // merged.
            run = Programs.Run(work, App, "/Source=in", "/SourceType=tree", "/Target=go", "/OnErrorContinue");
            Assert.Equal(0, run.Code);
            Assert.True(File.Exists(Path.Combine(work, "go", "sub", "sub.pdf")));
        }
    }
}
