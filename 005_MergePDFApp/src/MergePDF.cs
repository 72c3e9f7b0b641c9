/*
 * Merges the PDF files of a folder into one PDF, or does so for a folder and every folder beneath
 * it, with one output file per folder. Main builds an Arguments parser from the command line, and
 * GetParameters fills the shared static fields from app settings, with command-line values taking
 * precedence. ValidateCommand then checks those fields and sets a default output name. After the
 * license key is read, ProcessSource visits each folder and passes it to RunCommand, whose output
 * path comes from GetTargetFileName. Usage ends the process with exit code 1, so any failed check
 * stops the run there.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Aquaforest.PDF;
using System.Configuration;
using System.Collections.Specialized;
using System.Text.RegularExpressions;

namespace MergePDFApp
{
    class MergePDF
    {
        /// <summary>
        /// Root folder to merge; GetTargetFileName compares folder paths against it as an exact
        /// string.
        /// </summary>
        private static string Source = null;
        /// <summary>
        /// A null value is treated as "folder" by both ValidateCommand and ProcessSource.
        /// </summary>
        private static string SourceType = null;
        private static string Target = null;
        /// <summary>
        /// Output file name pattern; "%foldername" in it is replaced by the name of each merged
        /// folder.
        /// </summary>
        private static string Output = null;
        private static Arguments CommandLine = null;
        /// <summary>
        /// Stays false unless set, so the first failed merge ends the run.
        /// </summary>
        private static bool OnErrorContinue = false;

        private enum MessageTypes { PROCESSING, INFORMATION, WARNING, ERROR, FILE_ERROR, BANNER, CONVERSION_ERROR };


        /// <summary>
        /// The steps must run in this order, because each one reads static fields that the one
        /// before it set.
        /// </summary>
        static void Main(string[] args)
        {
            Console.WriteLine("MergePDF.exe (C) Northwind Software 2013");
            
            try
            {
                // With no arguments, args[0] throws and the handler below asks for valid
                // arguments and prints the usage.
                if (args[0].ToLower() == "help")
                    Usage();
                // The parser must exist before GetParameters, because GetStringParameter indexes
                // CommandLine.
                CommandLine = new Arguments(args);
                GetParameters();
                ValidateCommand();
                // This is null when license.txt cannot be read.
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
                WriteMessage(MessageTypes.ERROR, e.Message, "", "");
                Usage();
            }
        }

        /// <summary>
        /// Reads license.txt from the current working directory and trims surrounding whitespace,
        /// so "KEY\r\n" yields "KEY". Any read failure returns null instead of throwing.
        /// </summary>
        private static string GetLicenseKey()
        {
            string key;
            try
            {
                using (StreamReader keyStream = new StreamReader("license.txt"))
                {
                    key = keyStream.ReadToEnd();
                }
            }
            catch (Exception)
            {
                return null;
            }

            return key.Trim();
        }

        /// <summary>
        /// For "folder", only Source itself is merged. For "tree", Source is merged first and then
        /// every subfolder at any depth, each into its own file. ValidateCommand has already
        /// rejected other types and missing folders.
        /// </summary>
        private static void ProcessSource()
        {
            if (SourceType == null || SourceType.ToLower() == "folder")
            {
                if (Directory.Exists(Source))
                {
                    RunCommand(Source, GetTargetFileName(Source));
                }
            }
            else if (SourceType.ToLower() == "tree")
            {
                if (Directory.Exists(Source))
                {
                    // The subfolder list is taken once, before any merge, so directories created
                    // during the run are not visited.
                    string[] folderNames = Directory.GetDirectories(Source, "*.*", SearchOption.AllDirectories);
                    RunCommand(Source, GetTargetFileName(Source));
                    foreach (string folderPath in folderNames)
                    {
                        RunCommand(folderPath, GetTargetFileName(folderPath));
                    }
                }
            }
        }


        /// <summary>
        /// Creates the target's parent directory if needed, then merges the PDFs in source into
        /// target. On failure it prints the message and exits with code 1, unless OnErrorContinue
        /// lets the caller move on to the next folder.
        /// </summary>
        private static void RunCommand(string source, string target)
        {
            try
            {
                Console.WriteLine("Merging : " + Path.GetFullPath(source));
                PDFMerger merger = new PDFMerger();

                if (!Directory.Exists(Path.GetDirectoryName(target)))
                    Directory.CreateDirectory(Path.GetDirectoryName(target));

                merger.MergeFolderOfPDFs(source, target, false);
                
            }
            catch (Exception ex)
            {
                WriteMessage(MessageTypes.ERROR, ex.Message, "", "");

                if(!OnErrorContinue)
                {
                    WriteMessage(MessageTypes.INFORMATION, "Halting Job Because Continue On Error is set to false", "", "");
                    Environment.Exit(1);
                }
            }
        }

        private static void ValidateCommand()
        {
            if (Source == null)
            {
                WriteMessage(MessageTypes.FILE_ERROR, "No Source Specified.", "", "");
                Usage();
            }

            // The check ignores case, so an Output ending in ".PDF" is kept.
            if (Output == null || !Output.ToLower().EndsWith(".pdf"))
            {
                Output = "%foldername.pdf";
            }

            // ProcessSource merges only a folder or a tree.
            if (SourceType != null && !new List<string>() { "folder", "tree" }.Contains(SourceType.ToLower()))
            {
                WriteMessage(MessageTypes.FILE_ERROR, "Source Type \"" + SourceType + "\" is not valid.", "", "");
                Usage();
            }
            else if (!Directory.Exists(Source))
            {
                WriteMessage(MessageTypes.FILE_ERROR, "The source folder you provided does not exist.", "", "");
                Usage();
            }


        }

        /// <summary>
        /// Reads the app setting first and lets the command line override it. For example, a
        /// setting Target=C:\out together with /Target=D:\x gives D:\x. The result is null when
        /// neither source has the name.
        /// </summary>
        private static string GetStringParameter(string ParameterName)
        {
            string parameterValue = null;
            try
            {
                if (ConfigurationManager.AppSettings.Get(ParameterName) != null)
                    parameterValue = ConfigurationManager.AppSettings.Get(ParameterName);
                if (CommandLine[ParameterName] != null)
                    parameterValue = CommandLine[ParameterName];
            }
            catch (Exception ex)
            {
                // Any failure while reading settings prints its message and ends the process with
                // exit code 1.
                WriteMessage(MessageTypes.ERROR, ex.Message, "", "");
                Environment.Exit(1);
            }
            return parameterValue;
        }

        /// <summary>
        /// A null lookup leaves a field at its default. For OnErrorContinue, any value other than
        /// "false" in any case turns it on, including the "true" that a bare /OnErrorContinue
        /// produces, and a value such as "no".
        /// </summary>
        private static void GetParameters()
        {
            string str = "";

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

            str = GetStringParameter("Output");
            if (str != null)
            {
                Output = str;
            }

            str = GetStringParameter("OnErrorContinue");
            if(str != null)
            {
                if (str.ToLower() == "false")
                    OnErrorContinue = false;
                else
                    OnErrorContinue = true;
            }
        }

        /// <summary>
        /// Places each output file under Target, mirroring its folder's path relative to Source.
        /// With Source C:\in, Target D:\out and Output %foldername.pdf, C:\in gives D:\out\in.pdf
        /// and C:\in\a\b gives D:\out\a\b\b.pdf.
        /// </summary>
        private static string GetTargetFileName(string filepath)
        {
            if (filepath == Source)
            {
                return Path.Combine(Target, Output.Replace("%foldername", new DirectoryInfo(Source).Name));
            }
            else
            {
                // Stripping Source plus a separator leaves the relative path, "a\b" in the example
                // above.
                string prefix = Path.Combine(Target, filepath.Replace(Source + Path.DirectorySeparatorChar, String.Empty));
                return Path.Combine(prefix, Output.Replace("%foldername", new DirectoryInfo(filepath).Name));
            }
        }

        /// <summary>
        /// BANNER messages print nothing, and FILE_ERROR is labelled ERROR. The ID follows the
        /// type, and a non-empty object follows the text after a space. With the empty strings
        /// callers pass, the line reads "ERROR: No Source Specified. [:]".
        /// </summary>
        private static void WriteMessage(MessageTypes MessageType, string MessageText, string MessageObject, string MessageID)
        {
            if (MessageObject != "")
                MessageObject = " " + MessageObject;

            if (MessageType != MessageTypes.BANNER)
            {
                if (MessageType == MessageTypes.FILE_ERROR)
                {
                    Console.WriteLine("{0}{3}: {1}{2} [{4}:{5}]", "ERROR", MessageText, MessageObject, MessageID, "", "");
                }
                else
                {
                    Console.WriteLine("{0}{3}: {1}{2} [{4}:{5}]", MessageType, MessageText, MessageObject, MessageID, "", "");
                }
            }
        }

        /// <summary>
        /// Never returns: ValidateCommand and Main rely on the exit here to stop after printing the
        /// help.
        /// </summary>
        private static void Usage()
        {
            List<string> UsageList = new List<string>();
            UsageList.Add("USAGE: MergePDFApp.exe  [options] input...");
            UsageList.Add("/Source=");
            UsageList.Add("/SourceType= (folder,tree)");
            UsageList.Add("/Target=");
            UsageList.Add("/Output=");

            foreach (string UsageString in UsageList)
                Console.WriteLine(UsageString);

            Environment.Exit(1);
        }
    }

    /// <summary>
    /// Parses -name, --name and /name options into a dictionary. Because of the ContainsKey checks,
    /// the first value given for a name is kept and later ones are ignored.
    /// </summary>
    public class Arguments
    {
        // Variables
        private StringDictionary Parameters;

        // Constructor
        public Arguments(string[] Args)
        {
            Parameters = new StringDictionary();
            // Split with a limit of 3 gives an empty part, the name, and the unsplit rest.
            // "/Source=C:\in" becomes "", "Source", "C:\in", so the colon in the path survives.
            Regex Spliter = new Regex(@"^-{1,2}|^/|=|:",
                RegexOptions.IgnoreCase | RegexOptions.Compiled);

            // Removes at most one quote character from each end, so 'abc' and "abc" both become
            // abc.
            Regex Remover = new Regex(@"^['""]?(.*?)['""]?$",
                RegexOptions.IgnoreCase | RegexOptions.Compiled);

            string Parameter = null;
            string[] Parts;

            // Valid parameters forms:
            // {-,/,--}param{ ,=,:}((",')value(",'))
            // Examples: 
            // -param1 value1 --param2 /param3:"Test-:-work" 
            //   /param4=happy -param5 '--=nice=--'
            foreach (string Txt in Args)
            {
                // Look for new parameters (-,/ or --) and a
                // possible enclosed value (=,:)
                // A token with no leading -, -- or / is a value, kept whole: "C:\in" is not split.
                Parts = Txt.StartsWith("-") || Txt.StartsWith("/") ? Spliter.Split(Txt, 3) : new string[] { Txt };
                // One part is a value for the pending name, two parts are a bare name, and three
                // parts are a name with its value attached.
                switch (Parts.Length)
                {
                    // Found a value (for the last parameter 
                    // found (space separator))
                    case 1:
                        if (Parameter != null)
                        {
                            if (!Parameters.ContainsKey(Parameter))
                            {
                                Parts[0] =
                                    Remover.Replace(Parts[0], "$1");

                                Parameters.Add(Parameter, Parts[0]);
                            }
                            Parameter = null;
                        }
                        // else Error: no parameter waiting for a value (skipped)
                        break;

                    // Found just a parameter
                    case 2:
                        // The last parameter is still waiting. 
                        // With no value, set it to true.
                        if (Parameter != null)
                        {
                            // The pending name had no value before this new name, so it is stored
                            // as the flag "true".
                            if (!Parameters.ContainsKey(Parameter))
                                Parameters.Add(Parameter, "true");
                        }
                        Parameter = Parts[1];
                        break;

                    // Parameter with enclosed value
                    case 3:
                        // The last parameter is still waiting. 
                        // With no value, set it to true.
                        if (Parameter != null)
                        {
                            if (!Parameters.ContainsKey(Parameter))
                                Parameters.Add(Parameter, "true");
                        }

                        // The value is attached to the name, so nothing is left pending after
                        // storing it.
                        Parameter = Parts[1];

                        // Remove possible enclosing characters (",')
                        if (!Parameters.ContainsKey(Parameter))
                        {
                            Parts[2] = Remover.Replace(Parts[2], "$1");
                            Parameters.Add(Parameter, Parts[2]);
                        }

                        Parameter = null;
                        break;
                }
            }
            // In case a parameter is still waiting
            if (Parameter != null)
            {
                if (!Parameters.ContainsKey(Parameter))
                    Parameters.Add(Parameter, "true");
            }
        }

        // Retrieve a parameter value if it exists 
        public string this[string Param]
        {
            // StringDictionary keys ignore case, so "source" finds /Source; a missing name returns
            // null.
            get
            {
                return (Parameters[Param]);
            }
        }
    }
}
