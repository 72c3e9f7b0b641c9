/*
 * Shared helpers for the program tests: each test makes a fresh temporary folder, builds input
 * PDFs in it, runs a built program there with dotnet, and reads back text, letters and pages with
 * PdfPig. The program's path is found from the solution root and the build configuration of the
 * test assembly itself. Run returns the exit code and the standard output and error joined, which
 * the tests search for messages.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using PdfSharpCore.Drawing;
using PdfSharpCore.Pdf;
using PdfSharpCore.Pdf.IO;
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.DocumentLayoutAnalysis.TextExtractor;

namespace Enterprise.Tests
{
    /// <summary>
    /// Runs a built program in its own process in a fresh working folder, and makes and reads the
    /// PDFs the tests hand it.
    /// </summary>
    static class Programs
    {
        /// <summary>
        /// The folder above the test output folder, taken as the build configuration name and used
        /// again in each program's path.
        /// </summary>
        static readonly string BuildFolder = new DirectoryInfo(AppContext.BaseDirectory).Parent.Name;
        static readonly string Root = FindRoot();

        /// <summary>
        /// Walks up from the test output folder to the first folder holding Enterprise.sln.
        /// </summary>
        static string FindRoot()
        {
            DirectoryInfo folder = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(folder.FullName, "Enterprise.sln")))
                folder = folder.Parent;
            return folder.FullName;
        }

        public static string NewFolder()
        {
            // A new GUID folder for each call, so tests never share output.
            string folder = Path.Combine(Path.GetTempPath(), "enterprise-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// program is "folder/AssemblyName", e.g. "003_ExtractTextApp/ExtractText".
        /// </summary>
        public static (int Code, string Output) Run(string work, string program, params string[] args)
        {
            string[] parts = program.Split('/');
            // Program "folder/Name" maps to Root/folder/bin/configuration/net10.0/Name.dll.
            string dll = Path.Combine(Root, parts[0], "bin", BuildFolder, "net10.0", parts[1] + ".dll");
            // Relative paths in the arguments are resolved against work, the working directory of
            // the process.
            ProcessStartInfo start = new ProcessStartInfo("dotnet") { WorkingDirectory = work, RedirectStandardOutput = true, RedirectStandardError = true };
            start.ArgumentList.Add(dll);
            foreach (string arg in args)
                start.ArgumentList.Add(arg);
            using (Process process = Process.Start(start))
            {
                // Standard output comes first and standard error after it, so a message in either
                // is found by Contains.
                string output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
                process.WaitForExit();
                return (process.ExitCode, output);
            }
        }

        /// <summary>
        /// Writes a PDF with one page per text, each text on its own line near the top.
        /// </summary>
        public static void MakePdf(string path, params string[] pageTexts)
        {
            PdfDocument document = new PdfDocument();
            foreach (string text in pageTexts)
            {
                PdfPage page = document.AddPage();
                using (XGraphics gfx = XGraphics.FromPdfPage(page))
                    gfx.DrawString(text, new XFont("Arial", 14), XBrushes.Black, 72, 72);
            }
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            document.Save(path);
        }

        public static void Protect(string path, string userPassword)
        {
            // The file is opened for modification and saved back to the same path with the user
            // password set.
            PdfDocument document = PdfReader.Open(path, PdfDocumentOpenMode.Modify);
            document.SecuritySettings.UserPassword = userPassword;
            document.Save(path);
        }

        public static string[] PageTexts(string path, string password = null)
        {
            // A null password becomes an empty string, so an unprotected file opens with no
            // password given.
            using (var document = UglyToad.PdfPig.PdfDocument.Open(path, new UglyToad.PdfPig.ParsingOptions { Password = password ?? "" }))
                return document.GetPages().Select(page => ContentOrderTextExtractor.GetText(page)).ToArray();
        }

        /// <summary>
        /// The first letter of the word on each page, or null where the page lacks it.
        /// </summary>
        public static Letter[] FirstLetters(string path, string word)
        {
            using (var document = UglyToad.PdfPig.PdfDocument.Open(path))
                return document.GetPages().Select(page => page.GetWords().FirstOrDefault(w => w.Text == word)?.Letters[0]).ToArray();
        }
    }
}
