// Stand-in for the PDF toolkit library the programs were written against: the images of a PDF,
// read with PdfPig, written into image files. A JPEG is written as it is stored; any other image
// is written as PNG.
using System;
using System.IO;
using UglyToad.PdfPig.Content;

namespace Aquaforest.PDF
{
    public class PDFImageExtractor
    {
        private readonly PDFDocument Document;

        public PDFImageExtractor(PDFDocument document)
        {
            Document = document;
        }

        public void ExtractImages(string target, string prefix, bool addKey)
        {
            Extract(target, prefix, addKey, 0);
        }

        public void ExtractImages(string target, string prefix, bool addKey, int pageNumber)
        {
            Extract(target, prefix, addKey, Document.CheckPage(pageNumber));
        }

        /// <summary>
        /// Writes into the folder that holds target, as prefix_n (prefix_page_n with addKey), n
        /// counting the document's images from 1. A page of 0 means every page.
        /// </summary>
        private void Extract(string target, string prefix, bool addKey, int onlyPage)
        {
            string folder = Path.GetDirectoryName(Path.GetFullPath(target));
            Directory.CreateDirectory(folder);
            int count = 0;
            using (var document = Document.Read())
            {
                foreach (Page page in document.GetPages())
                {
                    foreach (IPdfImage image in page.GetImages())
                    {
                        count++;
                        if (onlyPage != 0 && page.Number != onlyPage)
                            continue;
                        string name = Path.Combine(folder, addKey ? prefix + "_" + page.Number + "_" + count : prefix + "_" + count);
                        byte[] raw = image.RawBytes.ToArray();
                        if (raw.Length > 1 && raw[0] == 0xFF && raw[1] == 0xD8)
                            File.WriteAllBytes(name + ".jpg", raw);
                        else if (image.TryGetPng(out byte[] png))
                            File.WriteAllBytes(name + ".png", png);
                        else
                            throw new NotSupportedException("Image " + count + " on page " + page.Number + " is stored in a form that cannot be written as PNG.");
                    }
                }
            }
        }
    }
}
