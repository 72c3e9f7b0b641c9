/*
 * Runs a command-line tool that turns images into PDFs, either one PDF per image or one PDF per
 * folder of merged images. Main loads settings from the app config and the command line into
 * static fields, checks them, sets the toolkit licence key from license.txt, and then
 * ProcessSource walks a file, folder or folder tree and calls RunCommand for each item.
 * GetTargetFileName maps each source path to an output path under Target, mirroring the source's
 * subfolders. Any failed check ends the process through Usage, which prints help and exits with
 * code 1.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Configuration;
using Aquaforest.PDF;

namespace ImageToPdf
{
    class ImageToPDFApp
    {
        /// <summary>
        /// Kinds of console message; WriteMessage prints FILE_ERROR under the label ERROR and
        /// prints nothing for BANNER.
        /// </summary>
        private enum MessageTypes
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
        /// Settings shared by every method, filled by GetParameters before ValidateCommand and
        /// ProcessSource read them.
        /// </summary>
        static string Operation = null;
        static string Source = null;
        static string SourceType = null;
        static string Target = null;
        static string Output = null;
        static Arguments CommandLine = null;
        /// <summary>
        /// Replaced by a new converter on each RunCommand call, so it holds only the most recent
        /// item.
        /// </summary>
        static ImageToPDFConverter Converter;

        /// <summary>
        /// Stays false unless an OnErrorContinue setting other than "false" (any case) is given.
        /// </summary>
        static bool OnErrorContinue = false;

        private static void Main(string[] args)
        {
            Console.WriteLine("ImageToPdf.exe (C) Northwind Imaging Ltd 2013");
            
            try
            {
                // With no arguments, args[0] throws IndexOutOfRangeException, which the first
                // catch turns into an error and the usage text. "help" in any case prints usage
                // and exits before parsing.
                if (args[0].ToLower() == "help")
                    Usage();

                CommandLine = new Arguments(args);
                GetParameters();
                ValidateCommand();

                // The key must be set before ProcessSource starts any conversion; a missing
                // license.txt gives a null key.
                PDFToolkit.LicenseKey = GetLicenseKey();

                ProcessSource();
                
            }
            catch (IndexOutOfRangeException ex)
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
        /// Reads license.txt from the current working directory; any read failure returns null
        /// instead of throwing. Surrounding whitespace and line breaks are trimmed.
        /// </summary>
        private static string GetLicenseKey()
        {
            string license = null;

            try
            {
                using (StreamReader sr = new StreamReader("license.txt"))
                {
                    license = sr.ReadToEnd();
                }
            }
            catch (Exception ex)
            {
                return null;
            }

            return license.Trim();
        }

        private static void ProcessSource()
        {
            // Extensions are compared after ToLower, so "photo.JPG" matches ".jpg"; any other
            // extension is skipped in folder and tree modes.
            List<string> ImageFormats = new List<string>() { ".jpeg", ".png", ".bmp", ".wbmp", ".tif", ".tiff", ".jpg" };

            // With no SourceType or "file", a merge skips this branch and falls through to the
            // folder branch, as ValidateCommand checked Source as a folder.
            if ((SourceType == null || SourceType.ToLower() == "file") && Operation != "MergeFolderOfImagesToPDF")
            {
                // A file that exists but has an extension outside the list also takes the else
                // branch and gets the same message.
                if (File.Exists(Source) && ImageFormats.Contains(Path.GetExtension(Source).ToLower()))
                    RunCommand(Source, Target == null?Source:GetTargetFileName(Source));
                else
                    WriteMessage(MessageTypes.FILE_ERROR, Source + " does not exist.", "", "");
            }
            else if (SourceType == null || SourceType.ToLower() == "folder" || SourceType.ToLower() == "file")
            {
                //We have to treat folders differently
                //We have to treat folders and Files differently when Converting multiple folders
                if (Directory.Exists(Source))
                {
                    if (Operation == "MergeFolderOfImagesToPDF")
                        RunCommand(Source, Target == null ? Source : GetTargetFileName(Source));
                    else
                    {
                        // Folder mode looks only at the top level of Source; subfolders are
                        // ignored.
                        foreach (string File in Directory.GetFiles(Source, "*.*", SearchOption.TopDirectoryOnly))
                        {
                            if (ImageFormats.Contains(Path.GetExtension(File).ToLower()))
                                RunCommand(File, Target == null ? File : GetTargetFileName(File));
                        } 
                    }
                }
            }
            else if (SourceType.ToLower() == "tree")
            {
                //We have to treat folders and Files differently when Converting multiple folders
                if (Directory.Exists(Source))
                {
                    // In tree mode a merge produces one PDF for Source itself plus one for every
                    // subfolder at any depth.
                    if (Operation == "MergeFolderOfImagesToPDF")
                    {
                        RunCommand(Source, Target == null ? Source : GetTargetFileName(Source));
                        foreach (string Folder in Directory.GetDirectories(Source, "*", SearchOption.AllDirectories))
                        {
                            RunCommand(Folder, Target == null ? Folder : GetTargetFileName(Folder));
                        }
                    }
                    else
                    {
                        // Non-merge tree mode converts every matching image in Source and all its
                        // subfolders, each to its own PDF.
                        foreach (string File in Directory.GetFiles(Source, "*.*", SearchOption.AllDirectories))
                        {
                            if (ImageFormats.Contains(Path.GetExtension(File).ToLower()))
                                RunCommand(File, Target == null ? File : GetTargetFileName(File));
                        } 
                    }
                }
            }
        }

        /// <summary>
        /// Builds a converter for one source and target and runs the chosen operation. On failure
        /// the message is printed; with OnErrorContinue false the whole process exits with code 1,
        /// otherwise control returns so the caller's loop moves on to the next item.
        /// </summary>
        private static void RunCommand(string source, string target)
        {
            try
            {
                Converter = new ImageToPDFConverter(source, target);
                switch (Operation)
                {
                    case "ConvertImageToPDF":
                        Console.WriteLine("Converting : " + Path.GetFullPath(source) + " to a pdf file." + target);
                        Converter.ConvertImageToPDF();
                        break;
                    case "MergeFolderOfImagesToPDF":
                        Console.WriteLine("Merging folder Of Images : " + Path.GetFullPath(source) + " to a pdf file." + target);
                        Converter.MergeFolderOfImagesToPDF();
                        break;
                }
            }
            catch (Exception ex)
            {
                WriteMessage(MessageTypes.ERROR, ex.Message, "", "");
                if (!OnErrorContinue)
                {
                    WriteMessage(MessageTypes.INFORMATION, "Halting Job Because Continue On Error is set to false", "", "");
                    Environment.Exit(1);
                }
            }
        }

        /// <summary>
        /// Checks run in order and Usage exits, so only the first failing check is reported. Output
        /// is the one setting this method changes.
        /// </summary>
        private static void ValidateCommand()
        {
            List<string> Operations = new List<string>() { "ConvertImageToPDF", "MergeFolderOfImagesToPDF" };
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

            // A missing Output, or one not ending in ".pdf" in any case, becomes the default
            // pattern; for example "/Output=report.txt" is replaced by "%filename.pdf".
            if (Output == null || !Output.ToLower().EndsWith(".pdf"))
            {
                Output = "%filename.pdf";
            }
            
            if (Target == null)
            {
                WriteMessage(MessageTypes.FILE_ERROR, "No Target Specified.", "", "");
                Usage();
            }

            if (!Operations.Contains(Operation))
            {
                WriteMessage(MessageTypes.FILE_ERROR, "Operation \"" + Operation + "\" is not valid.", "", "");
                Usage();
            }

            if (SourceType != null && !new List<string>() { "file", "folder", "tree" }.Contains(SourceType.ToLower()))
            {
                WriteMessage(MessageTypes.FILE_ERROR, "Source Type \"" + SourceType + "\" is not valid.", "", "");
                Usage();
            }

            // Only "file" or no type is checked as a file, except for a merge, which ProcessSource
            // sends to the folder branch; any other type is checked as a folder.
            if ((SourceType == null || SourceType.ToLower() == "file") && Operation != "MergeFolderOfImagesToPDF")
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
        /// Looks the name up in the app config first and then on the command line, so a
        /// command-line value overrides the config value. Returns null when neither has it; any
        /// exception prints the message and exits with code 1.
        /// </summary>
        private static string GetStringParameter(string ParameterName)
        {
            string val = null;
            try
            {
                if (ConfigurationManager.AppSettings.Get(ParameterName) != null)
                    val = ConfigurationManager.AppSettings.Get(ParameterName);

                if (CommandLine[ParameterName] != null) 
                    val = CommandLine[ParameterName];
            }
            catch (Exception ex)
            {
                WriteMessage(MessageTypes.ERROR, ex.Message, "", "");
                Environment.Exit(1);
            }

            return val;
        }

        private static void GetParameters()
        {
            string val = "";
            val = GetStringParameter("Operation");
            if (val != null)
            {
                Operation = val;
            }

            val = GetStringParameter("Source");
            if (val != null)
            {
                Source = val;
            }

            val = GetStringParameter("SourceType");
            if (val != null)
            {
                SourceType = val;
            }

            val = GetStringParameter("Target");
            if (val != null)
            {
                Target = val;
            }

            val = GetStringParameter("Output");
            if (val != null)
            {
                Output = val;
            }

            // Any value other than "false" in any case, such as "no" or "0", turns
            // continue-on-error on.
            val = GetStringParameter("OnErrorContinue");
            if (val != null)
            {
                if (val.ToLower() == "false")
                    OnErrorContinue = false;
                else
                    OnErrorContinue = true;
            }
        }

        /// <summary>
        /// Maps a source file or folder to its output PDF path under Target, creating the output
        /// folder if needed. Target must name a folder: if it has an extension, Usage prints help
        /// and exits.
        /// </summary>
        private static string GetTargetFileName(string filepath)
        {
            string targetdirectory = string.Empty;

            if (Path.HasExtension(Target))
            {
                Console.WriteLine("Target Directory cant be a filename.");
                Usage();
            }
            else
            {
                targetdirectory = Target;
            }

            string OutputPath = string.Empty;

            if (File.Exists(filepath))
            {
                // "%filename" matches in any case, and both the pattern and the inserted name keep
                // their own case. For example, "Scan1.PNG" with "%filename.pdf" gives "Scan1.pdf".
                OutputPath = Output.Replace("%filename", Path.GetFileNameWithoutExtension(filepath), StringComparison.OrdinalIgnoreCase);
            }
            else if (Directory.Exists(filepath))
            {
                // For a folder, the folder name replaces "%filename", but here the match is
                // case-sensitive. With Source "C:\in", folder "C:\in\x" and Target "D:\out", the
                // result is "D:\out\x\x.pdf".
                OutputPath = Output.Replace("%filename", new DirectoryInfo(filepath).Name);
            }
            else
            {
                // A path that is neither an existing file nor an existing folder uses the pattern
                // unchanged.
                OutputPath = Output;
            }

            // Removing "Source\" leaves the path relative to Source, so "C:\in\a\b.png" with
            // Source "C:\in" and Target "D:\out" becomes "D:\out\a\b.png".
            string NewOutputDir = Path.Combine(targetdirectory, filepath.Replace(Source + Path.DirectorySeparatorChar, ""));
            // When the item is Source itself, nothing relative remains, so the output goes
            // straight into Target; merging folder "C:\in" gives "D:\out\in.pdf".
            if (Source == filepath)
                NewOutputDir = targetdirectory;

            string OutputDirectory = string.Empty;

            // A file's path with an extension is cut to its folder. "D:\out\a\b.png" becomes
            // "D:\out\a", and the result is then "D:\out\a\b.pdf" with the default pattern. A
            // folder's path is kept whole, even with a dot in its name.
            if (!Directory.Exists(filepath) && Path.GetExtension(NewOutputDir).StartsWith("."))
            {
                OutputDirectory = Path.GetDirectoryName(NewOutputDir);
            }
            else
            {
                OutputDirectory = NewOutputDir;
            }

            if (!Directory.Exists(OutputDirectory))
            {
                try
                {
                    // Creation failures are reported; the combined path is still returned.
                    Directory.CreateDirectory(OutputDirectory);
                    // The folder is printed only when it had to be created.
                    Console.WriteLine(OutputDirectory);
                }
                catch (Exception ex)
                {
                    WriteMessage(MessageTypes.ERROR, ex.Message, "", "");
                }
            }

            return Path.Combine(OutputDirectory, OutputPath);
        }

        /// <summary>
        /// Prints "TYPE: text" followed by an empty bracket pair; for example ERROR with "x" prints
        /// "ERROR: x [:]". A non-empty MessageObject is added after the text with a leading space,
        /// and MessageID comes right after the type label.
        /// </summary>
        private static void WriteMessage(MessageTypes MessageType, string MessageText, string MessageObject, string MessageID)
        {
            if (MessageObject != "")
                MessageObject = " " + MessageObject;
            if (MessageType == MessageTypes.BANNER)
            {
                return;
            }
            else if (MessageType == MessageTypes.FILE_ERROR)
                Console.WriteLine("{0}{3}: {1}{2} [{4}:{5}]", "ERROR", MessageText, MessageObject, MessageID, "", "");
            else
                Console.WriteLine("{0}{3}: {1}{2} [{4}:{5}]", MessageType, MessageText, MessageObject, MessageID, "", "");
        }

        /// <summary>
        /// Prints the option list and always ends the process with exit code 1, so no code after a
        /// Usage call runs.
        /// </summary>
        private static void Usage()
        {
            List<string> Message = new List<string>() 
            {
                "USAGE: ImageToPdf.exe  [options] input...",
                "/Operation= (ConvertImageToPDF,MergeFolderOfImagesToPDF)",
                "/Source=",
                "/SourceType= (file,folder,tree)",
                "/Target=",
                "/Output=",
            };
            foreach (string Line in Message)
            {
                Console.WriteLine(Line);
            }

             Environment.Exit(1);
        }
    }
}
