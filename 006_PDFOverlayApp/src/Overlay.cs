/*
 * Runs a console job that stamps one overlay PDF onto a single PDF, onto every PDF in a folder, or
 * onto every PDF in a folder tree. Main parses the command line with Arguments. GetParameters then
 * fills the static fields from app settings and the command line, ValidateCommand checks them, the
 * license key is read from license.txt, and ProcessSource picks the files. Each file goes through
 * RunCommand, which opens it and the overlay and writes the result either to a path built by
 * GetTargetFileName or to its own path when no Target is given.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using Aquaforest.PDF;
using System.IO;

namespace PDFOverlayApp
{
    class Overlay
    {
        /// <summary>
        /// Set once by GetParameters, with Output possibly replaced by ValidateCommand; every later
        /// step reads these fields. Output is a file name template in which %filename stands for
        /// the input's name without extension.
        /// </summary>
        private static string Source = null;
        private static string SourceType = null;
        private static string Target = null;
        private static string Output = null;
        private static string OverlayPDF = null;
        private static Arguments CommandLine = null;
        private static string Password = null;
        private static bool OnErrorContinue = false;

        /// <summary>
        /// Labels for WriteMessage: FILE_ERROR prints with the label ERROR, and BANNER prints
        /// nothing at all.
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

        static void Main(string[] args)
        {
            Console.WriteLine(@"PDFOverlay.exe (C) Contoso Software 2013");
            try
            {
                // With no arguments, args[0] throws IndexOutOfRangeException, which the catch
                // below reports as invalid arguments before printing usage. "help" exits here
                // through Usage.
                if (args[0].ToLower() == "help")
                    Usage();

                // Must come before GetParameters, since GetStringParameter reads CommandLine for
                // every key.
                CommandLine = new Arguments(args);

                GetParameters();

                ValidateCommand();

                // A missing or unreadable license.txt gives a null key rather than an error here.
                PDFToolkit.LicenseKey = GetLicenseKey();

                ProcessSource();


            }
            catch (IndexOutOfRangeException)
            {
                WriteMessage(MessageTypes.ERROR, "Provide valid arguements.", "", "");
                Usage();
            }
            catch (Exception e)
            {
                // Any other exception also ends in Usage, which exits with code 1.
                WriteMessage(MessageTypes.ERROR, e.Message, "", "");
                Usage();
            }
        }

        static void ProcessSource()
        {
            String[] files;
            // No SourceType means a single file. ValidateCommand refuses a type other than file,
            // folder or tree.
            if (SourceType == null || SourceType.ToLower() == "file")
            {
                // When no Target is given, RunCommand gets the source path itself as the output
                // path.
                if (File.Exists(Source))
                    RunCommand(Source,(Target == null) ? Source : GetTargetFileName(Source));
                else
                {
                    WriteMessage(MessageTypes.FILE_ERROR, Source + " does not exist.", "", "");
                }
            }
            else if (SourceType != null && SourceType.ToLower() == "folder")
            {
                if (Directory.Exists(Source))
                {
                    // Only *.pdf files lying directly in Source are taken. ValidateCommand has
                    // already refused a folder that does not exist.
                    files = Directory.GetFiles(Source, "*.pdf", SearchOption.TopDirectoryOnly);
                    foreach (string file in files)
                    {
                        RunCommand(file, (Target == null) ? file : GetTargetFileName(file));
                    }
                            
                }
            }
            else if (SourceType != null && SourceType.ToLower() == "tree")
            {
                if (Directory.Exists(Source))
                {
                    // Same as the folder case, but every subfolder is searched; GetTargetFileName
                    // mirrors each subfolder path under Target.
                    files = Directory.GetFiles(Source, "*.pdf", SearchOption.AllDirectories);
                    foreach (string file in files)
                    {
                        RunCommand(file, (Target == null) ? file : GetTargetFileName(file));
                    }

                }
            }

        }

        static void RunCommand(string source,string target)
        {

            Console.WriteLine("Overlaying : " + Path.GetFullPath(source) + " \nwith " + Path.GetFullPath(OverlayPDF));
           
            PDFDocument pdf = null, overlay = null;
            try
            {
                                
                // One Password is used to open both the source and the overlay document.
                if (Password == null)
                {
                    pdf = new PDFDocument(source);
                    overlay = new PDFDocument(OverlayPDF);
                }
                else
                {
                    pdf = new PDFDocument(source,Password);
                    overlay = new PDFDocument(OverlayPDF,Password);
                }

                // The overlay document is passed first and the page source second.
                PDFOverlay overlayProcess = new PDFOverlay(overlay, pdf);

                overlayProcess.ApplyOverlay(target);
                pdf.Close();
                overlay.Close();
                
                
            }
            catch (Exception e)
            {
                // Closes whichever document was opened before the failure, since either
                // constructor or the overlay step may throw.
                if (pdf != null) pdf.Close();
                if (overlay != null) overlay.Close();
                WriteMessage(MessageTypes.ERROR, e.Message, "", "");
                if (!OnErrorContinue)
                {
                    WriteMessage(MessageTypes.INFORMATION, "Halting Job Because Continue On Error is set to false", "", "");
                    // Exit code 1 ends the whole job, so later files in a folder or tree are not
                    // processed.
                    Environment.Exit(1);
                }
            }


        }

        /// <summary>
        /// Each failed check prints a message and calls Usage, which exits, so each later check can
        /// assume the earlier ones passed.
        /// </summary>
        static void ValidateCommand()
        {

            //Check that a source file or folder were provided.
            if (Source == null)
            {
                WriteMessage(MessageTypes.FILE_ERROR, @"No Source Specified.", "", "");
                Usage();
            }
            // Check that an output file name was provided.
            if (Output == null || !Output.ToLower().EndsWith(".pdf"))
            {
                // A missing Output, or one not ending in .pdf in any case, falls back to the
                // input's own name: "report.pdf" is written as "report.pdf" in the target folder.
                Output = @"%filename.pdf";
            }

            // Check that an overlay file name was provided.
            if (OverlayPDF == null)
            {
                WriteMessage(MessageTypes.FILE_ERROR, @"No Overlay File Specified.", "", "");
                Usage();
            }

            // SourceType is matched without regard to case, and a null SourceType is treated as
            // file.
            if (SourceType != null && !new List<string>() { "file", "folder", "tree" }.Contains(SourceType.ToLower()))
            {
                WriteMessage(MessageTypes.FILE_ERROR, "Source Type \"" + SourceType + "\" is not valid.", "", "");
                Usage();
            }

            if (SourceType == null || SourceType.ToLower() == "file")
            {
                if (!File.Exists(Source))
                {
                    WriteMessage(MessageTypes.FILE_ERROR, @"The source file you provided does not exist.", "", "");
                    Usage();                                    
                }
            }
            else
            {
                if (!Directory.Exists(Source))
                {
                    WriteMessage(MessageTypes.FILE_ERROR, @"The source folder you provided does not exist.", "", "");
                    Usage();     
                }
            }

        }

        /// <summary>
        /// Returns null when neither the config file nor the command line has the key.
        /// </summary>
        private static string GetStringParameter(string ParameterName)
        {

            String sReturn = null;
            try
            {
                // App settings are read first so that a command-line value can replace them.
                if (ConfigurationManager.AppSettings.Get(ParameterName) != null) sReturn = ConfigurationManager.AppSettings.Get(ParameterName);
                // The command line overrides the config file. Any failure reading either one prints
                // its message and ends the process with code 1.
                if (CommandLine[ParameterName] != null) sReturn = CommandLine[ParameterName];
            }
            catch (Exception ex)
            {
                WriteMessage(MessageTypes.ERROR, ex.Message, "", "");
                Environment.Exit(1);
            }

            return sReturn;
        }

        private static void GetParameters()
        {
            string Value = "";

            Value = GetStringParameter("Source");
            if (Value != null)
            {

                Source = Value;

            }

            Value = GetStringParameter("SourceType");
            if (Value != null)
            {
                SourceType = Value;
            }

            Value = GetStringParameter("Target");
            if (Value != null)
            {
                Target = Value;
            }

            Value = GetStringParameter("Output");
            if (Value != null)
            {
                Output = Value;
            }

            Value = GetStringParameter("Overlay");
            if (Value != null)
            {
                OverlayPDF = Value;
            }

            Value = GetStringParameter("Password");
            if (Value != null)
            {
                Password = Value;
            }

            Value = GetStringParameter("OnErrorContinue");
            if (Value != null)
            {
                // Only "false", in any case, turns this off; any other value, such as "no", turns
                // it on. With it on, RunCommand logs a failed file and goes on to the next one.
                if (Value.ToLower() == "false")
                    OnErrorContinue = false;
                    else
                    OnErrorContinue = true;
            }
        }

        /// <summary>
        /// The relative path resolves against the process's current directory, and the key is
        /// trimmed of surrounding whitespace.
        /// </summary>
        static string GetLicenseKey()
        {
            try
            {
                using (StreamReader sr = new StreamReader("license.txt"))
                {
                    return sr.ReadToEnd().Trim();
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Builds the output path for one input file below Target, rebuilding the file's place
        /// under Source. Trace with Source C:\in, file C:\in\sub\a.pdf, Target D:\out and Output
        /// %filename.pdf: the Source prefix is removed, leaving sub\a.pdf. tempDir becomes
        /// D:\out\sub\a.pdf, its extension makes outDir D:\out\sub, and the result is
        /// D:\out\sub\a.pdf.
        /// </summary>
        private static string GetTargetFileName(string filepath)
        {

            String TargetDir = String.Empty;
            // The target must be a directory, not a file name
            if (Path.HasExtension(Target))
            {
                Console.WriteLine("Target Directory cant be a filename.");
                Usage();
            }
            else
            {
                TargetDir = Target;
            }

            String outName = String.Empty;
            if (File.Exists(filepath))
            {
                // "%filename" matches in any case and the template keeps its own: Output
                // "Out_%FileName.pdf" for "Report.pdf" gives "Out_Report.pdf".
                outName = Output.Replace(@"%filename", Path.GetFileNameWithoutExtension(filepath), StringComparison.OrdinalIgnoreCase);
            }
            else
            {
                // When the file cannot be found, the template is used as is, with %filename left
                // in place.
                outName = Output;
            }

            //create target string
            string tempDir = Path.Combine(TargetDir, filepath.Replace(Source + Path.DirectorySeparatorChar, ""));

            // A single-file Source leaves no relative part to strip, so the output goes straight
            // into Target.
            if (Source == filepath)
                tempDir = TargetDir;

            string outDir = String.Empty;

            // A path with an extension names a file, so its folder is taken; otherwise tempDir is
            // already a folder.
            if (Path.GetExtension(tempDir).StartsWith("."))
            {
                outDir = Path.GetDirectoryName(tempDir);
            }
            else
            {
                outDir = tempDir;
            }

            if (!Directory.Exists(outDir))
            {
                try
                {
                    // A failure here is only logged, and the combined path is still returned.
                    Directory.CreateDirectory(outDir);
                    Console.WriteLine(outDir);
                }
                catch (Exception ex)
                {
                    WriteMessage(MessageTypes.ERROR, ex.Message, "", "");
                }

            }

            return Path.Combine(outDir, outName);

        }

        /// <summary>
        /// Every call here passes empty MessageObject and MessageID, so WriteMessage(ERROR, "x",
        /// "", "") prints "ERROR: x [:]".
        /// </summary>
        private static void WriteMessage(MessageTypes MessageType, string MessageText, string MessageObject, string MessageID)
        {
            // A non-empty object is set off from the text by a leading space.
            if (MessageObject != "")
                MessageObject = " " + MessageObject;

            if (MessageType != MessageTypes.BANNER)
            {
                if (MessageType == MessageTypes.FILE_ERROR)
                {
                    Console.WriteLine(@"{0}{3}: {1}{2} [{4}:{5}]", "ERROR", MessageText, MessageObject, MessageID, "", "");
                }
                else
                {
                    Console.WriteLine(@"{0}{3}: {1}{2} [{4}:{5}]", MessageType, MessageText, MessageObject, MessageID, "", "");
                }
            }
        }

        /// <summary>
        /// Never returns: it ends the process with exit code 1, so a caller's later code runs only
        /// when its check passed.
        /// </summary>
        private static void Usage()
        {
            List<string> lst = new List<string>();
            lst.Add("USAGE: PDFOverlayApp.exe  [options] input...");
            lst.Add("/Source=");
            lst.Add("/SourceType= (file,folder,tree)");
            lst.Add("/Target=");
            lst.Add("/Output=");
            lst.Add("/Overlay=");
            lst.Add("/Password=");

            foreach (string str in lst)
            {
                Console.WriteLine(str);
            }

            
            Environment.Exit(1);

        }

    }
}
