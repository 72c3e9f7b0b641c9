/*
 * Applies PDF security (user and owner passwords plus a permission set) to a single PDF or to
 * every PDF in a folder or folder tree. Main parses the arguments with Arguments, then
 * GetParameters fills the static fields, with app settings overridden by the command line.
 * ValidateCommand then checks those fields and leaves through Usage on any failure. After that the
 * license key is read and ProcessSource picks the files. For each file, RunCommand secures it and
 * GetTargetFileName builds its output path. Each step reads the fields set by GetParameters, so
 * that call must come first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Aquaforest.PDF;
using System.Configuration;
using System.IO;

namespace PDFSecurityAPP
{
    class SetPDFSecurity

    {
        /// <summary>
        /// Path to a single PDF or to the folder to scan, as chosen by SourceType; ValidateCommand
        /// exits when it is missing.
        /// </summary>
        static string Source = null;
        static string SourceType = null;
        /// <summary>
        /// Output folder; when null each file's secured copy is written back to the source path
        /// itself.
        /// </summary>
        static string Target = null;
        /// <summary>
        /// File name pattern for written files, where %filename stands for the source name without
        /// its extension; defaults to "%filename.pdf".
        /// </summary>
        static string Output = null;
        static string UserPassword = null;
        static string OwnerPassword = null;
        /// <summary>
        /// Stays null until a Permissions setting is found, and ValidateCommand exits in that case.
        /// </summary>
        static PDFPermission Permissions = null;
        static Arguments CommandLine = null;
        /// <summary>
        /// Raw Permissions text; ValidateCommand counts the recognised names in it.
        /// </summary>
        static string permissionString = null;

        /// <summary>
        /// Password used to open an already protected source; null or empty opens it without one.
        /// </summary>
        static string FormerPassword = null;

        /// <summary>
        /// False by default, so the first failing file ends the process with exit code 1.
        /// </summary>
        static bool OnErrorContinue = false;
        /// <summary>
        /// WriteMessage prints FILE_ERROR as "ERROR" and prints nothing for BANNER.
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
        };

        static void Main(string[] args)
        {

            try
            {


                Console.WriteLine("PDFSecurity.exe (C) Example Software Ltd 2013");
                // With no arguments args[0] throws IndexOutOfRangeException, which the first catch
                // reports before printing usage; "help" in any case prints usage and exits.
                if (args[0].ToLower() == "help")
                    Usage();
                CommandLine = new Arguments(args);
                GetParameters();
                ValidateCommand();
                // GetLicenseKey gives null when license.txt cannot be read, and that null is still
                // assigned.
                PDFToolkit.LicenseKey = GetLicenseKey();
                ProcessSource();


            }
            catch (IndexOutOfRangeException)
            {
                // An empty args array lands here through args[0].
                WriteMessage(MessageTypes.ERROR,
                        "Provide valid arguements.",
                        "",
                        "");

                Usage();

            }
            catch (Exception ex)
            {
                WriteMessage(MessageTypes.ERROR,
                         ex.Message,
                         "",
                         "");

                // Usage exits with code 1, so any exception reaching Main ends the process.
                Usage();

            }

        }

        /// <summary>
        /// SourceType is compared case-insensitively. Null or "file" means a single file; "folder"
        /// and "tree" scan for *.pdf. ValidateCommand refuses any other value.
        /// </summary>
        static void ProcessSource()
        {
            //If a folder is supplied then secure all pdf files in that folder
            if (SourceType != null && SourceType.ToLower() != "file")
            {
                //Files in source folder only
                if (SourceType.ToLower() == "folder")
                {
                    // A missing folder is skipped silently here, since ValidateCommand has already
                    // exited in that case.
                    if (Directory.Exists(Source))
                    {
                        foreach (String filepath in Directory.GetFiles(Source, "*.pdf", SearchOption.TopDirectoryOnly))
                        {

                            // Only *.pdf files directly inside Source are taken; without Target
                            // each one is overwritten by its secured copy.
                            RunCommand(filepath, Target == null ? filepath : GetTargetFileName(filepath));
                        }
                    }
                    
                }
                else
                {
                    //Files in source folder and all sub folders
                    if (SourceType.ToLower() == "tree")
                    {

                        if (Directory.Exists(Source))
                        {
                            // AllDirectories also reaches subfolders, and GetTargetFileName keeps
                            // each file's subfolder path under Target.
                            foreach (String filepath in Directory.GetFiles(Source, "*.pdf", SearchOption.AllDirectories))
                            {

                                RunCommand(filepath, Target == null ? filepath : GetTargetFileName(filepath));
                            }
                        }
                        
                    }
                }

            }
            else
            {
                //No source type or is a file, secure source pdf
                if (File.Exists(Source))
                {
                    RunCommand(Source, Target == null ? Source : GetTargetFileName(Source));
                }
                else
                {
                    // Reached only if the file disappeared after ValidateCommand checked it.
                    WriteMessage(MessageTypes.FILE_ERROR,
                               Source + " does not exist.",
                               "",
                               "");
                }
            }
        }
        /// <summary>
        /// Opens the source, applies the shared passwords and Permissions, and writes to target; on
        /// failure it closes the document, reports, and exits with 1 unless OnErrorContinue is set.
        /// </summary>
        private static void RunCommand(string source, string target)
        {//Security
            PDFDocument inputFile = null;
            try
            {

                Console.WriteLine("Setting Security For : " + Path.GetFullPath(source));

                // An empty FormerPassword is treated like no password.
                if (String.IsNullOrEmpty(FormerPassword))
                {
                    inputFile = new PDFDocument(source);
                }
                else
                {
                    inputFile = new PDFDocument(source, FormerPassword);
                }

                PDFSecurity security = new PDFSecurity();

                // The same PDFPermission instance is applied to every file in a folder or tree
                // run.
                security.Permission = Permissions;
                security.OwnerPassword = OwnerPassword;
                security.UserPassword = UserPassword;



                security.SecurePDF(inputFile, target);

                inputFile.Close();

            }
            catch (Exception ex)
            {
                if (inputFile != null) inputFile.Close();
                WriteMessage(MessageTypes.ERROR,
                       ex.Message,
                       "",
                       "");

                if (!OnErrorContinue)
                {
                    WriteMessage(MessageTypes.INFORMATION,
                     "Halting Job Because Continue On Error is set to false",
                     "",
                     "");

                    // Exiting here also stops the remaining files of a folder or tree run.
                    Environment.Exit(1);



                }

            }



        }

        /// <summary>
        /// Each failed check prints a message and calls Usage, which exits, so later checks never
        /// run after a failure.
        /// </summary>
        static void ValidateCommand()
        {



            int Permitted = 0;

            List<String> ValidProtections = new List<string>(new string[] { "AllowPrinting", "AllowModifyContents", "AllowModifyAnnotations", "AllowFillInForm", "AllowExtractForAccessibility", "AllowExtractContents", "AllowDegradedPrinting", "AllowAssembly" });

            // This check has to run before the loop below, because permissionString is set only
            // together with Permissions and would otherwise be null there.
            if (Permissions == null)
            {
                WriteMessage(MessageTypes.FILE_ERROR,
                      "No Permissions Specified.",
                      "",
                      "");
                Usage();
            }




            if (Source == null)
            {
                WriteMessage(MessageTypes.FILE_ERROR,
                       "No Source Specified.",
                       "",
                       "");

                Usage();
            }

            foreach (var item in ValidProtections)
            {
                // Case-sensitive substring match; "AllowPrinting,AllowAssembly" counts 2, and each
                // name counts at most once because the loop runs over the names.
                if (permissionString.Contains(item))
                {
                    Permitted++;
                    permissionString.Replace(item, String.Empty);
                }
            }

            // A value naming no recognised permission, such as "Print", counts 0 and ends here.
            if (Permitted == 0)
            {
                WriteMessage(MessageTypes.ERROR,
                     "No Valid Permissions Specified.",
                     "",
                     "");
                Usage();
            }

            // The type is compared in lower case, so "Folder" and "TREE" pass.
            if (SourceType != null && !new List<string>() { "file", "folder", "tree" }.Contains(SourceType.ToLower()))
            {
                WriteMessage(MessageTypes.FILE_ERROR, "Source Type \"" + SourceType + "\" is not valid.", "", "");
                Usage();
            }

            //validate source

            if (!(SourceType != null && SourceType.ToLower() != "file"))
            {
                // File mode covers both a null SourceType and "file".
                if (!File.Exists(Source))
                {
                    WriteMessage(MessageTypes.FILE_ERROR,
                                   "The source file you provided does not exist.",
                                   "",
                                   "");

                    Usage();
                }
            }
            else
            {
                //Then it should be a directory
                if (!Directory.Exists(Source))
                {
                    WriteMessage(MessageTypes.FILE_ERROR,
                                   "The source folder you provided does not exist.",
                                   "",
                                   "");

                    Usage();
                }
            }

            // Prints, for example, "INFORMATION: You have specified 2 Permissions. [:]".
            WriteMessage(MessageTypes.INFORMATION,
                   string.Format("You have specified {0} Permissions.", Permitted),
                   "",
                   "");
        }

        /// <summary>
        /// Reads license.txt from the current working directory; any read error gives null instead
        /// of an exception.
        /// </summary>
        static string GetLicenseKey()
        {
            try
            {
                using (StreamReader r = new StreamReader("license.txt"))
                {
                    return r.ReadToEnd().Trim();
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Takes the app settings value first and lets a command-line value of the same name
        /// replace it; command-line names match in any case, because StringDictionary keys are
        /// case-insensitive.
        /// </summary>
        static string GetStringParameter(string ParameterName)
        {
            string parameter = null;



            try
            {
                // For example, app setting OnErrorContinue=true together with
                // /OnErrorContinue=false gives "false".
                if (ConfigurationManager.AppSettings.Get(ParameterName) != null)
                    parameter = ConfigurationManager.AppSettings.Get(ParameterName);
                if (CommandLine[ParameterName] != null) parameter = CommandLine[ParameterName];


            }
            catch (Exception ex)
            {
                // A configuration read failure ends the process at once with code 1.
                WriteMessage(MessageTypes.ERROR, ex.Message, "", "");
                Environment.Exit(1);


            }
            return parameter;
        }

        /// <summary>
        /// Fields stay null when neither source supplies a value, except Output, which falls back
        /// to a default.
        /// </summary>
        static void GetParameters()
        {
            string parameter = "";


            //Required 
            parameter = GetStringParameter("Source");
            if (parameter != null)
            {
                Source = parameter;
            }

            //Optional
            parameter = GetStringParameter("SourceType");
            if (parameter != null)
            {

                SourceType = parameter;
            }



            parameter = GetStringParameter("Target");
            if (parameter != null)
            {

                Target = parameter;
            }

            parameter = GetStringParameter("Output");
            if (parameter != null)
            {

                Output = parameter;
            }
            else
            {
                // With this default, "Report.pdf" is written as "Report.pdf" inside the target
                // folder.
                Output = "%filename.pdf";
            }

            //Specific for PDFSecurity
            parameter = GetStringParameter("UserPassword");
            if (parameter != null)
            {

                UserPassword = parameter;
            }

            parameter = GetStringParameter("OwnerPassword");
            if (parameter != null)
            {

                OwnerPassword = parameter;
            }

            parameter = GetStringParameter("FormerPassword");
            if (parameter != null)
            {

                FormerPassword = parameter;
            }

            parameter = GetStringParameter("Permissions");
            if (parameter != null)
            {
                // Each recognised name found in the value grants that permission; a new
                // PDFPermission permits nothing, so names not present stay forbidden.
                Permissions = new PDFPermission();
                permissionString = parameter;

                // Substring matching lets several names share one value with any separator, such
                // as "AllowPrinting,AllowFillInForm".
                if (parameter.Contains("AllowAssembly"))
                {
                    Permissions.AllowAssembly = true;
                }
                if (parameter.Contains("AllowDegradedPrinting"))
                {
                    Permissions.AllowDegradedPrinting = true;

                }
                if (parameter.Contains("AllowExtractContents"))
                {
                    Permissions.AllowExtractContents = true;

                }
                if (parameter.Contains("AllowExtractForAccessibility"))
                {
                    Permissions.AllowExtractForAccessibility = true;

                }
                if (parameter.Contains("AllowFillInForm"))
                {
                    Permissions.AllowFillInForm = true;

                }
                if (parameter.Contains("AllowModifyAnnotations"))
                {
                    Permissions.AllowModifyAnnotations = true;

                }
                if (parameter.Contains("AllowModifyContents"))
                {
                    Permissions.AllowModifyContents = true;

                }
                if (parameter.Contains("AllowPrinting"))
                {
                    Permissions.AllowPrinting = true;

                }
            }

            parameter = GetStringParameter("OnErrorContinue");
            if (parameter != null)
            {
                // Any value other than "false" in some case turns it on, including a bare
                // /OnErrorContinue flag, which Arguments stores as "true".
                if (parameter.ToLower() == "false") OnErrorContinue = false; else OnErrorContinue = true;
            }


        }
        /// <summary>
        /// Builds Target plus the file's path relative to Source, then swaps the file name for the
        /// Output pattern.
        /// </summary>
        static string GetTargetFileName(string filepath)
        {
            string TargetDirectory = string.Empty;

            //Parse target to folder
            if (Path.HasExtension(Target))
            {
                // A Target with an extension, such as "out.pdf", is rejected, and Usage exits.
                Console.WriteLine("Target Directory cant be a filename.");
                Usage();
            }
            else
            {
                TargetDirectory = Target;
            }

            //Get New File Name
            string NewFileName = string.Empty;
            if (File.Exists(filepath))
            {
                // "%filename" matches in any case and the inserted name keeps its case:
                // "%FileName_sec.pdf" for "Report.pdf" gives "Report_sec.pdf".
                NewFileName = Output.Replace("%filename", Path.GetFileNameWithoutExtension(filepath), StringComparison.OrdinalIgnoreCase);
            }
            else
            {
                // Otherwise the Output pattern is used literally, with %filename left in place.
                NewFileName = Output;
            }

            // Source "C:\in", file "C:\in\sub\a.pdf" and Target "C:\out" give the relative part
            // "sub\a.pdf" and FullPath "C:\out\sub\a.pdf".
            string FullPath = Path.Combine(TargetDirectory, filepath.Replace(Source + Path.DirectorySeparatorChar, ""));

            // In single-file mode the file is Source itself, so the output goes straight into
            // Target.
            if (Source == filepath) FullPath = TargetDirectory;

            string path = string.Empty;

            // A FullPath ending in a file such as "C:\out\sub\a.pdf" reduces to its folder
            // "C:\out\sub", while a bare folder Target is used as it is.
            if (Path.GetExtension(FullPath).StartsWith("."))
            {
                path = Path.GetDirectoryName(FullPath);
            }
            else
            {
                path = FullPath;
            }


            if (!Directory.Exists(path))
            {
                // A failed create is reported here; the write then fails inside RunCommand and
                // follows OnErrorContinue.
                try
                {
                    // Creates any missing parent folders as well, so tree runs rebuild the source
                    // folder layout under Target.
                    Directory.CreateDirectory(path);
                    Console.WriteLine(path);
                }
                catch (Exception ex)
                {
                    WriteMessage(MessageTypes.ERROR, ex.Message, "", "");
                }
            }


            // With Output "%filename_sec.pdf" this yields "C:\out\sub\a_sec.pdf".
            return Path.Combine(path, NewFileName);


        }


        /// <summary>
        /// Prints "TYPE: text [:]", for example "ERROR: No Source Specified. [:]", where MessageID
        /// follows the type and MessageObject follows the text.
        /// </summary>
        static void WriteMessage(MessageTypes MessageType, string MessageText, string MessageObject, string MessageID)
        {


            // A non-empty object gets a leading space so it does not run into the text.
            if (MessageObject != "")
                MessageObject = " " + MessageObject;

            if (MessageType != MessageTypes.BANNER)
            {
                if (MessageType == MessageTypes.FILE_ERROR)
                {
                    Console.WriteLine("{0}{3}: {1}{2} [{4}:{5}]",
                        "ERROR",
                        MessageText,
                        MessageObject,
                        MessageID,
                        "",
                        "");
                }
                else
                {
                    // The enum value prints by name, such as "WARNING".
                    Console.WriteLine("{0}{3}: {1}{2} [{4}:{5}]",
                        MessageType,
                        MessageText,
                        MessageObject,
                        MessageID,
                        "",
                        "");
                }
            }
        }

        /// <summary>
        /// Every call ends the process with code 1, so callers never continue after it.
        /// </summary>
        static void Usage()
        {
            List<String> lines = new List<string>();
            lines.Add(@"USAGE: PDFSecurity.exe  [options] input...");
            lines.Add(@"/Source=");
            lines.Add(@"/SourceType= (file,folder,tree)");
            lines.Add(@"/Target=");
            lines.Add(@"/Output=");
            lines.Add(@"/UserPassword=");
            lines.Add(@"/OwnerPassword=");
            lines.Add(@"/FormerPassword=");
            lines.Add(@"/Permissions=AllowPrinting,AllowModifyContents,AllowModifyAnnotations,AllowFillInForm,AllowExtractForAccessibility,AllowExtractContents,AllowDegradedPrinting,AllowAssembly");

            foreach (var item in lines)
            {
                Console.WriteLine(item);
            }

            Environment.Exit(1);


        }


    }

}
