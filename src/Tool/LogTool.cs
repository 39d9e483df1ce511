/*
 * Keeps the full-log and error-log paths in static fields, so every LogTool instance and the
 * static WriteException write to the same files. CreateLogFiles points both paths at timestamped
 * files in a Log folder beside a given file, creates them empty and copies that file beside them
 * as a manifest log. The instance write methods build a line and pass it to WriteLog, which
 * appends it to the full log and, when all logs are asked for, to the error log too. Until a path
 * is set, writes to it are skipped.
 */
using System;
using System.IO;

namespace PublishingManager5.Tool
{
    public class LogTool
    {
        /// <summary>
        /// Hyphens stand in for colons, which Windows file names cannot hold, so a time of 14:05:09
        /// becomes "14-05-09" in the name.
        /// </summary>
        static string FileDateTimeFormat = "yyyy-MM-dd HH-mm-ss";
        /// <summary>
        /// Each suffix starts with a space so it reads after the timestamp, giving names like
        /// "&lt;timestamp&gt; Full Log.TXT".
        /// </summary>
        static string PublishFileName = " Full Log.TXT";
        static string ErrorLogName = " Error Log.TXT";
        static string ManifestLogName = " Manifest Log.TXT";
        /// <summary>
        /// Null until CreateLogFiles or a setter runs; WriteLog and WriteExceptionMessage return
        /// early on a null or empty path, so early writes are dropped.
        /// </summary>
        private static string _FullLogPath;
        private static string _ErrorLogPath;        
        private string _ReponseLogPath;


        public static string GetFullLogPath()
        {
            return _FullLogPath;
        }

        public static string GetErrorLogPath()
        {
            return _ErrorLogPath;
        }


        public static void SetLogFilePath(string filePath)
        {
            _FullLogPath = filePath;
        }

        public static void SetErrorLogFilePath(string filePath)
        {
            _ErrorLogPath = filePath;
        }

        public void SetResponseFilePath(string filePath)
        {
            _ReponseLogPath = filePath;
        }

        /// <summary>
        /// Writes the message, then a time line, then an empty line, each to both logs.
        /// </summary>
        public void WriteMessage(string message)
        {
            WriteMessage(message, true);

            // The prefix has no trailing space, so the timestamp follows "Time" directly.
            WriteMessage("Time" + DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss"), true);
            WriteMessage("", true);
        }

        public void WriteHeader(string header, bool toAlllogs)
        {
            string PHeader = header.ToUpper();
            WriteMessage(PHeader, toAlllogs);
        }

        public static void CreateLogFiles(string fileFullPath)
        {
            // The Log folder is created beside the given file if it does not exist yet.
            string path = Path.GetDirectoryName(fileFullPath) + "\\Log\\";

            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }

            string publishPath = path + DateTime.Now.ToString(FileDateTimeFormat) + PublishFileName;
            string errorLogPath = path + DateTime.Now.ToString(FileDateTimeFormat) + ErrorLogName;
            string manifestLogPath = path + DateTime.Now.ToString(FileDateTimeFormat) + ManifestLogName;
            SetLogFilePath(publishPath);
            SetErrorLogFilePath(errorLogPath);

            CreateTextFile(publishPath);
            CreateTextFile(errorLogPath);

            // The manifest copy runs after both logs exist, and any failure, such as an existing
            // target file, is ignored so log setup still completes.
            try
            {
                File.Copy(fileFullPath, manifestLogPath);
            }
            catch { }
        }


        /// <summary>
        /// Creates an empty file, and its folder if needed, only when the file is absent, so an
        /// existing log keeps its content.
        /// </summary>
        static void CreateTextFile(string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
                return;

            if (!File.Exists(filePath))
            {
                if (!Directory.Exists(Path.GetDirectoryName(filePath)))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(filePath));
                }
                FileStream file = File.Create(filePath);
                file.Close();
            }
        }

        public void WriteResponseMessage(string label, int labelLength, string Symbol, string message)
        {
            string formattedMessage = "";
            int labelLen = label.Length;
            String indent = "";
            // Right-aligns the label by padding it on the left up to labelLength; a label already
            // that long or longer is left as is.
            if (labelLength > labelLen)
            {
                int indentWidth = labelLength - labelLen;
                for (int i = 0; i < indentWidth; i++)
                {
                    indent += " ";
                }
            }

            formattedMessage = indent + label;

            if (!string.IsNullOrEmpty(Symbol))
            {
                formattedMessage += Symbol;
            }

            formattedMessage += message;
        }

        /// <summary>
        /// Example: label "Size", labelLength 8, Symbol ": " and message "12" give "    Size: 12",
        /// with four spaces of padding.
        /// </summary>
        public void WriteMessage(string label, int labelLength, string Symbol, string message, bool toAlllogs)
        {
            string formattedMessage = "";
            int labelLen = label.Length;
            String indent = "";
            if (labelLength > labelLen)
            {
                int indentWidth = labelLength - labelLen;
                for (int i = 0; i < indentWidth; i++)
                {
                    indent += " ";
                }
            }

            formattedMessage = indent + label;

            if (!string.IsNullOrEmpty(Symbol))
            {
                formattedMessage += Symbol;
            }

            formattedMessage += message;

            // With toAlllogs the same line also goes to the error log; otherwise only the full log
            // gets it.
            if (toAlllogs)
            {
                WriteLog(_FullLogPath, formattedMessage);
                WriteLog(_ErrorLogPath, formattedMessage);
            }
            else
            {
                WriteLog(_FullLogPath, formattedMessage);
            }

        }



        /// <summary>
        /// Opens, appends one line and closes on every call, so no handle stays open between
        /// writes; a missing file or folder is created first.
        /// </summary>
        private void WriteLog(string filePath, string context)
        {
            if (string.IsNullOrEmpty(filePath))
                return;

            if (!File.Exists(filePath))
            {
                if (!Directory.Exists(Path.GetDirectoryName(filePath)))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(filePath));
                }
                FileStream file = File.Create(filePath);
                file.Close();
            }

            TextWriter writer = File.AppendText(filePath);
            writer.WriteLine(context);
            writer.Close();

        }




        public void WriteMessage(string message, bool toAllLogs)
        {
            if (toAllLogs)
            {
                WriteLog(_FullLogPath, message);
                WriteLog(_ErrorLogPath, message);
            }
            else
                WriteLog(_FullLogPath, message);

        }


        public void WriteLinebreak(bool toAllLogs)
        {
            if (toAllLogs)
            {
                WriteLog(_FullLogPath, "");
                WriteLog(_ErrorLogPath, "");

            }
            else
                WriteLog(_FullLogPath, "");

        }

        /// <summary>
        /// Static, so ParallelProcess can log without an instance; the same block goes to both
        /// logs.
        /// </summary>
        public static void WriteException(Exception exception)
        {
            WriteExceptionMessage(exception, _FullLogPath);
            WriteExceptionMessage(exception, _ErrorLogPath);
        }
        /// <summary>
        /// Writes an "Error" header, the message and the trimmed stack trace, each on its own line.
        /// </summary>
        static void WriteExceptionMessage(Exception exception, string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
                return;

            if (!File.Exists(filePath))
            {
                if (!Directory.Exists(Path.GetDirectoryName(filePath)))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(filePath));
                }
                FileStream file = File.Create(filePath);
                file.Close();
            }

            TextWriter writer = File.AppendText(filePath);
            writer.WriteLine("Error");
            writer.WriteLine(exception.Message);
            writer.WriteLine(exception.StackTrace.Trim());
            writer.Close();
        }




    }
}
