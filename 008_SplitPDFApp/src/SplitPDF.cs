/*
 * Splits PDF files from the command line with the toolkit's splitter, choosing page ranges,
 * top-level bookmarks or fixed-size chunks. Main reads every setting into shared static fields
 * through GetParameters, checks them in ValidateCommand, sets the license key from license.txt and
 * then calls ProcessSource. ProcessSource hands one file, the PDFs at the top of a folder, or all
 * PDFs in a folder tree to RunCommand, one document at a time. GetParameters must run before the
 * other steps, because they read only those fields. Every validation failure goes through Usage,
 * which prints the option list and ends the process with exit code 1.
 */
using Aquaforest.PDF;
using System;
using System.Collections.Generic;
using System.IO;

namespace SplitPDFApp
{
    class SplitPDF
    {
        private static String Operation = null;
        private static String Source = null;
        private static String SourceType = null;
        private static String Target = null;
        private static String Prefix = null;
        /// <summary>
        /// First page passed to SplitByRepeatingNumber in the NormalSplit operation.
        /// </summary>
        private static int StartPage = 1;
        /// <summary>
        /// The value -1 means "up to the last page"; RunCommand swaps in the document's page count.
        /// </summary>
        private static int EndPage = -1;
        private static int SplitNumber = 1;
        private static String Password = null;
        /// <summary>
        /// Range text passed to the splitter for the PageRange operation; it defaults to "1".
        /// </summary>
        private static String PageRange = "1";
        /// <summary>
        /// The value -1 splits by PageRange once; any other value selects
        /// SplitByRepeatingPageRanges with this number.
        /// </summary>
        private static int RepeatRange = -1;
        /// <summary>
        /// Indexed by parameter name in GetStringParameter; a non-null value there overrides the
        /// App.config setting.
        /// </summary>
        private static Arguments CommandLine = null;
        /// <summary>
        /// Decides whether RunCommand skips a document that fails or ends the whole run.
        /// </summary>
        private static Boolean OnErrorContinue = false;

        /// <summary>
        /// WriteMessage prints the enum name as the message label, except that FILE_ERROR is shown
        /// as ERROR and BANNER prints nothing.
        /// </summary>
        private enum MessageTypes
        {
            //0
            PROCESSING,
            //1
            INFORMATION,
            //2
            WARNING,
            //3
            ERROR,
            //4
            FILE_ERROR,
            //5
            BANNER,
            //6
            CONVERSION_ERROR
        }

        /// <summary>
        /// The order matters: parameters are read, then validated, then the license key is set
        /// before any PDFDocument is opened.
        /// </summary>
        static void Main(string[] args)
        {
            Console.WriteLine("SplitPDF.exe (C) Sample Vendor Ltd 2013");

            try
            {
                // An empty argument list makes args[0] throw IndexOutOfRangeException; the
                // handler below asks for valid arguments, prints usage and exits.
                if (args[0].ToLower() == "help") Usage();
                CommandLine = new Arguments(args);
                GetParameters();
                ValidateCommand();
                // GetLicenseKey returns null when license.txt cannot be read, so the toolkit then
                // gets a null key.
                PDFToolkit.LicenseKey = GetLicenseKey();
                ProcessSource();
            }
            catch (IndexOutOfRangeException)
            {
                WriteMessage(MessageTypes.ERROR, "Provide valid arguements.", "", "");
                Usage();
            }
            catch (Exception ex)
            {
                WriteMessage(MessageTypes.ERROR, ex.Message, "", "");
                Usage();
            }

        }

        /// <summary>
        /// Without a Target, each source path is also passed to RunCommand as its target path.
        /// </summary>
        private static void ProcessSource()
        {
            String[] pdfFiles = null;

            // An unset SourceType is treated as "file"; values are compared case-insensitively,
            // and ValidateCommand refuses any other value.
            if (SourceType == null || SourceType.ToLower() == "file")
            {
                if (File.Exists(Source))
                    RunCommand(Source, Target != null ? GetTargetFileName(Source) : Source);
                else
                {
                    // ValidateCommand has already checked that the file exists, so this message
                    // only appears if the file disappears in between; the run then ends without an
                    // error code.
                    WriteMessage(MessageTypes.FILE_ERROR, Source + " does not exist.", "", "");
                }
            }
            else if (SourceType != null && SourceType.ToLower() == "folder")
            {
                if (Directory.Exists(Source))
                {
                    // Only PDFs directly inside Source are taken; the "tree" branch below uses
                    // AllDirectories to include subfolders.
                    pdfFiles = Directory.GetFiles(Source, "*.pdf", SearchOption.TopDirectoryOnly);
                    foreach (String filepath in pdfFiles)
                    {
                        RunCommand(filepath, Target != null ? GetTargetFileName(filepath) : filepath);
                    }
                }
            }
            else if (SourceType != null && SourceType.ToLower() == "tree")
            {
                if (Directory.Exists(Source))
                {
                    pdfFiles = Directory.GetFiles(Source, "*.pdf", SearchOption.AllDirectories);
                    foreach (String filepath in pdfFiles)
                    {
                        RunCommand(filepath, Target != null ? GetTargetFileName(filepath) : filepath);
                    }
                }
            }
        }

        /// <summary>
        /// Opens one PDF, with the password if one was given, and runs the chosen split. Failures
        /// are reported and then either skipped or end the run, depending on OnErrorContinue.
        /// </summary>
        private static void RunCommand(String source, String target)
        {
            Console.WriteLine("Splitting : " + Path.GetFullPath(source));
            PDFDocument pdfDocument = null;
            try
            {
                if (Password == null) pdfDocument = new PDFDocument(source);
                else pdfDocument = new PDFDocument(source, Password);

                PDFSplitter splitter = new PDFSplitter(pdfDocument);

                // For a target built by GetTargetFileName, this is the expanded prefix. For
                // example, the prefix "%filename_part" and the file b.pdf give "b_part".
                splitter.OutputFileName = Path.GetFileNameWithoutExtension(target);
                splitter.OutputFilePath = target;

                // For a 10-page document with the defaults StartPage 1 and EndPage -1 and a
                // SplitNumber of 3, the call below receives 1, 10 and 3.
                int endPage = (EndPage == -1) ? pdfDocument.NumberOfPages : EndPage;

                // The match is case-sensitive, like the check in ValidateCommand, so only these
                // exact three names reach a split.
                switch (Operation)
                {
                    case "PageRange":
                        if (RepeatRange == -1)
                            splitter.SplitByPageRanges(PageRange);
                        else
                            splitter.SplitByRepeatingPageRanges(PageRange, RepeatRange);
                        break;
                    case "Bookmark":
                        splitter.SplitByTopLevelBookmarks();
                        break;
                    case "NormalSplit":
                        splitter.SplitByRepeatingNumber(StartPage, endPage, SplitNumber);
                        break;
                }
                pdfDocument.Close();

            }
            catch (Exception ex)
            {
                // The document may still be null here if opening it threw, which is why it is
                // checked before Close.
                if (pdfDocument != null) pdfDocument.Close();
                WriteMessage(MessageTypes.ERROR, ex.Message, "", "");
                // A failed file is reported and skipped when OnErrorContinue is true; otherwise
                // the whole run stops with exit code 1.
                if (!OnErrorContinue)
                {
                    WriteMessage(MessageTypes.INFORMATION, "Halting Job Because Continue On Error is set to false", "", "");
                    Environment.Exit(1);
                }
            }

        }
        /// <summary>
        /// Reads license.txt relative to the current working directory and trims surrounding
        /// whitespace. Any read failure returns null instead of throwing.
        /// </summary>
        private static String GetLicenseKey()
        {
            String written;
            try
            {
                using (StreamReader sr = new StreamReader("license.txt"))
                {
                    written = sr.ReadToEnd();
                }
            }
            catch (Exception)
            {
                return null;
            }

            return written.Trim();
        }

        /// <summary>
        /// Checks each setting in turn; because Usage exits, only the first problem found is
        /// reported. Target is not checked here, but in GetTargetFileName.
        /// </summary>
        private static void ValidateCommand()
        {
            List<String> OpsList = new List<string>()
            {
                "PageRange",
                "Bookmark",
                "NormalSplit"
            };

            // Operation names are compared case-sensitively, so "pagerange" is rejected.
            if (Operation == null)
            {
                WriteMessage(MessageTypes.FILE_ERROR, "No Operation Specified.", "", "");
                Usage();
            }
            else if (!OpsList.Contains(Operation))
            {
                WriteMessage(MessageTypes.FILE_ERROR, "Operation \"" + Operation + "\" is not valid.", "", "");
                Usage();
            }

            if (Source == null)
            {
                WriteMessage(MessageTypes.FILE_ERROR, "No Source Specified.", "", "");
                Usage();
            }

            if (Prefix == null)
            {
                WriteMessage(MessageTypes.FILE_ERROR, "No Prefix Specified.", "", "");
                Usage();
            }

            // SourceType is lower-cased before the comparison, so "Folder" is accepted.
            if (SourceType != null && !new List<string>() { "file", "folder", "tree" }.Contains(SourceType.ToLower()))
            {
                WriteMessage(MessageTypes.FILE_ERROR, "Source Type \"" + SourceType + "\" is not valid.", "", "");
                Usage();
            }

            // Any SourceType other than "file" or unset is checked as a folder.
            if ((SourceType == null) || (SourceType.ToLower() == "file"))
            {
                if (!File.Exists(Source))
                {
                    WriteMessage(MessageTypes.FILE_ERROR, "The source file you provided does not exist.", "", "");
                    Usage();
                }
            }
            else
            {
                if (!Directory.Exists(Source))
                {
                    WriteMessage(MessageTypes.FILE_ERROR, "The source folder you provided does not exist.", "", "");
                    Usage();
                }
            }


        }

        /// <summary>
        /// Returns the App.config value, or the command-line value when one is given, or null when
        /// neither exists. A configuration error ends the process with exit code 1.
        /// </summary>
        private static String GetStringParameter(String ParameterName)
        {
            String Result = null;
            try
            {
                if (System.Configuration.ConfigurationManager.AppSettings.Get(ParameterName) != null)
                    //Got value from App.config
                    Result = System.Configuration.ConfigurationManager.AppSettings.Get(ParameterName);

                if (CommandLine[ParameterName] != null)
                    Result = CommandLine[ParameterName];
            }
            catch (Exception ex)
            {
                WriteMessage(MessageTypes.ERROR, ex.Message, "", "");
                Environment.Exit(1);
            }

            return Result;
        }

        /// <summary>
        /// Only non-null values replace the field defaults, so options that are not given keep
        /// their initial values.
        /// </summary>
        private static void GetParameters()
        {
            String Parameter = "";
            Parameter = GetStringParameter("Operation");
            if (Parameter != null)
            {
                Operation = Parameter;
            }

            Parameter = GetStringParameter("Source");
            if (Parameter != null)
            {
                Source = Parameter;
            }

            Parameter = GetStringParameter("SourceType");
            if (Parameter != null)
            {
                SourceType = Parameter;
            }

            Parameter = GetStringParameter("Target");
            if (Parameter != null)
            {
                Target = Parameter;
            }

            Parameter = GetStringParameter("Prefix");
            if (Parameter != null)
            {
                Prefix = Parameter;
            }


            // A non-numeric value such as "three" prints this message and then exits through
            // Usage; the same holds for StartPage, EndPage and RepeatRange.
            Parameter = GetStringParameter("SplitNumber");
            try
            {

                if (Parameter != null)
                {
                    SplitNumber = int.Parse(Parameter);
                }
            }
            catch (Exception)
            {
                Console.WriteLine("SplitNumber is a wrong format");
                Usage();
            }

            Parameter = GetStringParameter("StartPage");
            try
            {

                if (Parameter != null)
                {
                    StartPage = int.Parse(Parameter);
                }
            }
            catch (Exception)
            {
                Console.WriteLine("StartPage is a wrong format");
                Usage();
            }

            Parameter = GetStringParameter("EndPage");
            try
            {

                if (Parameter != null)
                {
                    EndPage = int.Parse(Parameter);
                }
            }
            catch (Exception)
            {
                Console.WriteLine("EndPage is a wrong format");
                Usage();
            }

            Parameter = GetStringParameter("Password");
            if (Parameter != null)
            {
                Password = Parameter;
            }

            Parameter = GetStringParameter("PageRange");
            if (Parameter != null)
            {
                PageRange = Parameter;
            }

            Parameter = GetStringParameter("RepeatRange");
            try
            {

                if (Parameter != null)
                {
                    RepeatRange = int.Parse(Parameter);
                }
            }
            catch (Exception)
            {
                Console.WriteLine("RepeatRange is a wrong format");
                Usage();
            }

            // Any value except "false", in any case, turns the option on; "no" or "0" also enables
            // it.
            Parameter = GetStringParameter("OnErrorContinue");
            if (Parameter != null)
            {
                if (Parameter.ToLower() == "false") OnErrorContinue = false;
                else OnErrorContinue = true;
            }
        }

        /// <summary>
        /// Builds the output path for one source PDF under Target: it keeps the file's folder
        /// relative to Source, creates that folder if needed, and appends the prefix with
        /// "%filename" expanded.
        /// </summary>
        private static string GetTargetFileName(String filepath)
        {
            String targetDirectory = String.Empty;
            // A Target such as "out.pdf" has an extension, so it is rejected as a file name and
            // Usage exits.
            if (!Path.HasExtension(Target))
            {
                targetDirectory = Target;
            }
            else
            {
                Console.WriteLine("Target Directory cant be a filename.");
                Usage();
            }

            String targetFileNamePrefix = String.Empty;
            // Source files passed in here have been found on disk already, so the else branch is
            // reached only for a path that no longer exists, and the prefix is then used
            // unexpanded.
            if (File.Exists(filepath))
            {
                // The "%filename" token matches in any case; the rest of the prefix and the
                // inserted file name keep their own case.
                targetFileNamePrefix = Prefix.Replace("%filename", Path.GetFileNameWithoutExtension(filepath), StringComparison.OrdinalIgnoreCase);
            }
            else
            {
                targetFileNamePrefix = Prefix;
            }

            // Strips the source folder plus a separator so the file's relative path is kept under
            // Target; for Source "C:\in" and file "C:\in\a\b.pdf" the result is Target\a\b.pdf. A
            // file directly passed as Source has no such prefix, which is why the next line
            // handles it separately.
            String targetFileDirectory = Path.Combine(targetDirectory, filepath.Replace(Source + Path.DirectorySeparatorChar, ""));

            // In file mode filepath equals Source, so the output goes directly into Target.
            if (Source == filepath) targetFileDirectory = targetDirectory;

            String createDir = String.Empty;
            // A path that still ends in a file name, such as Target\a\b.pdf, yields its parent
            // Target\a; a path without an extension is used as the folder itself.
            if (Path.GetExtension(targetFileDirectory).StartsWith(".")) // if file
            {
                createDir = Path.GetDirectoryName(targetFileDirectory);
            }
            else
            { //if folder
                createDir = targetFileDirectory;
            }


            // A failure creating the directory is reported, and the splitter's write then fails
            // too.
            if (!Directory.Exists(createDir))
            {
                try
                {
                    Directory.CreateDirectory(createDir);
                    Console.WriteLine(createDir);
                }
                catch (Exception ex)
                {
                    WriteMessage(MessageTypes.ERROR, ex.Message, "", "");
                }
            }

            // For Source "C:\in", the file "C:\in\a\b.pdf" and the prefix "%filename_part", this
            // returns Target\a\b_part.
            return Path.Combine(createDir, targetFileNamePrefix);

        }

        /// <summary>
        /// Prints one line shaped "LABEL: text [:]". MessageObject gets a leading space when it is
        /// not empty, and MessageID follows the label; every caller here passes empty strings for
        /// both.
        /// </summary>
        private static void WriteMessage(MessageTypes MessageType, String MessageText, String MessageObject, String MessageID)
        {
            if (MessageObject != "") MessageObject = " " + MessageObject;

            if (MessageType != MessageTypes.BANNER)
            {
                if (MessageType == MessageTypes.FILE_ERROR)
                {
                    Console.WriteLine("{0}{3}: {1}{2} [{4}:{5}]", "ERROR", MessageText, MessageObject, MessageID, "", "");
                }
                else
                    Console.WriteLine("{0}{3}: {1}{2} [{4}:{5}]", MessageType, MessageText, MessageObject, MessageID, "", "");
            }
        }

        /// <summary>
        /// Prints each option on its own line and always ends the process with exit code 1, even
        /// for "help". Callers never continue past this call.
        /// </summary>
        private static void Usage()
        {
            List<String> UsageList = new List<string>()
                {
                "USAGE: SplitPDFApp.exe  [options] input...",
                "/Operation=  (PageRange,Bookmark,NormalSplit)",
                "/Source=",
                "/SourceType= (file,folder,tree)",
                "/Target=",
                "/Prefix=",
                "/SplitNumber=",
                "/StartPage=",
                "/EndPage=",
                "/Password=",
                "/PageRange=",
                "/RepeatRange=",
                "/OnErrorContinue"
            };

            foreach (String item in UsageList)
            {
                Console.WriteLine(item);
            }

            Environment.Exit(1);
        }
    }
}
