/*
 * Makes plain images with ImageSharp and runs the image-to-PDF program in two operations: one PDF
 * per image, and one PDF per folder with a page for each image. Page sizes are read back with
 * PdfPig and compared in points, which shows each page takes the size of its image. The last test
 * covers the missing target, an unknown operation and a folder with no images.
 */
using System.IO;
using System.Linq;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using Xunit;

namespace Enterprise.Tests
{
    public class ImageToPdfTests
    {
        const string App = "004_ImageToPdf/ImageToPdf";

        /// <summary>
        /// Written by ImageSharp at its 96 dpi, so a page is 3/4 of the pixel size in points.
        /// </summary>
        static void MakeImage(string path, int width, int height)
        {
            // The folder is made first because some images go into a subfolder.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (Image<Rgb24> image = new Image<Rgb24>(width, height, new Rgb24(30, 120, 200)))
                image.Save(path);
        }

        static double[][] PageSizes(string path)
        {
            // Sizes are rounded to whole points so they can be compared with exact values.
            using (var document = UglyToad.PdfPig.PdfDocument.Open(path))
                return document.GetPages().Select(page => new[] { System.Math.Round(page.Width), System.Math.Round(page.Height) }).ToArray();
        }

        [Fact]
        public void ConvertsEachImageIntoAPdfOfItsSize()
        {
            string work = Programs.NewFolder();
            MakeImage(Path.Combine(work, "in", "a.png"), 120, 80);
            MakeImage(Path.Combine(work, "in", "sub", "s.jpg"), 40, 40);
            // A file that is not an image, which every run must skip.
            File.WriteAllText(Path.Combine(work, "in", "notes.txt"), "not an image");

            var run = Programs.Run(work, App, "/Operation=ConvertImageToPDF", "/Source=in/a.png", "/Target=out");
            Assert.Equal(0, run.Code);
            // 120 x 80 pixels at 96 dpi is 120 * 72 / 96 = 90 by 80 * 72 / 96 = 60 points.
            Assert.Equal(new[] { new[] { 90.0, 60.0 } }, PageSizes(Path.Combine(work, "out", "a.pdf")));

            // Folder mode reads only the top level and skips notes.txt, so the one image there
            // gives the one PDF.
            Programs.Run(work, App, "/Operation=ConvertImageToPDF", "/Source=in", "/SourceType=folder", "/Target=folder");
            Assert.Equal(new[] { "a.pdf" }, Directory.GetFiles(Path.Combine(work, "folder")).Select(Path.GetFileName));

            Programs.Run(work, App, "/Operation=ConvertImageToPDF", "/Source=in", "/SourceType=tree", "/Target=tree");
            // s.jpg, 40 x 40 pixels, becomes a 30 x 30 point page under the matching subfolder.
            Assert.Equal(new[] { new[] { 30.0, 30.0 } }, PageSizes(Path.Combine(work, "tree", "sub", "s.pdf")));
        }

        [Fact]
        public void MergesAFolderOfImagesIntoOnePdf()
        {
            string work = Programs.NewFolder();
            MakeImage(Path.Combine(work, "in", "a.png"), 120, 80);
            MakeImage(Path.Combine(work, "in", "b.jpg"), 160, 120);
            MakeImage(Path.Combine(work, "in", "c.bmp"), 80, 40);
            MakeImage(Path.Combine(work, "in", "d.tif"), 40, 80);
            // An image in a subfolder, which a folder merge must leave out.
            MakeImage(Path.Combine(work, "in", "sub", "s.png"), 40, 40);
            // WBMP type 0, 16 x 8 pixels, no resolution: left half black, right half white.
            byte[] wbmp = new byte[] { 0, 0, 16, 8 }.Concat(Enumerable.Repeat(new byte[] { 0x00, 0xFF }, 8).SelectMany(row => row)).ToArray();
            File.WriteAllBytes(Path.Combine(work, "in", "e.wbmp"), wbmp);
            File.WriteAllText(Path.Combine(work, "in", "notes.txt"), "not an image");

            // The merged PDF is named after the source folder, with one page per image in file
            // name order a to e.
            var run = Programs.Run(work, App, "/Operation=MergeFolderOfImagesToPDF", "/Source=in", "/Target=out");
            Assert.Equal(0, run.Code);
            // b, c and d follow the 3/4 rule, for example 160 x 120 pixels to 120 x 90 points; the
            // WBMP with no resolution keeps one point per pixel, 16 x 8.
            double[][] expected = { new[] { 90.0, 60.0 }, new[] { 120.0, 90.0 }, new[] { 60.0, 30.0 }, new[] { 30.0, 60.0 }, new[] { 16.0, 8.0 } };
            Assert.Equal(expected, PageSizes(Path.Combine(work, "out", "in.pdf")));

            // In tree mode each folder gets its own merged PDF named after it, and the top one
            // still holds only its own five images.
            Programs.Run(work, App, "/Operation=MergeFolderOfImagesToPDF", "/Source=in", "/SourceType=tree", "/Target=tree");
            Assert.Equal(5, PageSizes(Path.Combine(work, "tree", "in.pdf")).Length);
            Assert.Equal(new[] { new[] { 30.0, 30.0 } }, PageSizes(Path.Combine(work, "tree", "sub", "sub.pdf")));
        }

        [Fact]
        public void RefusesNoTargetAnUnknownOperationAndAFolderWithoutImages()
        {
            string work = Programs.NewFolder();
            Directory.CreateDirectory(Path.Combine(work, "empty"));

            // The missing target is reported even though the folder is also empty, so the target
            // is checked first.
            var run = Programs.Run(work, App, "/Operation=MergeFolderOfImagesToPDF", "/Source=empty");
            Assert.Equal(1, run.Code);
            Assert.Contains("ERROR: No Target Specified. [:]", run.Output);

            // The rejected operation name is quoted in the message.
            run = Programs.Run(work, App, "/Operation=Flatten", "/Source=empty", "/Target=out");
            Assert.Equal(1, run.Code);
            Assert.Contains("ERROR: Operation \"Flatten\" is not valid. [:]", run.Output);

            run = Programs.Run(work, App, "/Operation=MergeFolderOfImagesToPDF", "/Source=empty", "/Target=out");
            Assert.Equal(1, run.Code);
            Assert.Contains("ERROR: There is no image file in the folder", run.Output);
        }
    }
}
