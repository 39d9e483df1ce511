/*
 * Appends plain-text lines to two log files, a full log and an error log, whose paths come from
 * LogTool. BaseLogHelper turns labels and messages into right-justified lines and decides per call
 * whether a line goes to the full log only or to both. Every write passes through WriteLog, which
 * serializes file access with a lock shared by all instances. The virtual hooks for succeeded,
 * failed and skipped files do nothing in the base class; ConfirmLog and RemoveLog override them to
 * write their own blocks.
 */
using System;
using System.IO;
using PublishingManager5.Properties;
using System.Xml.XPath;
using System.Threading;
using PublishingManager5.Tool;

namespace PublishingManager5
{
    public class BaseLogHelper
    {

        #region Fields

        protected string DateTimeFormat = "MM/dd/yyyy HH:mm:ss";
        /// <summary>
        /// Column width that labels are padded to, so the separators line up.
        /// </summary>
        private int _RightJustifyIndentWidth = 20;
        protected string _Symbol = ": ";
        private LogTool _LogTool;

        #endregion

        #region Properties

        public int RightJustifyIndentWidth
        {
            get { return _RightJustifyIndentWidth; }
            set { _RightJustifyIndentWidth = value; }
        }

        public LogTool LogTool
        {
            get
            {
                if (_LogTool == null)
                {
                    _LogTool = new LogTool();
                }
                return _LogTool;
            }
            set { _LogTool = value; }
        }

        public String ErrorLogPath
        {
            get
            {
                return LogTool.GetErrorLogPath();
            }
        }

        public String FullLogPath
        {
            get
            {
                return LogTool.GetFullLogPath();
            }
        }

        #endregion

        #region WriteLog

        public void WriteFullLog(string context)
        {
            WriteLog(FullLogPath, context);
        }

        public void WriteAllLog(string context)
        {
            WriteLog(FullLogPath, context);
            WriteLog(ErrorLogPath, context);
        }

        private static object _syncObject = new Object();

        /// <summary>
        /// Skips a null or empty path. The lock object is static, so writes from all helpers in
        /// this process are serialized, though other processes are not covered. A missing folder
        /// and file are created first; the line is then appended and the writer closed on each
        /// call, so no handle stays open between writes.
        /// </summary>
        private void WriteLog(string filePath, string context)
        {
            if (string.IsNullOrEmpty(filePath)) return;

            bool lockTaken = false;
            try
            {                
                // avoid the write coflict
                Monitor.Enter(_syncObject, ref lockTaken);
                if (!File.Exists(filePath))
                {
                    if (!Directory.Exists(Path.GetDirectoryName(filePath)))
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(filePath));
                    }
                    FileStream newFile = File.Create(filePath);
                    newFile.Close();
                }

                TextWriter writer = File.AppendText(filePath);
                writer.WriteLine(context);
                writer.Close();
            }
            finally
            {
                // lockTaken guards the exit, so the monitor is released only if Enter actually
                // acquired it.
                if (lockTaken) Monitor.Exit(_syncObject);
            }
        }

        #endregion

        #region WriteLogWithFormat

        /// <summary>
        /// Writes a blank line, an upper-cased caption, then the file, token request, URL, server
        /// reply, and local and UTC times. A null or empty caption becomes "Hero upload", and
        /// logtoErrorFile copies the whole block into the error log as well.
        /// </summary>
        public void WriteFileTokenConnectionResult(String UserAuthorizeURL, UploadRecord record,string responseFromServer, bool logtoErrorFile, string overwriteCaption = "")
        {
            WriteLineBreak(logtoErrorFile);
            string caption = overwriteCaption;
            if (string.IsNullOrEmpty(caption))
            {
                caption = "Hero upload";
            }
            WriteHeader(caption, logtoErrorFile);
            WriteMessage("File", record.PhysicalFileName, logtoErrorFile);
            WriteMessage("FTP Token Request", record.FileId, logtoErrorFile);
            WriteMessage("Server URL", UserAuthorizeURL, logtoErrorFile);
            WriteMessage("Server Response", responseFromServer, logtoErrorFile);
            WriteMessage("Time", DateTime.Now.ToString(DateTimeFormat), logtoErrorFile);
            WriteMessage("UTC Time", DateTime.UtcNow.ToString(DateTimeFormat), logtoErrorFile);
        }

        /// <summary>
        /// The base hooks do nothing, so a plain BaseLogHelper records no per-file results.
        /// </summary>
        public virtual void WriteSucceededFile(UploadRecord record, string message)
        {
            //empty action            
        }

        public virtual void FatalError(string message)
        {
            //empty action
        }

        public void WriteHeader(String header, bool toAlllogs)
        {
            // Upper-cases the header, so "Confirm file" is written as "CONFIRM FILE"; a null
            // header throws.
            String upperHeader = header.ToUpper();
            if (toAlllogs)
            {
                WriteLog(FullLogPath, upperHeader);
                WriteLog(ErrorLogPath, upperHeader);

            }
            else
            {
                WriteLog(FullLogPath, upperHeader);
            }

        }

        //right justified
        public void WriteMessage(String label, String message, bool toAlllogs)
        {
            // A null message writes nothing at all, not even the label; other messages are trimmed
            // before formatting.
            if (message == null) return;
            message = message.Trim();
            String formattedMessage = FormatMessage(label, _RightJustifyIndentWidth, _Symbol, message);
            if (toAlllogs)
            {
                WriteLog(FullLogPath, formattedMessage);
                WriteLog(ErrorLogPath, formattedMessage);
            }
            else
            {
                WriteLog(FullLogPath, formattedMessage);
            }
        }

        /// <summary>
        /// Writes the message as given, with no label, padding or trimming.
        /// </summary>
        public void WriteMessage(String message, bool toAlllogs)
        {
            if (toAlllogs)
            {
                WriteLog(FullLogPath, message);
                WriteLog(ErrorLogPath, message);
            }
            else
            {
                WriteLog(FullLogPath, message);
            }
        }

        public void WriteLineBreak(bool toAlllogs)
        {
            if (toAlllogs)
            {
                WriteLog(FullLogPath, "");
                WriteLog(ErrorLogPath, "");
            }
            else
            {
                WriteLog(FullLogPath, "");
            }
        }

        /// <summary>
        /// Pads the label on the left with spaces up to labelLength, then adds the separator and
        /// the message. With width 20, "File" gets 16 leading spaces before "File: name". Labels at
        /// or beyond the width are neither padded nor cut.
        /// </summary>
        private string FormatMessage(String label, Int32 labelLength, String Symbol, String message)
        {

            String formattedMessage = "";
            Int32 labelLen = label.Length;
            // right justified
            String indent = "";
            if (labelLength > labelLen)
            {

                for (Int32 i = labelLength - labelLen; i > 0; i = i - 1)
                {
                    indent += " ";
                }
            }
            // The separator always comes from the _Symbol field, whatever value was passed in.
            Symbol = _Symbol;
            formattedMessage = indent + label;

            if (!String.IsNullOrEmpty(_Symbol))
            {
                formattedMessage += Symbol;
            }

            formattedMessage += message;
            return formattedMessage;
        }

        /// <summary>
        /// Goes to the error log only and, unlike WriteMessage, neither trims nor skips a null
        /// message.
        /// </summary>
        public void WriteErrorMessage(String label, String message)
        {
            String formattedMessage = FormatMessage(label, _RightJustifyIndentWidth, _Symbol, message);
            WriteLog(ErrorLogPath, formattedMessage);
        }

        public virtual void WriteFailedFile(UploadRecord record, string message)
        {
            //empty action
        }

        public virtual void WriteSkippedFile(UploadRecord record, string message)
        {
            //empty action
        }

        #endregion

    }


    public class ConfirmLog : BaseLogHelper
    {
        private const string ConfirmFiles = "Confirm file";
        private const string ConfirmFilesError = "Confirm file Error";
        private const string ConfrimSkip = "Hero confirmation skipped";


        /// <summary>
        /// Success goes to the full log only; the failure and skip overrides below add lines to the
        /// error log too.
        /// </summary>
        public override void WriteSucceededFile(UploadRecord record, string message)
        {
            WriteFileTokenConnectionResult(HeroManager.FileAuthorizeURL, record, record.ServerMessage, false,ConfirmFiles);
            WriteMessage("Status", "Confirmed", false);
        }

        /// <summary>
        /// Only the Error line and the closing blank line reach the error log; the request block
        /// before them stays in the full log.
        /// </summary>
        public override void WriteFailedFile(UploadRecord record, string message)
        {
            WriteFileTokenConnectionResult(HeroManager.FileAuthorizeURL, record, record.ServerMessage, false, ConfirmFilesError);
            WriteMessage("Error", message, true);
            WriteLineBreak(true);
        }

        public override void WriteSkippedFile(UploadRecord record, string message)
        {
            WriteFileTokenConnectionResult(HeroManager.FileAuthorizeURL, record, record.ServerMessage, false, ConfrimSkip);
            WriteMessage("Status", message, false);
            WriteLineBreak(true);
        }

    }
    public class RemoveLog : BaseLogHelper
    {
        private const string RemoveHeader = "Cleanup";
       

        public override void WriteSucceededFile(UploadRecord record, string action)
        {

            WriteHeader(RemoveHeader, false);
            WriteMessage("Time", DateTime.Now.ToString(DateTimeFormat), false);
            WriteMessage("File", record.PhysicalFileName, false);
            WriteMessage("Status", "Confirm", false);
            WriteMessage("Action", action, false);
            WriteLineBreak(false);

        }

        /// <summary>
        /// Every line except the closing blank line is copied to the error log.
        /// </summary>
        public override void WriteFailedFile(UploadRecord record, string message)
        {
            WriteHeader(RemoveHeader, true);
            WriteMessage("Time", DateTime.Now.ToString(DateTimeFormat), true);
            WriteMessage("File", record.PhysicalFileName, true);
            WriteMessage("Status", message, true);
            WriteLineBreak(false);
        }

        #region Skip actions

        /// <summary>
        /// Same layout as a success entry but with the caller's status and no Action line, written
        /// to the full log only.
        /// </summary>
        public void WriteSkipMessage(UploadRecord record, String message)
        {
            WriteHeader(RemoveHeader, false);
            WriteMessage("Time", DateTime.Now.ToString(DateTimeFormat), false);
            WriteMessage("File", record.PhysicalFileName, false);
            WriteMessage("Status", message, false);
            WriteLineBreak(false);
        }
        #endregion


    }
}
