/*
 * Stamps text, an image, a variable, page numbers or StampPageNumberBates numbers onto PDF files
 * from the command line. Main fills the static settings through GetParameters, checks them in
 * ValidateCommand, sets the library license key read from license.txt, and then ProcessSource
 * feeds one file, the PDFs of one folder, or those of a whole folder tree to RunCommand. Every
 * later step reads the static fields that GetParameters writes, so that call must come first.
 * GetTargetFileName maps each source path to an output path under Target. Usage prints help and
 * ends the process with exit code 1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Configuration;
using System.IO;
using Aquaforest.PDF;
using Aquaforest.PDF.Font;
using System.Drawing;


namespace StampPDFAPP
{
    class StampPDFAPP
    {
        /// <summary>
        /// Holds the stamping call to run. ValidateCommand accepts only six exact, case-sensitive
        /// names, the same ones that RunCommand's switch handles.
        /// </summary>
        private static string Operation = null;
        private static string Source = null;
        /// <summary>
        /// Holds "file", "folder" or "tree" in any case. Null acts as "file".
        /// </summary>
        private static string SourceType = null;
        /// <summary>
        /// Names the output folder. When it is null, each file is stamped onto its own source path.
        /// </summary>
        private static string Target = null;
        /// <summary>
        /// Holds the file name pattern in which "%filename" is replaced by the source name without
        /// its extension. GetParameters sets "%filename.pdf" when none is given.
        /// </summary>
        private static string Output = null;

        /// <summary>
        /// A name ending in ".ttf" (case-sensitive) is loaded as a TrueType file. Any other name is
        /// looked up as a standard Type1 font.
        /// </summary>
        private static string FontName = "Arial";
        private static int FontSize = 20;
        private static int Xaxis = 20;
        private static int Yaxis = 20;
        /// <summary>
        /// The value -1 means no page was given, and it makes RunCommand call the stamp overloads
        /// that take no page argument.
        /// </summary>
        private static int PageNumber = -1;
        /// <summary>
        /// When this is null, documents are opened without a password.
        /// </summary>
        private static string Password = null;
        /// <summary>
        /// RunCommand replaces this with a new stamper for each file it processes.
        /// </summary>
        private static PDFStamper stamp = null;

        /// <summary>
        /// Holds stamp text, an image path or a variable, depending on Operation. It may stay null
        /// only for StampPageNumber and StampPageNumberBates.
        /// </summary>
        private static string StampObject = null;
        private static int StartNumber = 1;
        private static int StartPage = 1;
        private static int BateLength = 6;

        private static string BatePrefix = String.Empty;
        private static string BateSuffix = String.Empty;

        private static int Opacity = 100;
        private static Color StampColor = Color.Black;

        /// <summary>
        /// Main builds this from args before GetParameters reads it through GetStringParameter.
        /// </summary>
        private static Arguments CommandLine = null;

        /// <summary>
        /// While this is false, the first stamping error ends the whole run with exit code 1.
        /// </summary>
        private static bool OnErrorContinue = false;

        /*defines the type of MessageTypes*/
        private enum MessageTypes
        {
            /// <summary>
            /// WriteMessage prints these names as the message prefix, except that FILE_ERROR prints
            /// as "ERROR" and BANNER prints nothing.
            /// </summary>
            PROCESSING,
            INFORMATION,
            WARNING,
            ERROR,
            FILE_ERROR,
            BANNER,
            CONVERSION_ERROR
        }

        /// <summary>
        /// Runs in a fixed order: read settings, validate them, set the license, stamp. Because
        /// Usage exits the process, any validation failure stops the run before the license is read
        /// or any file is touched.
        /// </summary>
        static void Main(string[] args)
        {
            Console.WriteLine("StampPDF.exe (C) Contoso Ltd 2013");

            try
            {
                // Reading args[0] with no arguments throws IndexOutOfRangeException. That case
                // is caught below and shows the usage text.
                if (args[0].ToLower() == "help")
                    Usage();

                // Must be set before GetParameters, since GetStringParameter indexes CommandLine
                // for every setting.
                CommandLine = new Arguments(args);

                GetParameters();
                ValidateCommand();

                // Can be null when license.txt is missing or unreadable, since GetLicenseKey
                // swallows the error.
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
                // Any other exception that reaches Main, such as a non-numeric Opacity, prints its
                // message and then the usage text, which exits with code 1.
                WriteMessage(MessageTypes.ERROR, ex.Message, "", "");
                Usage();
            }
        }


        /// <summary>
        /// Method to read a licence file and return its content as a string.   
        /// </summary>
        /// <returns>Content of a file</returns>
        private static string GetLicenseKey()
        {
            // Reads license.txt from the current working directory, not from the executable's
            // folder.
            string licensekey;
            try
            {
                using (StreamReader sr = new StreamReader("license.txt"))
                {
                    licensekey = sr.ReadToEnd();
                }
            }
            catch (Exception)
            {

                // Any read failure gives null instead of an exception, so Main still goes on to
                // stamp.
                return null;
            }
            // Trimming drops surrounding whitespace, such as a trailing newline in the file.
            return licensekey.Trim();

        }



        /// <summary>
        /// Gets source files and notifies RunCommand if Source is a folder and/or treeFolder.
        /// </summary>
        private static void ProcessSource()
        {

            // A null SourceType means a single file, and the comparison ignores case. ValidateCommand
            // refuses an unknown SourceType.
            if (SourceType == null || SourceType.ToLower() == "file")
            {
                // A missing file is reported, but the run still ends normally, because there is
                // nothing else to process in single-file mode.
                if (File.Exists(Source))
                    RunCommand(Source, Target == null ? Source : GetTargetFileName(Source));
                else
                {
                    WriteMessage(MessageTypes.FILE_ERROR, Source + " does not exist.", "", "");
                }
            }
            else if (SourceType.ToLower() == "folder")
            {
                if (Directory.Exists(Source))
                {
                    // Only PDFs directly inside Source are taken, and subfolders are ignored.
                    foreach (string file in Directory.GetFiles(Source, "*.pdf", SearchOption.TopDirectoryOnly))
                    {
                        RunCommand(file, Target == null ? file : GetTargetFileName(file));

                    }
                }
            }
            else if (SourceType.ToLower() == "tree")
            {
                if (Directory.Exists(Source))
                {
                    // Recurses into every subfolder. GetTargetFileName then rebuilds the relative
                    // layout under Target.
                    foreach (string file in Directory.GetFiles(Source, "*.pdf", SearchOption.AllDirectories))
                    {
                        RunCommand(file, Target == null ? file : GetTargetFileName(file));
                    }
                }

            }

        }

        /// <summary>
        /// Stamps the source file into the target file and writes the status of the stamping.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="target"></param>
        private static void RunCommand(string source, string target)
        {
            try
            {
                // Logs the absolute path, so relative Source values show where they resolved.
                Console.WriteLine("Stamping : " + Path.GetFullPath(source));
                PDFDocument doc;
                if (Password == null)
                {
                    doc = new PDFDocument(source);
                }
                else
                {
                    doc = new PDFDocument(source, Password);
                }


                // Writes to target. With no Target, target equals source, so the stamped result
                // goes back to the source path.
                stamp = new PDFStamper(doc, target);

                if (FontName.EndsWith(".ttf")) stamp.Font = PDFTrueTypeFont.LoadTTF(doc, FontName);
                else stamp.Font = PDFType1Font.GetStandardFont(FontName);

                stamp.FontSize = FontSize;
                stamp.StampColor = StampColor;
                stamp.StampOpacity = Opacity;
                // Matches case-sensitively. ValidateCommand has already refused names outside
                // these cases, so no default branch is reached.
                switch (Operation)

                {
                    case "StampPDFText":
                        if (PageNumber != -1)
                        {
                            stamp.StampPDFText(StampObject, Xaxis, Yaxis, PageNumber);
                        }
                        else
                            stamp.StampPDFText(StampObject, Xaxis, Yaxis);
                        break;
                    case "StampPDFImage":
                        if (PageNumber != -1)
                            stamp.StampPDFImage(StampObject, Xaxis, Yaxis, PageNumber);
                        else
                            stamp.StampPDFImage(StampObject, Xaxis, Yaxis);
                        break;
                    case "StampVariable":
                        if (PageNumber != -1)
                            stamp.StampVariable(StampObject, Xaxis, Yaxis, PageNumber);
                        else
                            stamp.StampVariable(StampObject, Xaxis, Yaxis);
                        break;
                    case "StampPageNumberBates":

                        if (PageNumber != -1)
                            stamp.StampPageNumberBates(BateLength, BateSuffix, BatePrefix, StartNumber, StartPage, Xaxis, Yaxis);
                        else
                            stamp.StampPageNumberBates(BateLength, BateSuffix, BatePrefix, StartNumber, StartPage, Xaxis, Yaxis);
                        break;
                    case "StampPageNumber":
                        if (PageNumber != -1)
                            stamp.StampPageNumber(StartNumber, Xaxis, Yaxis, StartPage);
                        else
                            stamp.StampPageNumber(StartNumber, Xaxis, Yaxis, StartPage);
                        break;
                    case "StampTextAsString":
                        if (PageNumber != -1)
                            stamp.StampTextAsString(StampObject, Xaxis, Yaxis, PageNumber);
                        else
                            stamp.StampTextAsString(StampObject, Xaxis, Yaxis);
                        break;
                }
            }
            catch (Exception ex)
            {
                // The error is printed per file. With OnErrorContinue true, the loop in
                // ProcessSource moves on to the next file.
                WriteMessage(MessageTypes.ERROR, ex.Message, "", "");
                if (!OnErrorContinue)
                {
                    WriteMessage(MessageTypes.INFORMATION, "Halting Job Because Continue On Error is set to false", "", "");
                    Environment.Exit(1);
                }
            }
        }

        /// <summary>
        /// Method to validates the commandline
        /// </summary>
        private static void ValidateCommand()
        {

            // Contains on this array is case-sensitive, so "stamppagenumber" is refused even
            // though it differs only in case.
            string[] ValidOperations = new string[] { "StampTextAsString", "StampPageNumber", "StampPageNumberBates", "StampVariable", "StampPDFImage", "StampPDFText" };

            // Each failed check calls Usage, which exits, so only the first problem found is
            // reported.
            if (Operation == null)
            {
                WriteMessage(MessageTypes.FILE_ERROR, "No Operation Specified.", "", "");
                Usage();
            }
            if (Source == null)
            {
                WriteMessage(MessageTypes.FILE_ERROR, "No Source Specified.", "", "");
                Usage();
            }
            // StampPageNumber and StampPageNumberBates build their text from the numbering
            // settings and need no StampObject.
            if (StampObject == null && Operation != "StampPageNumberBates" && Operation != "StampPageNumber")
            {
                WriteMessage(MessageTypes.FILE_ERROR, "StampObject Not Specified.", "", "");
                Usage();
            }
            if (!ValidOperations.Contains(Operation))
            {
                WriteMessage(MessageTypes.FILE_ERROR, "Operation \"" + Operation + "\" is not valid.", "", "");
                Usage();
            }
            // The SourceType comparison ignores case. For example, "Folder" and "TREE" both pass.
            if (SourceType != null && !new List<string>() { "file", "folder", "tree" }.Contains(SourceType.ToLower()))
            {
                WriteMessage(MessageTypes.FILE_ERROR, "Source Type \"" + SourceType + "\" is not valid.", "", "");
                Usage();
            }

            // Any SourceType other than "file" or null is checked as a folder here.
            if (SourceType == null || SourceType.ToLower() == "file")
            {
                // Single-file mode needs an existing file. The folder and tree modes need an
                // existing directory instead.
                if (!File.Exists(Source))
                {
                    WriteMessage(MessageTypes.FILE_ERROR, "The source file you provided does not exist.", "", "");
                    Usage();
                }
            }
            else
                if (!Directory.Exists(Source))
                {
                    WriteMessage(MessageTypes.FILE_ERROR, "The source folder you provided does not exist.", "", "");
                    Usage();
                }
        }

        /// <summary>
        /// Method to Get The String type of passed Parameter
        /// </summary>
        /// <param name="ParameterName"></param>
        /// <returns></returns>
        private static string GetStringParameter(string ParameterName)
        {
            // Returns null when neither source defines the name, so callers keep their field
            // defaults.
            string value = null;


            try
            {
                // The app settings value is read first, and a non-null command-line value then
                // overrides it. With both present, the command line wins.
                if (ConfigurationManager.AppSettings.Get(ParameterName) != null)
                    value = ConfigurationManager.AppSettings.Get(ParameterName);
                if (CommandLine[ParameterName] != null) value = CommandLine[ParameterName];
            }
            catch (Exception ex)
            {
                // Any failure while reading a setting prints its message and ends the program at
                // once, with exit code 1.
                WriteMessage(MessageTypes.ERROR, ex.Message, "", "");
                Environment.Exit(1);
            }
            return value;
        }

        /// <summary>
        /// Method to get parameter from the command line or from the app configurations requested by the user
        /// </summary>
        private static void GetParameters()
        {
            // Each setting is copied into its field only when it is non-null, so the defaults
            // declared on the fields stand for anything that is not given.
            string value = "";

            value = GetStringParameter("Operation");
            if (value != null)
            {
                Operation = value;
            }
            value = GetStringParameter("Source");
            if (value != null)
            {
                Source = value;
            }
            value = GetStringParameter("SourceType");
            if (value != null)
            {
                SourceType = value;
            }
            value = GetStringParameter("Target");
            if (value != null)
            {
                Target = value;
            }
            value = GetStringParameter("Output");
            if (value != null)
            {
                Output = value;
            }
            else
            {
                // With no Output, each stamped file keeps its source name with a .pdf extension.
                Output = "%filename.pdf";
            }
            value = GetStringParameter("FontName");
            if (value != null)
            {
                FontName = value;
            }

            value = GetStringParameter("FontSize");

            try
            {
                if (value != null)
                {
                    // A non-integer value prints a message and calls Usage, which exits. For
                    // example, "12pt" stops the run here.
                    FontSize = Int32.Parse(value);
                }
            }
            catch (Exception)
            {
                Console.WriteLine("FontSize is a wrong format");

                Usage();
            }
            value = GetStringParameter("Xaxis");
            try
            {
                if (value != null)
                {
                    Xaxis = Int32.Parse(value);
                }
            }
            catch (Exception)
            {
                Console.WriteLine("Xaxis is a wrong format");
                Usage();
            }
            value = GetStringParameter("Yaxis");
            try
            {
                if (value != null)
                {
                    Yaxis = Int32.Parse(value);
                }
            }
            catch (Exception)
            {
                Console.WriteLine("Yaxis is a wrong format");
                Usage();
            }
            value = GetStringParameter("PageNumber");
            try
            {
                if (value != null)
                {
                    PageNumber = Int32.Parse(value);
                }
            }
            catch (Exception)
            {
                Console.WriteLine("PageNumber is a wrong format");
                Usage();
            }
            value = GetStringParameter("StampObject");
            if (value != null)
            {
                StampObject = value;
            }
            value = GetStringParameter("BatePrefix");
            if (value != null)
            {
                BatePrefix = value;
            }
            value = GetStringParameter("BateSuffix");
            if (value != null)
            {
                BateSuffix = value;
            }

            value = GetStringParameter("StartNumber");
            try
            {
                if (value != null)
                {
                    StartNumber = Int32.Parse(value);
                }
            }
            catch (Exception)
            {
                Console.WriteLine("StartNumber is a wrong format");
                Usage();
            }
            value = GetStringParameter("StartPage");
            try
            {
                if (value != null)
                {
                    StartPage = Int32.Parse(value);
                }
            }
            catch (Exception)
            {
                Console.WriteLine("StartPage is a wrong format");
                Usage();
            }
            value = GetStringParameter("BateLength");
            try
            {
                if (value != null)
                {
                    BateLength = Int32.Parse(value);
                }
            }
            catch (Exception)
            {
                Console.WriteLine("BateLength is a wrong format");
                Usage();
            }








            // Password, StampObject and the two affix fields are taken as raw strings with no
            // checking.
            value = GetStringParameter("Password");
            if (value != null)
            {
                Password = value;
            }
            value = GetStringParameter("Opacity");
            if (value != null)
            {
                // No try block here, unlike the numeric settings above, so a bad value goes up to
                // Main's general handler.
                Opacity = Int32.Parse(value);
            }
            value = GetStringParameter("StampColor");
            if (value != null)
            {
                // Expects a System.Drawing color name such as "Red".
                StampColor = Color.FromName(value);
            }
            value = GetStringParameter("OnErrorContinue");
            if (value != null)
            {
                // Any value other than "false" in any case turns continuation on. For example,
                // "no" and "0" both enable it.
                if (value.ToLower() == "false") OnErrorContinue = false;
                else OnErrorContinue = true;
            }

        }

        /// <summary>
        /// Generates the new path for the output file
        /// </summary>
        /// <param name="filepath"></param>
        /// <returns></returns>
        private static string GetTargetFileName(string filepath)
        {
            string tempTarget = string.Empty;
            // Target must name a folder. A value with an extension, such as "out.pdf", stops the
            // run through Usage.
            if (Path.HasExtension(Target))
            {
                Console.WriteLine("Target Directory cant be a filename.");
                Usage();
            }
            else
            {
                tempTarget = Target;
            }
            string filename = string.Empty;
            // The pattern is applied only when filepath exists. Otherwise the Output text is used
            // as it stands.
            if (File.Exists(filepath))
            {
                // "%filename" matches in any case, and the rest of the Output pattern and the
                // source file's own name keep their case. With Output "%filename.pdf" and source
                // "Report.pdf" the result is "Report.pdf".
                filename = Output.Replace("%filename", Path.GetFileNameWithoutExtension(filepath), StringComparison.OrdinalIgnoreCase);
            }
            else
            {
                filename = Output;
            }

            // Strips the Source folder plus one separator from the file path, so for a folder or
            // tree run the file's subfolder layout under Source is rebuilt under Target. With
            // Source "C:\in" and file "C:\in\a\x.pdf" this yields Target\a\x.pdf.
            string combinedpath = Path.Combine(tempTarget, filepath.Replace(Source + Path.DirectorySeparatorChar, ""));
            // In single-file mode Source equals filepath, so the output folder is Target itself,
            // not Target plus the file's name.
            if (Source == filepath) combinedpath = tempTarget;
            string tmpfolder = string.Empty;
            // A combined path that ends in a file name, such as Target\a\x.pdf, gives its folder
            // Target\a. A path without an extension, such as the bare Target, is already the
            // folder.
            if (Path.GetExtension(combinedpath).StartsWith("."))
            {
                tmpfolder = Path.GetDirectoryName(combinedpath);
            }
            else
            {
                tmpfolder = combinedpath;
            }
            if (!Directory.Exists(tmpfolder))
            {
                // A failure to create the folder is reported here. It shows up again as a
                // stamping error for that file.
                try
                {
                    // Creates any missing parent folders too, and prints each folder it creates.
                    Directory.CreateDirectory(tmpfolder);
                    Console.WriteLine(tmpfolder);
                }
                catch (Exception ex) { WriteMessage(MessageTypes.ERROR, ex.Message, "", ""); }
            }
            // Joins the folder with the pattern-built name. For example, Target\a plus "x.pdf"
            // gives Target\a\x.pdf.
            return Path.Combine(tmpfolder, filename);
        }

        private static void WriteMessage(MessageTypes MessageType, string MessageText, string MessageObject, string MessageID)
        {
            // Adds a leading space only when a message object is present, so it reads as a
            // separate word after the text.
            if (MessageObject != "") MessageObject = " " + MessageObject;


            // BANNER messages are never printed. FILE_ERROR is shown with the plain "ERROR" label.
            if (MessageType != MessageTypes.BANNER)
                if (MessageType == MessageTypes.FILE_ERROR)
                {
                    // With empty object and ID arguments, the output looks like "ERROR: No Source
                    // Specified. [:]".
                    Console.WriteLine("{0}{3}: {1}{2} [{4}:{5}]", "ERROR", MessageText, MessageObject,
                    MessageID, "", "");
                }
                else
                {
                    Console.WriteLine("{0}{3}: {1}{2} [{4}:{5}]", MessageType, MessageText, MessageObject,
                    MessageID, "", "");
                }
        }

        /// <summary>
        /// writes the information regarding correct usage of StampPDFApp.exe
        /// </summary>
        private static void Usage()
        {
            // Lists the main options. Some that GetParameters reads, such as OnErrorContinue and
            // the numbering settings, do not appear here.
            List<string> lst = new List<string> {
                "USAGE: StampPDFAPP.exe  [options] input...",
                "/Operation= (StampTextAsString,StampPageNumber,StampPageNumberBates,StampVariable,StampPDFImage,StampPDFText)",
                "/Source=",
                "/SourceType= (file,folder,tree)",
                "/Target=",
                "/Output=",
                "/FontName=",
                "/FontSize=",
                "/Xaxis=",
                "/Yaxis=",
                "/Password=",

                "/PageNumber=(Provide page number if you want the stamp on only one page)",
                "/StampObject=(Path to image, stamp text or stamp variable depending on the operation)" ,
                "/StartPage=(for bates stamps and page number stamp)",
                 "/StampColor=",
                 "/Opacity=",

            };

            foreach (string s in lst)
                Console.WriteLine(s);
            // Always exits with code 1, including after the "help" request in Main, so nothing
            // after a Usage call ever runs.
            Environment.Exit(1);
        }
    }
}
