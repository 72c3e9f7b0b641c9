/*
 * Extracts the text of PDF files to .txt files with the Aquaforest.PDF toolkit, driven by settings
 * from the application config file and the command line, the command line taking precedence. Main
 * fills shared static fields through GetParameters, checks them in ValidateCommand, loads a
 * license key from license.txt and then walks one file, one folder or a whole folder tree. Each
 * PDF goes through RunCommand, which writes either the whole text or one page's text. When a
 * target folder is given, GetTargetFileName mirrors the file's path below Source inside it. Any
 * Usage call prints the usage text and ends the process with exit code 1.
 */
namespace ExtractTextApp
{
    using System;
    using System.IO;
    using System.Configuration;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Text.RegularExpressions;
    using Aquaforest.PDF;

    /// <summary>
    /// Extracts text from PDF.
    /// </summary>
    class ExtractTextFromPdf
    {
        /// <summary>
        /// Only labels console lines: WriteMessage prints FILE_ERROR as "ERROR" and prints nothing
        /// for BANNER.
        /// </summary>
        enum MessageTypes
        {
            PROCESSING,
            INFORMATION,
            WARNING,
            ERROR,
            FILE_ERROR,
            BANNER,
            CONVERSION_ERROR
        }

        /// <summary>
        /// These statics are set once by GetParameters and read by every later step, so
        /// GetParameters must run before ValidateCommand, GetTargetFileName and RunCommand.
        /// </summary>
        static string Source = null;
        static string SourceType = null;
        static string Target = null;
        static string Output = null;
        static Arguments CommandLine = null;
        /// <summary>
        /// -1 means the whole document; any other value is passed unchanged to GetText(int).
        /// </summary>
        static int PageNumber = -1;
        static string Password = null;
        /// <summary>
        /// While false, the first file that fails ends the process with exit code 1.
        /// </summary>
        static bool OnErrorContinue = false;

        /// <summary>
        /// Usage ends the process, so a failed check in GetParameters or ValidateCommand never
        /// reaches the extraction.
        /// </summary>
        private static void Main(string[] args)
        {
            Console.WriteLine("ExtractText.exe (C) Example Software Ltd 2013");
            try
            {
                // With no arguments args[0] throws, and the handler below asks for valid arguments
                // and prints the usage.
                if (args[0].ToLower() == "help") Usage();
                CommandLine = new Arguments(args);
                GetParameters();
                ValidateCommand();
                // GetLicenseKey returns null when license.txt cannot be read, and that null is
                // assigned as the key.
                Aquaforest.PDF.PDFToolkit.LicenseKey = GetLicenseKey();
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
        /// A source missing at this point prints a FILE_ERROR only for a file; a missing folder
        /// simply yields no files.
        /// </summary>
        private static void ProcessSource()
        {
            // SourceType is compared case-insensitively; ValidateCommand refuses a value other than
            // file, folder or tree.
            if (SourceType == null || SourceType.ToLower() == "file")
            {
                // With no Target, the output path starts as the source path itself, so the text
                // file lands beside the PDF.
                if (File.Exists(Source)) RunCommand(Source, Target == null ? Source : GetTargetFileName(Source));
                else WriteMessage(MessageTypes.FILE_ERROR, Source + " does not exist.", "", "");
            }
            else if (SourceType.ToLower() == "folder")
            {
                if(Directory.Exists(Source))
                {
                    // "folder" takes only the PDFs directly in Source, while "tree" also descends
                    // into every subfolder.
                    foreach (string fileName in Directory.GetFiles(Source, "*.pdf", SearchOption.TopDirectoryOnly))
                        RunCommand(fileName, Target == null ? fileName : GetTargetFileName(fileName));
                }
            }
            else if (SourceType.ToLower() == "tree")
            {
                if (Directory.Exists(Source))
                {
                    foreach(string fileName in Directory.GetFiles(Source,"*.pdf", SearchOption.AllDirectories))
                        RunCommand(fileName, Target == null ? fileName : GetTargetFileName(fileName));
                }
            }
        }

        /// <summary>
        /// Writes the text of one PDF and closes the document on success and on failure alike.
        /// </summary>
        private static void RunCommand(string source, string target)
        {
            PDFDocument doc = null;
            try
            {
                Console.WriteLine("Extracting text from : " + Path.GetFullPath(source));
                // Only the extension of the computed path is replaced, so "D:\out\a.pdf" becomes
                // "D:\out\a.txt"; an existing file of that name is overwritten.
                target = Path.Combine(Path.GetDirectoryName(target), Path.GetFileNameWithoutExtension(target)+".txt");

                if(Password == null)
                    doc = new PDFDocument(source);
                else
                    doc = new PDFDocument(source, Password);

                if (PageNumber == -1)
                    File.WriteAllText(target, doc.GetText());
                else
                    File.WriteAllText(target, doc.GetText(PageNumber));

                doc.Close();
            }
            catch (Exception ex)
            {
                if (doc != null) doc.Close();
                WriteMessage(MessageTypes.ERROR, ex.Message, "", "");

                if (!OnErrorContinue)
                {
                    WriteMessage(MessageTypes.INFORMATION, "Halting Job Because Continue On Error is set to false", "", "");
                    // Exits with code 1 and skips any remaining files in a folder or tree.
                    Environment.Exit(1);
                }
            }
        }

        /// <summary>
        /// Every failed check ends the process through Usage, so the checks run in order and only
        /// the first failure is reported.
        /// </summary>
        private static void ValidateCommand()
        {
            if (Source == null)
            {
                WriteMessage(MessageTypes.FILE_ERROR, "No Source Specified.", "", "");
                Usage();
            }

            // Accepts file, folder and tree in any letter case; null counts as file.
            if (SourceType != null && !new List<string>() { "file", "folder", "tree" }.Contains(SourceType.ToLower()))
            {
                WriteMessage(MessageTypes.FILE_ERROR, "Source Type \"" + SourceType + "\" is not valid.", "", "");
                Usage();
            }

            if (SourceType == null || SourceType.ToLower() == "file")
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
        /// An app setting is read first and a command-line value of the same name replaces it; null
        /// means neither source has the name.
        /// </summary>
        private static string GetStringParameter(string ParameterName)
        {
            string value = null;
            try
            {
                if (ConfigurationManager.AppSettings.Get(ParameterName) != null)
                    value = ConfigurationManager.AppSettings.Get(ParameterName);

                // Arguments stores keys in a StringDictionary, so "/source=" matches "Source".
                if (CommandLine[ParameterName] != null)
                    value = CommandLine[ParameterName];
            }
            catch (Exception ex)
            {
                // Any failure while reading settings prints its message and ends the process with
                // exit code 1.
                WriteMessage(MessageTypes.ERROR, ex.Message, "", "");
                Environment.Exit(1);
            }

            return value;
        }

        private static void GetParameters()
        {
            string value = "";

            // The source of work to perform
            value = GetStringParameter("Source");
            if (value != null) { Source = value; }

            // The source type. Can be "file", "folder, "tree"
            value = GetStringParameter("SourceType");
            if (value != null) { SourceType = value; }

            // The target location to save the file. The folder does not have to exist for the command to succeed
            value = GetStringParameter("Target");
            if (value != null) { Target = value; }

            // Name of the output file. Used to name the output files in convert operations. Use  %filename tag to provide the output with the name of the original file.
            value = GetStringParameter("Output");
            // With no Output the pattern "%filename.pdf" is used, and RunCommand's extension swap
            // turns "a.pdf" into "a.txt".
            if (value != null)
            {
                Output = value;
            }
            else
                Output = "%filename.pdf";

            value = GetStringParameter("Password");
            if (value != null)
            {
                Password = value;
            }
            
            value = GetStringParameter("PageNumber");
            try
            {
                if (value != null)
                {
                    // A non-numeric value such as "two" throws here and ends the process through
                    // Usage.
                    PageNumber = int.Parse(value);
                }
            }
            catch (Exception)
            {
                Console.WriteLine("PageNumber is a wrong format");
                Usage();
            }

            value = GetStringParameter("OnErrorContinue");
            if (value != null)
            {
                // Only "false" in any case clears the flag; a bare "/OnErrorContinue" arrives as
                // "true" and so does any other text.
                if (value.ToLower() == "false")
                    OnErrorContinue = false;
                else
                    OnErrorContinue = true;
            }
        }

        /// <summary>
        /// Reads license.txt from the current working directory and trims surrounding whitespace;
        /// any read failure yields null.
        /// </summary>
        private static string GetLicenseKey()
        {
            try
            {
                string licenseKey = null;

                using (StreamReader sr = new StreamReader("license.txt"))
                {
                    licenseKey = sr.ReadToEnd();
                }

                return licenseKey.Trim();
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Builds the output path for one PDF under Target and creates its folder when needed.
        /// </summary>
        private static string GetTargetFileName(string filepath)
        {
            string tmpTarget = string.Empty;
            // Target must be a folder path; one with an extension ends the process through Usage.
            if (Path.HasExtension(Target))
            {
                Console.WriteLine("Target Directory cant be a filename.");
                Usage();
            }
            else
            {
                tmpTarget = Target;
            }

            string output = string.Empty;
            if (File.Exists(filepath))
            {
                // "%filename" matches in any case, so "OUT_%FileName.txt" for "Report.pdf" gives
                // "OUT_Report.txt".
                output = Output.Replace("%filename", Path.GetFileNameWithoutExtension(filepath), StringComparison.OrdinalIgnoreCase);
            }
            else
                output = Output;

            // With Source "C:\in", file "C:\in\sub\a.pdf" and Target "D:\out", stripping "C:\in\"
            // leaves "sub\a.pdf", so tmp is "D:\out\sub\a.pdf".
            string tmp = Path.Combine(tmpTarget, filepath.Replace(Source + Path.DirectorySeparatorChar, ""));
            // In file mode the file is Source itself, so the output goes directly into Target.
            if (Source == filepath) tmp = tmpTarget;

            string dirname = string.Empty;
            // A path ending in an extension names a file, so its folder is taken:
            // "D:\out\sub\a.pdf" gives "D:\out\sub", while Target alone stays as is.
            if (Path.GetExtension(tmp).StartsWith("."))
            {
                dirname = Path.GetDirectoryName(tmp);
            }
            else
            {
                dirname = tmp;
            }

            if (!Directory.Exists(dirname))
            {
                // A creation failure is reported here; the write in RunCommand then fails and is
                // reported there.
                try
                {
                    Directory.CreateDirectory(dirname);
                    Console.WriteLine(dirname);
                }
                catch (Exception ex) { WriteMessage(MessageTypes.ERROR, ex.Message, "", ""); }
            }

            // Continuing the example with the default Output this returns "D:\out\sub\a.pdf",
            // which RunCommand turns into "D:\out\sub\a.txt".
            return Path.Combine(dirname, output);
        }
        /// <summary>
        /// MessageObject and MessageID are appended after the type and text; with both empty, ERROR
        /// "x" prints "ERROR: x [:]".
        /// </summary>
        private static void WriteMessage(MessageTypes MessageType, string MessageText, string MessageObject, string MessageID)
        {
            if (MessageObject != "") MessageObject = " " + MessageObject;

            if (MessageType != MessageTypes.BANNER)
            {
                if (MessageType == MessageTypes.FILE_ERROR)
                    Console.WriteLine("{0}{3}: {1}{2} [{4}:{5}]", "ERROR", MessageText, MessageObject, MessageID, "", "");
                else
                    Console.WriteLine("{0}{3}: {1}{2} [{4}:{5}]", MessageType, MessageText, MessageObject, MessageID, "", "");
            }
        }

        /// <summary>
        /// Ends the process with exit code 1, so no caller continues after it.
        /// </summary>
        private static void Usage()
        {
            List<string> usage = new List<string>();

            usage.Add("USAGE: ExtractTextApp.exe  [options] input...");
            usage.Add("/Source=");
            usage.Add("/SourceType= (file,folder,tree)");
            usage.Add("/Target=");
            usage.Add("/Output=");
            usage.Add("/PageNumber=");
            usage.Add("/Password=");

            foreach (string s in usage)
                Console.WriteLine(s);

            Environment.Exit(1);
        }
    }

    /// <summary>
    /// Command-line arguments parser.
    /// </summary>
    public class Arguments
    {
        /// <summary>
        /// String dictionary.
        /// </summary>
        StringDictionary Parameters;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="Args">Set of command-line arguments.</param>
        public Arguments(string[] Args)
        {
            // Keys go into a StringDictionary, so lookups ignore case.
            Parameters = new StringDictionary();
            Regex Spliter = new Regex(@"^-{1,2}|^/|=|:", RegexOptions.IgnoreCase | RegexOptions.Compiled);
            // Strips at most one quote at each end of a value: "\"C:\in\"" becomes "C:\in".
            Regex Remover = new Regex(@"^['""]?(.*?)['""]?$", RegexOptions.IgnoreCase | RegexOptions.Compiled);
            // Holds a parameter name that is still waiting for its value in the next token.
            string Parameter = null;
            string[] Parts;
            foreach (string Txt in Args)
            {
                // Splits into at most three parts on a leading "-", "--" or "/", or on "=" or ":".
                // "/Source=a.pdf" gives "", "Source" and "a.pdf"; "/OnErrorContinue" gives two
                // parts; a bare value gives one.
                // A token with no leading -, -- or / is a value, kept whole: "C:\in" is not split.
                Parts = Txt.StartsWith("-") || Txt.StartsWith("/") ? Spliter.Split(Txt, 3) : new string[] { Txt };
                switch (Parts.Length)
                {
                    // A bare value belongs to the pending name, as in "-Source a.pdf"; with no
                    // pending name it is dropped, and for a name already stored the first value is
                    // kept.
                    case 1:
                        if (Parameter != null)
                        {
                            if (!Parameters.ContainsKey(Parameter))
                            {
                                Parts[0] = Remover.Replace(Parts[0], "$1");
                                Parameters.Add(Parameter, Parts[0]);
                            }
                            Parameter = null;
                        }
                        break;
                    // A new name with no value: a still-pending name becomes the flag "true", and
                    // this name waits for a value.
                    case 2:
                        if (Parameter != null)
                        {
                            if (!Parameters.ContainsKey(Parameter))
                                Parameters.Add(Parameter, "true");
                        }
                        Parameter = Parts[1];
                        break;
                    // A name with its value; the split limit of three keeps a later colon, so
                    // "/Source=C:\in" stores "C:\in" whole.
                    case 3:
                        if (Parameter != null)
                        {
                            if (!Parameters.ContainsKey(Parameter))
                                Parameters.Add(Parameter, "true");
                        }
                        Parameter = Parts[1];
                        if (!Parameters.ContainsKey(Parameter))
                        {
                            Parts[2] = Remover.Replace(Parts[2], "$1");
                            Parameters.Add(Parameter, Parts[2]);
                        }
                        Parameter = null;
                        break;
                }
            }
            // A name left at the end of the arguments is a flag and gets "true".
            if (Parameter != null)
            {
                if (!Parameters.ContainsKey(Parameter))
                    Parameters.Add(Parameter, "true");
            }
        }

        /// <summary>
        /// Single parameter inspector method.
        /// </summary>
        public string this[string Param]
        {
            get
            {
                // Returns null for a name that was never given.
                return (Parameters[Param]);
            }
        }
    }
}
