/*
 * Converts one CSV file, or every CSV file in a folder or folder tree, to PDF with the
 * Aquaforest.PDF converter, driven by command-line switches. Main parses the arguments with
 * Arguments. GetParameters then fills the static settings fields, where a command-line value
 * overrides an app.config value of the same name. ValidateCommand checks the source, the license
 * key is read from license.txt, and ProcessSource hands each file to RunCommand. The static fields
 * are the state these steps share, so GetParameters must run before anything reads them. Usage
 * prints help and ends the process with exit code 1, so any call to it stops the run at that
 * point.
 */
using System;
using System.Collections.Generic;
using Aquaforest.PDF;
using Aquaforest.PDF.Font;
using System.IO;
using System.Configuration;

namespace CSVToPDFApp
{
    class CSVToPDF
    {
        /// <summary>
        /// Source is a file path or a directory path, depending on SourceType, and it is the one
        /// setting that ValidateCommand requires.
        /// </summary>
        private static string Source = null;
        private static string SourceType = null;
        /// <summary>
        /// Target names an output directory; when it stays null, RunCommand is given the source
        /// path itself as the target.
        /// </summary>
        private static string Target = null;
        /// <summary>
        /// Output is a file-name pattern in which %filename stands for the source name without its
        /// extension; GetParameters defaults it to %filename.pdf.
        /// </summary>
        private static string Output = null;
        private static string FontName = "Arial";
        private static float FontSize = 20;
        /// <summary>
        /// RowHeight and CellMargin stay null unless set, and only a non-null value makes
        /// RunCommand build table settings, so null leaves the converter's own table layout.
        /// </summary>
        private static float? RowHeight = null;
        private static float? CellMargin = null;
        /// <summary>
        /// The four margins default to 5 and reach SetMargin in left, right, top, bottom order.
        /// </summary>
        private static float LeftMargin = 5;
        private static float RightMargin = 5;
        private static float TopMargin = 5;
        private static float BottomMargin = 5;
        /// <summary>
        /// Main sets CommandLine before GetParameters runs, and GetStringParameter reads it; until
        /// then it is null.
        /// </summary>
        private static Arguments CommandLine = null;
        /// <summary>
        /// Decides whether RunCommand ends the process on the first failed conversion or goes on to
        /// the next file.
        /// </summary>
        private static bool OnErrorContinue = false;

        /// <summary>
        /// Values are printed by name in WriteMessage, except that BANNER prints nothing and
        /// FILE_ERROR prints as ERROR.
        /// </summary>
        enum MessageTypes
        {
            PROCESSING,
            INFORMATION,
            WARNING,
            ERROR,
            FILE_ERROR,
            BANNER,
            CONVERSION_ERROR,
        }



        static void Main(string[] args)
        {
            Console.WriteLine("CSVToPDF.exe (C) Example Software Ltd 2013");

            try
            {
                // With no arguments args[0] throws IndexOutOfRangeException, and the handler below
                // asks for valid arguments and prints the usage. Usage exits with code 1, so "help"
                // never reaches argument parsing.
                if (args[0].ToLower() == "help")
                    Usage();
                // Arguments keeps the first value given for a switch and stores it in a
                // StringDictionary, whose keys ignore case, so /source= and /Source= name the same
                // setting.
                CommandLine = new Arguments(args);
                GetParameters();
                ValidateCommand();
                // A missing or unreadable license.txt gives a null key here rather than an error,
                // and the conversion is still attempted.
                PDFToolkit.LicenseKey = GetLicenseKey();
                ProcessSource();
            }
            catch (IndexOutOfRangeException)
            {
                // Any IndexOutOfRangeException from the steps above ends up here too, not only the
                // case of an empty argument list.
                WriteMessage(MessageTypes.ERROR, "Provide valid arguements.", "", "");
                Usage();
            }
            catch (Exception ex)
            {
                // Any other exception from parsing, validation or processing prints its message,
                // then the usage text, and exits with code 1.
                WriteMessage(MessageTypes.ERROR, ex.Message, "", "");
                Usage();
            }
        }

        /// <summary>
        /// RunCommand rebuilds both settings objects for each file, so no page settings carry over
        /// from one conversion to the next.
        /// </summary>
        static PDFPageSettings PageSetting;
        static PDFTableSettings TableSettings;

        private static void ProcessSource()
        {
            // A missing SourceType means a single file. ValidateCommand refuses a value other than
            // file, folder or tree.
            if (SourceType == null || SourceType.ToLower() == "file")
            {
                //Check if File exists
                if (File.Exists(Source))
                {
                    // The extension test ignores case, so Data.CSV is accepted; any other
                    // extension ends the process through Usage before RunCommand is reached.
                    if (Path.GetExtension(Source).ToLower() != ".csv")
                    {
                        WriteMessage(MessageTypes.ERROR, "Input File must be a csv File", "", "");
                        Usage();
                    }
                    // With a Target, GetTargetFileName maps the file into that directory; without
                    // one, the source path is passed unchanged as the target.
                    RunCommand(Source, Target == null ? Source : GetTargetFileName(Source));
                }
                else
                {
                    WriteMessage(MessageTypes.FILE_ERROR, Source + " does not exist.", "", "");
                }
            }
            else if (SourceType.ToLower() == "folder")
            {
                if (Directory.Exists(Source))
                {
                    // Only files directly inside Source are taken here; the tree branch below
                    // differs only in using SearchOption.AllDirectories. ValidateCommand has
                    // already confirmed that the directory exists.
                    foreach (var item in Directory.GetFiles(Source, "*.csv", SearchOption.TopDirectoryOnly))
                    {
                        RunCommand(item, Target == null ? item : GetTargetFileName(item));
                    }
                }
            }
            else if (SourceType.ToLower() == "tree")
            {
                if (Directory.Exists(Source))
                {
                    foreach (var item in Directory.GetFiles(Source, "*.csv", SearchOption.AllDirectories))
                    {
                        RunCommand(item, Target == null ? item : GetTargetFileName(item));
                    }
                }
            }
        }

        private static void RunCommand(string source, string target)
        {
            try
            {
                Console.WriteLine("Converting : " + Path.GetFullPath(source) + " to a pdf file.");

                // A new converter and new page settings are made for each file, so the font and
                // margins always come from the static fields set by GetParameters.
                CSVToPDFConverter Conversion = new CSVToPDFConverter(source);
                PageSetting = new PDFPageSettings();
                PageSetting.SetMargin(LeftMargin, RightMargin, TopMargin, BottomMargin);
                PageSetting.Font = PDFType1Font.GetStandardFont(FontName);
                PageSetting.FontSize = FontSize;
                // The overload that takes table settings is used only when at least one table
                // value was given; for example, /RowHeight=12 alone sets RowHeight and leaves
                // CellMargin at the settings object's default.
                if (CellMargin != null || RowHeight != null)
                {
                    TableSettings = new PDFTableSettings();
                    if (CellMargin != null)
                        TableSettings.CellMargin = CellMargin.Value;
                    if (RowHeight != null)
                        TableSettings.RowHeight = RowHeight.Value;

                    Conversion.ConvertToPDF(target, PageSetting, TableSettings);
                }
                else
                {

                    Conversion.ConvertToPDF(target, PageSetting);
                }
            }
            catch (Exception e)
            {
                // A failure in one file is printed. With OnErrorContinue true, the loop in
                // ProcessSource moves on to the next file; otherwise the process exits with code 1
                // and later files are not converted.
                WriteMessage(MessageTypes.ERROR, e.Message, "", "");
                if (!OnErrorContinue)
                {
                    WriteMessage(MessageTypes.INFORMATION, "Halting Job Because Continue On Error is set to false", "", "");
                    Environment.Exit(1);
                }
            }
        }

        private static void ValidateCommand()
        {
            // Each failed check calls Usage, which exits, so later checks can assume that Source
            // is set and SourceType is valid.
            if (Source == null)
            {
                WriteMessage(MessageTypes.FILE_ERROR, "No Source Specified.", "", "");
                Usage();
            }

            // The type is compared in lower case, so Folder and TREE are accepted.
            if (SourceType != null && !new List<string>() { "file", "folder", "tree" }.Contains(SourceType.ToLower()))
            {
                WriteMessage(MessageTypes.FILE_ERROR, "Source Type \"" + SourceType + "\" is not valid.", "", "");
                Usage();
            }

            if ((SourceType == null || SourceType.ToLower() == "file"))
            {
                //Check if File exists
                if (!File.Exists(Source))
                {
                    WriteMessage(MessageTypes.FILE_ERROR, "The source file you provided does not exist.", "", "");
                    Usage();
                }
            }
            else
            {
                //check if the directory exists
                if (!Directory.Exists(Source))
                {
                    WriteMessage(MessageTypes.FILE_ERROR, "The source folder you provided does not exist.", "", "");
                    Usage();
                }
            }
        }

        /// <summary>
        /// Looks a setting up in appSettings first and then on the command line, so the
        /// command-line value wins: FontSize=12 in app.config with /FontSize=16 gives 16. Returns
        /// null when neither source has the setting.
        /// </summary>
        private static string GetStringParameter(string ParameterName)
        {
            string value = null;
            try
            {
                if (ConfigurationManager.AppSettings.Get(ParameterName) != null)
                    value = ConfigurationManager.AppSettings.Get(ParameterName);

                if (CommandLine[ParameterName] != null)
                    value = CommandLine[ParameterName];
            }
            catch (Exception ex)
            {
                //app.config does'nt exist
                WriteMessage(MessageTypes.ERROR, ex.Message, "", "");
                Environment.Exit(1);
            }
            return value;
        }

        /// <summary>
        /// Reads each setting through GetStringParameter; a null result keeps the field's declared
        /// default, except for Output, which falls back to %filename.pdf.
        /// </summary>
        private static void GetParameters()
        {
            string param_value = "";
            //Command Parameters
            //Get Source
            param_value = GetStringParameter("Source");
            if (param_value != null)
            {
                Source = param_value;
            }

            //Get Source Type
            param_value = GetStringParameter("SourceType");
            if (param_value != null)
            {
                SourceType = param_value;
            }

            //Get Target
            param_value = GetStringParameter("Target");
            if (param_value != null)
            {
                Target = param_value;
            }

            //Get Output
            param_value = GetStringParameter("Output");
            if (param_value != null)
            {
                Output = param_value;
            }
            else
            {
                Output = "%filename.pdf";
            }

            param_value = GetStringParameter("FontName");
            if (param_value != null)
            {
                FontName = param_value;
            }

            param_value = GetStringParameter("FontSize");
            try
            {
                if (param_value != null)
                {
                    // float.Parse uses the current culture, so the machine's decimal separator
                    // applies; a value that fails to parse prints a message and exits through
                    // Usage.
                    FontSize = float.Parse(param_value);
                }
            }
            catch (Exception)
            {
                Console.WriteLine("FontSize is a wrong format");
                Usage();
            }

            param_value = GetStringParameter("RowHeight");
            try
            {
                if (param_value != null)
                {
                    RowHeight = float.Parse(param_value);
                }
            }
            catch (Exception)
            {
                Console.WriteLine("RowHeight is a wrong format");
                Usage();
            }

            param_value = GetStringParameter("CellMargin");
            try
            {
                if (param_value != null)
                {
                    CellMargin = float.Parse(param_value);
                }
            }
            catch (Exception)
            {
                Console.WriteLine("CellMargin is a wrong format");
                Usage();
            }

            param_value = GetStringParameter("LeftMargin");
            try
            {
                if (param_value != null)
                {
                    LeftMargin = float.Parse(param_value);
                }
            }
            catch (Exception)
            {
                Console.WriteLine("LeftMargin is a wrong format");
                Usage();
            }
            param_value = GetStringParameter("RightMargin");
            try
            {
                if (param_value != null)
                {
                    RightMargin = float.Parse(param_value);
                }
            }
            catch (Exception)
            {
                Console.WriteLine("RightMargin is a wrong format");
                Usage();
            }
            param_value = GetStringParameter("TopMargin");
            try
            {
                if (param_value != null)
                {
                    TopMargin = float.Parse(param_value);
                }
            }
            catch (Exception)
            {
                Console.WriteLine("TopMargin is a wrong format");
                Usage();
            }
            param_value = GetStringParameter("BottomMargin");
            try
            {
                if (param_value != null)
                {
                    BottomMargin = float.Parse(param_value);
                }
            }
            catch (Exception)
            {
                Console.WriteLine("BottomMargin is a wrong format");
                Usage();
            }
            param_value = GetStringParameter("OnErrorContinue");
            if (param_value != null)
            {
                // Only the word false, in any case, turns the option off. Any other value turns it
                // on, including a bare /OnErrorContinue, which Arguments records as true, and
                // /OnErrorContinue=no.
                if (param_value.ToLower() == "false")
                    OnErrorContinue = false;
                else
                    OnErrorContinue = true;

            }

        }

        /// <summary>
        /// Reads license.txt relative to the current working directory and trims surrounding
        /// whitespace such as a trailing newline; any read error returns null.
        /// </summary>
        private static string GetLicenseKey()
        {
            string LicenseKey;

            try
            {
                using (StreamReader sr = new StreamReader("license.txt"))
                {
                    LicenseKey = sr.ReadToEnd();
                }
            }
            catch (Exception)
            {
                return null;
            }

            return LicenseKey.Trim();
        }

        /// <summary>
        /// Builds the output path for one source file: the part of its path below Source is placed
        /// under Target, that directory is created if absent, and the Output pattern names the
        /// file.
        /// </summary>
        private static string GetTargetFileName(string filepath)
        {
            string dest_path = string.Empty;
            string dest_filename;
            string file_path;
            string target_dir;

            //check target directory
            if (Path.HasExtension(Target))
            {
                // A Target such as D:\out.pdf has an extension, so it is refused because Target
                // must name a directory; Usage then ends the process.
                Console.WriteLine("Target Directory cant be a filename.");
                Usage();
            }
            else
            {
                dest_path = Target;
            }


            //check target filename
            dest_filename = string.Empty;

            // Each caller passes a path that exists, so the pattern is filled in; otherwise Output
            // would be used as it stands.
            if (File.Exists(filepath))
            {
                // "%filename" matches in any case and the rest of the pattern keeps its own. For
                // example, "%FileName.pdf" with Report.csv gives "Report.pdf".
                dest_filename = Output.Replace("%filename", Path.GetFileNameWithoutExtension(filepath), StringComparison.OrdinalIgnoreCase);
            }
            else
            {
                dest_filename = Output;
            }

            // Removing the Source prefix keeps the file's place in the tree. With Source C:\in,
            // file C:\in\sub\a.csv and Target D:\out, this gives D:\out\sub\a.csv. For a single
            // file, Source equals the path, so the next line uses Target itself.
            file_path = Path.Combine(dest_path, filepath.Replace(Source + Path.DirectorySeparatorChar, ""));
            if (Source == filepath)
                file_path = dest_path;


            //combine target path and filename of target
            target_dir = string.Empty;

            // A path that ends in a file name has an extension, so its directory is taken, giving
            // D:\out\sub in the example; a bare directory such as D:\out has an empty extension
            // and is used whole. With the default Output, the result is D:\out\sub\a.pdf.
            if (Path.GetExtension(file_path).StartsWith("."))
            {
                target_dir = Path.GetDirectoryName(file_path);
            }
            else
            {
                target_dir = file_path;
            }

            if (!Directory.Exists(target_dir))
            {
                try
                {
                    // A failure to create the directory is reported and the run goes on. The path is
                    // printed only when creation succeeds.
                    Directory.CreateDirectory(target_dir);
                    Console.WriteLine(target_dir);
                }
                catch (Exception ex)
                {
                    WriteMessage(MessageTypes.ERROR, ex.Message, "", "");
                }
            }

            return Path.Combine(target_dir, dest_filename);
        }

        /// <summary>
        /// Formats one console line as type, ID, a colon, the text and the object; every caller
        /// here passes an empty object and ID, so an error reads ERROR: text [:].
        /// </summary>
        private static void WriteMessage(MessageTypes MessageType, string MessageText, string MessageObject, string MessageID)
        {
            // A non-empty object is separated from the message text by a space.
            if (MessageObject != "")
                MessageObject = " " + MessageObject;
            if (MessageType != MessageTypes.BANNER)
            {
                if (MessageType == MessageTypes.FILE_ERROR)
                    Console.WriteLine("{0}{3}: {1}{2} [{4}:{5}]", "ERROR", MessageText, MessageObject, MessageID, "", "");
                else
                    Console.WriteLine("{0}{3}: {1}{2} [{4}:{5}]", MessageType, MessageText, MessageObject, MessageID, "", "");
            }
        }

        /// <summary>
        /// Prints the list of switches and always exits with code 1, so no caller continues after
        /// it, whether help was asked for or an error was found.
        /// </summary>
        private static void Usage()
        {
            List<string> Help = new List<string>();
            Help.Add("USAGE: CSVToPDF.exe  [options] input...");
            Help.Add("/Source=");
            Help.Add("/SourceType= (file,folder,tree)");
            Help.Add("/Target=");
            Help.Add("/Output=");
            Help.Add("/FontName=");
            Help.Add("/FontSize=");
            Help.Add("/RowHeight=");
            Help.Add("/CellMargin=");
            Help.Add("/LeftMargin=");
            Help.Add("/RightMargin=");
            Help.Add("/TopMargin=");
            Help.Add("/BottomMargin=");


            foreach (string s in Help)
                Console.WriteLine(s);

            Environment.Exit(1);
        }
    }
}
