// Stand-in for the PDF toolkit library the programs were written against: the PDFs of a folder
// merged into one, their pages copied with PdfSharpCore.
using System;
using System.IO;
using System.Linq;
using PdfSharpCore.Pdf;

namespace Aquaforest.PDF
{
    public class PDFMerger
    {
        /// <summary>
        /// The PDFs in folder (and below it with includeSubfolders), in name order, every page of
        /// each in order, into one PDF at target.
        /// </summary>
        public void MergeFolderOfPDFs(string folder, string target, bool includeSubfolders)
        {
            string[] files = Directory.GetFiles(folder, "*.pdf", includeSubfolders ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly)
                .OrderBy(file => file, StringComparer.Ordinal)
                .ToArray();
            if (files.Length == 0)
                throw new FileNotFoundException("There is no PDF file in the folder " + folder + ".");

            PdfSharpCore.Pdf.PdfDocument merged = new PdfSharpCore.Pdf.PdfDocument();
            foreach (string file in files)
            {
                PdfSharpCore.Pdf.PdfDocument source;
                try
                {
                    source = new PDFDocument(file).Import();
                }
                catch (Exception e)
                {
                    throw new IOException(Path.GetFileName(file) + " cannot be opened: " + e.Message, e);
                }
                foreach (PdfPage page in source.Pages)
                    merged.AddPage(page);
            }
            PDFToolkit.Save(merged, target);
        }
    }
}
