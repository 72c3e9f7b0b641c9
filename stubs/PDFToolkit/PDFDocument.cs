// Stand-in for the PDF toolkit library the programs were written against: an open PDF. It reads
// the file's bytes when it opens, reads text with PdfPig and hands its pages to PdfSharpCore for
// writing.
using System;
using System.IO;
using System.Text;
using PdfSharpCore.Pdf.IO;
using UglyToad.PdfPig;
using UglyToad.PdfPig.DocumentLayoutAnalysis.TextExtractor;
using UglyToad.PdfPig.Exceptions;

namespace Aquaforest.PDF
{
    public class PDFDocument
    {
        private readonly string FilePath;
        private byte[] Bytes;
        private readonly string Password;

        public PDFDocument(string path) : this(path, null)
        {
        }

        /// <summary>
        /// A protected PDF opens with its user or owner password; a wrong or missing one throws.
        /// </summary>
        public PDFDocument(string path, string password)
        {
            FilePath = path;
            Password = password;
            Bytes = File.ReadAllBytes(path);
            using (UglyToad.PdfPig.PdfDocument document = Read())
                NumberOfPages = document.NumberOfPages;
        }

        public int NumberOfPages { get; }

        /// <summary>
        /// The text of every page in page order, in reading order within each page.
        /// </summary>
        public string GetText()
        {
            StringBuilder text = new StringBuilder();
            using (UglyToad.PdfPig.PdfDocument document = Read())
            {
                foreach (var page in document.GetPages())
                    text.AppendLine(ContentOrderTextExtractor.GetText(page));
            }
            return text.ToString();
        }

        public string GetText(int page)
        {
            using (UglyToad.PdfPig.PdfDocument document = Read())
                return ContentOrderTextExtractor.GetText(document.GetPage(CheckPage(page)));
        }

        public void Close()
        {
            Bytes = null;
        }

        internal int CheckPage(int page)
        {
            if (page < 1 || page > NumberOfPages)
                throw new ArgumentException("Page " + page + " is out of range: " + Path.GetFileName(FilePath) + " has " + NumberOfPages + " pages.");
            return page;
        }

        internal UglyToad.PdfPig.PdfDocument Read()
        {
            try
            {
                return UglyToad.PdfPig.PdfDocument.Open(Bytes, new ParsingOptions { Password = Password ?? string.Empty });
            }
            catch (PdfDocumentEncryptedException)
            {
                throw new UnauthorizedAccessException(Path.GetFileName(FilePath) + " is protected and the password given is missing or wrong.");
            }
        }

        /// <summary>
        /// The document opened by PdfSharpCore, for its pages to be copied into a new document.
        /// </summary>
        internal PdfSharpCore.Pdf.PdfDocument Import()
        {
            return PdfReader.Open(new MemoryStream(Bytes), Password, PdfDocumentOpenMode.Import);
        }

        /// <summary>
        /// A new, unprotected document holding a copy of every page, to draw on and write.
        /// </summary>
        internal PdfSharpCore.Pdf.PdfDocument Copy()
        {
            PdfSharpCore.Pdf.PdfDocument copy = new PdfSharpCore.Pdf.PdfDocument();
            foreach (PdfSharpCore.Pdf.PdfPage page in Import().Pages)
                copy.AddPage(page);
            return copy;
        }
    }
}
