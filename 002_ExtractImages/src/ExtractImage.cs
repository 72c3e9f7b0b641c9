/*
 * Extracts images from a single PDF, or from every PDF in a folder or folder tree, as a console
 * tool. Main builds an Arguments object from the command line, GetParameters copies settings from
 * app config and then the command line into static fields, ValidateCommand checks them, and the
 * license key is read from a file. ProcessSource then picks the PDFs and calls RunCommand for each
 * one, which opens the PDF and hands it to the toolkit's image extractor. The static fields are
 * state shared by every method, so they must be filled before ProcessSource runs. Most failures
 * print through WriteMessage and end in Usage, which exits with code 1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Aquaforest.PDF;
using System.IO;
using System.Configuration;

namespace ExtractImages
{
    class ExtractImage
    {
        static string Source = null;
        static string SourceType = null;
        static string Target = null;
        static string Prefix = null;
        static bool AddKey = false;
        static string Password = null;
        /// <summary>
        /// -1 means no page was given; RunCommand treats any value of 0 or below as "all pages".
        /// </summary>
        static int PageNumber = -1;
        static Arguments CommandLine = null;
        /// <summary>
        /// With the default of false, the first PDF that fails to process ends the whole run.
        /// </summary>
        static bool OnErrorContinue = false;

        /// <summary>
        /// Only the name of a value is printed, except that FILE_ERROR prints as "ERROR" and BANNER
        /// prints nothing.
        /// </summary>
        enum MessageTypes
        {
            PROCESSING = 0,
            INFORMATION = 1,
            WARNING = 2,
            ERROR = 3,
            FILE_ERROR = 4,
            BANNER = 5,
            CONVERSION_ERROR = 6
        }

        /// <summary>
        /// Every failure path ends in Usage, which exits with code 1. With no arguments, args[0]
        /// throws, and the handler asks for valid arguments and then prints the usage.
        /// </summary>
        static void Main(string[] args)
        {
            Console.WriteLine("ExtractImage.exe (C) Aquaforest Ltd 2013");
            try
            {
                // "help" in any case prints the usage and exits before any parsing.
                if (args[0].ToLower() == "help") Usage();
                // The order matters: GetParameters reads CommandLine, ValidateCommand checks the
                // fields it fills, and the key is set before any PDF is opened.
                CommandLine = new Arguments(args);
                GetParameters();
                ValidateCommand();
                PDFToolkit.LicenseKey = GetLicenseKey();
                ProcessSource();
            }
            catch (IndexOutOfRangeException)
            {
                // Any IndexOutOfRangeException raised later in the try also lands here and gets
                // the same message.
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
        /// ValidateCommand refuses a SourceType other than file, folder or tree (in any case).
        /// Without a Target, each PDF's own path is passed as the extraction target.
        /// </summary>
        static void ProcessSource()
        {
            string[] FilesInFolder;
            // A missing SourceType falls back to single-file mode.
            if (SourceType == null || SourceType.ToLower() == "file")
            {
                if (File.Exists(Source))
                    RunCommand(Source, Target==null ? Source:GetTargetFileName(Source));
                else
                {
                    WriteMessage(MessageTypes.FILE_ERROR, Source + " does not exist.", "", "");
                }
            }
            else if(SourceType.ToLower()=="folder")
            {
                if(Directory.Exists(Source))
                {
                    // Only PDFs directly in the folder are taken; subfolders are ignored.
                    FilesInFolder = Directory.GetFiles(Source, "*.pdf", SearchOption.TopDirectoryOnly);
                    foreach (string sourcefile in FilesInFolder)
                    {
                        RunCommand(sourcefile, Target == null ? sourcefile : GetTargetFileName(sourcefile));
                    }   
                }
            }
            else if(SourceType.ToLower()=="tree")
            {
                if(Directory.Exists(Source))
                {
                    // Subfolders are searched too, and GetTargetFileName rebuilds each file's
                    // relative subfolder under Target.
                    FilesInFolder = Directory.GetFiles(Source, "*.pdf", SearchOption.AllDirectories);
                    foreach (string sourcefile in FilesInFolder)
                    {
                        RunCommand(sourcefile, Target == null ? sourcefile : GetTargetFileName(sourcefile));
                    }   
                }
            }
        }

        static void RunCommand(string source, string target)
        {
            Console.WriteLine("Extracting Images From : " + Path.GetFullPath(source));
            PDFDocument Mypdf = null;
            string ImageName;
            PDFImageExtractor ImageExtractor;
            
            // open the pdf
            try
            {
                // Prefix is never null here because ValidateCommand calls Usage when it is
                // missing; "%filename" in any case names images after the PDF, so "a.pdf" gives
                // "a".
                ImageName = (Prefix.ToLower() == "%filename") ? Path.GetFileNameWithoutExtension(source) : Prefix;

                if (Password == null)
                    Mypdf = new PDFDocument(source);
                else
                    Mypdf = new PDFDocument(source, Password);

                ImageExtractor = new PDFImageExtractor(Mypdf);

                // A positive page limits extraction to that one page; otherwise the overload
                // without a page is called.
                if (PageNumber > 0)
                {
                    ImageExtractor.ExtractImages(target, ImageName, AddKey, PageNumber);
                }
                else
                {
                    ImageExtractor.ExtractImages(target, ImageName, AddKey);
                }

                // close the pdf
                Mypdf.Close();
            }
            catch (Exception ex)
            {
                // The document is closed on failure as well, so a half-processed file is not left
                // open.
                if (Mypdf != null) Mypdf.Close();
                WriteMessage(MessageTypes.ERROR, ex.Message, "", "");
                // With OnErrorContinue set, the error is only printed and the caller moves on to
                // the next file.
                if (!OnErrorContinue)
                {
                    WriteMessage(MessageTypes.INFORMATION, "Halting Job Because Continue On Error is set to false", "", "");
                    Environment.Exit(1);                    
                }                
            }
        }
        #region Application Functions

        static string GetLicenseKey()
        {
            //   Read licence key from a file.
            //   You will need a file license.txt, with the licence key in the first line.
            //   This is to ensure that the licence key is not overwritten for every update of the application.
            string Licence;
            try
            {
                // The path is relative, so the file is looked up in the current working directory;
                // the whole file is read, not just its first line.
                using (StreamReader reader = new StreamReader("license.txt"))
                {
                    Licence = reader.ReadToEnd();
                }
            }
            catch (Exception)
            {
                // Any read failure, such as a missing file, yields a null key rather than stopping
                // the run.
                return null;
            }

            //Return the key.
            return Licence.Trim();
        }

        static void ValidateCommand()
        {
            // Usage exits the process, so the checks stop at the first one that fails.
            if(Source==null)
            {
                WriteMessage(MessageTypes.FILE_ERROR, "No Source Specified.", "", "");
                Usage();                
            }

            if (Prefix == null)
            {
                WriteMessage(MessageTypes.FILE_ERROR, "No Prefix Specified.", "", "");
                Usage();                
            }

            // The comparison is case-insensitive, so "Folder" and "TREE" are accepted.
            if (SourceType != null && !new List<string>() { "file", "folder", "tree" }.Contains(SourceType.ToLower()))
            {
                WriteMessage(MessageTypes.FILE_ERROR, "Source Type \"" + SourceType + "\" is not valid.", "", "");
                Usage();
            }

            //Sourcetype is file, check if file exists
            if (SourceType == null || SourceType.ToLower() == "file") //Default SourceType, source can be FILE,FOLDER or a TREE
            {
                if (!File.Exists(Source))
                {
                    WriteMessage(MessageTypes.FILE_ERROR, "The source file you provided does not exist.", "", "");
                    Usage();
                }
            }
            else //Sourcetype is Folder, check if folder exists
            {
                if(!Directory.Exists(Source))
                {
                    WriteMessage(MessageTypes.FILE_ERROR, "The source folder you provided does not exist.", "", "");
                    Usage();                    
                }
            }
        }

        /// <summary>
        /// A command-line value overrides the appSettings entry of the same name. Any exception
        /// prints its message and exits with code 1.
        /// </summary>
        static string GetStringParameter(string ParameterName)
        {
            string Param = null;

            try
            {
                if (ConfigurationManager.AppSettings.Get(ParameterName) != null)
                    Param = ConfigurationManager.AppSettings.Get(ParameterName);
                if (CommandLine[ParameterName] != null)
                    Param = CommandLine[ParameterName];
            }
            catch (Exception ex)
            {
                WriteMessage(MessageTypes.ERROR, ex.Message, "", "");
                Environment.Exit(1);
            }
            return Param;
        }

        static void GetParameters()
        {
            string str = "";
            
            /*Command paramters*/
            str = GetStringParameter("Source");
            if (str != null)
            {
                Source = str;
            }

            str = GetStringParameter("SourceType");
            if (str != null)
            {
                SourceType = str;
            }

            str = GetStringParameter("Target");
            if (str != null)
            {
                Target = str;
            }

            str = GetStringParameter("Prefix");
            if (str != null)
            {
                Prefix = str;
            }

            str = GetStringParameter("AddKey");
            if (str != null)
            {
                // Any value other than "false" turns the option on, including the "true" that
                // Arguments stores for a bare /AddKey.
                if (str.ToLower() == "false") AddKey= false;
                else AddKey = true;
            }

            str = GetStringParameter("Password");
            if (str != null)
            {
                Password = str;
            }

            str = GetStringParameter("PageNumber");
            try
            {
                if (str != null)
                {
                    // Values such as "2x" make int.Parse throw, which prints the message and exits
                    // through Usage.
                    PageNumber = int.Parse(str);
                }
            }
            catch (Exception)
            {
                Console.WriteLine("PageNumber is a wrong format");
                Usage();
            }

            str = GetStringParameter("OnErrorContinue");
            if (str != null)
            {
                if (str.ToLower() == "false") OnErrorContinue = false;
                else OnErrorContinue = true;
            }
        }

        static string GetTargetFileName(string filepath)
        {
            string TargetFolder = string.Empty;

            // A Target with an extension, such as "out.txt", is refused and the process exits
            // through Usage.
            if (!Path.HasExtension(Target))
            {
                TargetFolder = Target;
            }
            else
            {
                Console.WriteLine("Target Directory cant be a filename.");
                Usage();                
            }

            //Target File Name
            string TargetFileName = string.Empty;
            TargetFileName = Path.GetFileNameWithoutExtension(filepath);

            //Target File Path
            string TargetFilePath = Path.Combine(TargetFolder, filepath.Replace(Source + Path.DirectorySeparatorChar, ""));
            // In file mode the source path is the file itself, so the target folder is Target
            // itself; "C:\in\a.pdf" with Target "D:\out" ends as "D:\out\a".
            if (Source == filepath) TargetFilePath = TargetFolder;

            //Target Folder Path            
            string TargetFolderPath = string.Empty;
            // A path ending in a file name, such as "D:\out\sub\a.pdf", is cut back to its folder
            // "D:\out\sub"; a bare folder path is kept.
            if (Path.GetExtension(TargetFilePath).StartsWith("."))
            {
                TargetFolderPath = Path.GetDirectoryName(TargetFilePath);
            }
            else
            {
                TargetFolderPath = TargetFilePath;
            }

            if (!Directory.Exists(TargetFolderPath))
            {
                try
                {
                    // A failure to create the folder is reported here.
                    Directory.CreateDirectory(TargetFolderPath);
                    Console.WriteLine(TargetFolderPath);
                }
                catch (Exception ex)
                {
                    // The error is only printed, and the path is still returned for the extractor.
                    WriteMessage(MessageTypes.ERROR, ex.Message, "", "");
                }
            }

            // The result is the folder plus the PDF's base name without extension, such as
            // "D:\out\sub\a".
            return Path.Combine(TargetFolderPath, TargetFileName);
        }

        static void WriteMessage(MessageTypes MessageType, string MessageText, string MessageObject, string MessageID)
        {
            // A non-empty object gets a leading space so it sits apart from the message text.
            if(MessageObject!="") MessageObject=" "+MessageObject;
            if (MessageType != MessageTypes.BANNER)
            {
                if(MessageType==MessageTypes.FILE_ERROR)
                    Console.WriteLine("{0}{3}: {1}{2} [{4}:{5}]", "ERROR", MessageText, MessageObject, MessageID, "", "");
                else
                    Console.WriteLine("{0}{3}: {1}{2} [{4}:{5}]", MessageType, MessageText, MessageObject, MessageID, "", "");
            }
        }
        
        static void Usage()
        {
            List<string> lines = new List<string>();            
            lines.Add("USAGE: ExtractImage.exe  [options] input...");
            lines.Add("/Source=");
            lines.Add("/SourceType= (file,folder,tree)");
            lines.Add("/Target=");
            lines.Add("/Prefix=");
            lines.Add("/AddKey");
            lines.Add("/PageNumber=");
            lines.Add("/Password=");

            foreach (string line in lines)
            {
                Console.WriteLine(line);
            }
            // Exiting here means no call after Usage ever runs, which the validation and error
            // paths rely on.
            Environment.Exit(1);
        }
        #endregion
    }
}
