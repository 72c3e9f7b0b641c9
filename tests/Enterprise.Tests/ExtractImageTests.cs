/*
 * Builds a two-page PDF with one image per page and runs the image extraction program on it,
 * checking the file names, pixel sizes and formats it writes. One test covers a single file and a
 * tree; the other covers the options that pick a page, name the files and add a key, and the error
 * for a missing prefix. Names lists the written files in a fixed order so each check can compare
 * whole arrays.
 */
using System.IO;
using PdfSharpCore.Drawing;
using PdfSharpCore.Pdf;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using Xunit;

namespace Enterprise.Tests
{
    public class ExtractImageTests
    {
        const string App = "002_ExtractImages/ExtractImage";

        /// <summary>
        /// A PDF with a 40x30 PNG image on page 1 and a 64x48 JPEG on page 2.
        /// </summary>
        static void MakePicturePdf(string path)
        {
            PdfDocument document = new PdfDocument();
            // false first, so page 1 gets the PNG and page 2 the JPEG.
            foreach (bool jpeg in new[] { false, true })
            {
                MemoryStream stream = new MemoryStream();
                using (Image<Rgb24> image = new Image<Rgb24>(jpeg ? 64 : 40, jpeg ? 48 : 30, new Rgb24(200, 30, 30)))
                {
                    // The JPEG is encoded as JPEG here so the test can check the program writes it
                    // out without converting it.
                    if (jpeg) image.SaveAsJpeg(stream);
                    else image.SaveAsPng(stream);
                }
                PdfPage page = document.AddPage();
                // The factory hands out a fresh stream over a copy of the bytes on each call,
                // starting at position 0, since the stream written above sits at its end.
                using (XGraphics gfx = XGraphics.FromPdfPage(page))
                    gfx.DrawImage(XImage.FromStream(() => new MemoryStream(stream.ToArray())), 50, 50);
            }
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            document.Save(path);
        }

        [Fact]
        public void ExtractsEachImageOfAPdfIntoAFile()
        {
            string work = Programs.NewFolder();
            MakePicturePdf(Path.Combine(work, "in", "pics.pdf"));
            MakePicturePdf(Path.Combine(work, "in", "sub", "more.pdf"));

            // With %filename the prefix becomes the source name without extension, and each image
            // is named prefix_page with an extension matching its format.
            var run = Programs.Run(work, App, "/Source=in/pics.pdf", "/Target=out", "/Prefix=%filename");
            Assert.Equal(0, run.Code);
            Assert.Equal(new[] { "pics_1.png", "pics_2.jpg" }, Names(Path.Combine(work, "out")));
            IImageInfo png = Image.Identify(Path.Combine(work, "out", "pics_1.png"));
            IImageInfo jpg = Image.Identify(Path.Combine(work, "out", "pics_2.jpg"));
            Assert.Equal((40, 30), (png.Width, png.Height));
            Assert.Equal((64, 48), (jpg.Width, jpg.Height));
            // The extension alone would not prove the format, so the bytes are checked to be JPEG.
            Assert.Equal("JPEG", Image.DetectFormat(Path.Combine(work, "out", "pics_2.jpg")).Name);

            Programs.Run(work, App, "/Source=in", "/SourceType=tree", "/Target=tree", "/Prefix=%filename");
            Assert.Equal(new[] { "more_1.png", "more_2.jpg" }, Names(Path.Combine(work, "tree", "sub")));
        }

        [Fact]
        public void PageNumberAddKeyAndPrefix()
        {
            string work = Programs.NewFolder();
            MakePicturePdf(Path.Combine(work, "pics.pdf"));

            // Only page 2 is extracted; %FileName in another case shows the token is matched
            // regardless of case.
            Programs.Run(work, App, "/Source=pics.pdf", "/Target=page", "/Prefix=%FileName", "/PageNumber=2");
            Assert.Equal(new[] { "pics_2.jpg" }, Names(Path.Combine(work, "page")));
            Programs.Run(work, App, "/Source=pics.pdf", "-Target", "page:2", "/Prefix=%FileName", "/PageNumber=2");
            Assert.Equal(new[] { "pics_2.jpg" }, Names(Path.Combine(work, "page:2")));

            // AddKey adds a second number to each name; with one image per page both numbers are
            // equal here.
            Programs.Run(work, App, "/Source=pics.pdf", "/Target=key", "/Prefix=img", "/AddKey");
            Assert.Equal(new[] { "img_1_1.png", "img_2_2.jpg" }, Names(Path.Combine(work, "key")));

            // Without /Prefix there is no name to build, so the run fails.
            var run = Programs.Run(work, App, "/Source=pics.pdf", "/Target=out");
            Assert.Equal(1, run.Code);
            Assert.Contains("ERROR: No Prefix Specified. [:]", run.Output);
        }

        static string[] Names(string folder)
        {
            string[] names = Directory.GetFiles(folder);
            for (int i = 0; i < names.Length; i++)
                names[i] = Path.GetFileName(names[i]);
            // Ordinal sorting makes the order independent of file system listing and culture.
            System.Array.Sort(names, System.StringComparer.Ordinal);
            return names;
        }
    }
}
