/*
 * Logs the upload server's exchanges: the user token request, a failed end-of-transmission upload
 * and each file's outcome. Each entry passes a flag to the base writers, and failures pass true so
 * they reach both logs. File entries reuse WriteFileTokenConnectionResult with the file request
 * URL and the record's server message, then add a status or error line.
 */
using System;

namespace PublishingManager5
{
    /// <summary>
    /// Writes the upload server's requests and results; failures go to both logs.
    /// </summary>
    public class HeroLog : BaseLogHelper
    {
        private const string UserTokenHeader = "Hero connection";
        private const string EOTHeader = "Hero EOT";

        public void WriteUserTokenConnectionResult(String userAuthorizeURL, String responseFromServer, String errorMessage)
        {
            // A non-empty error message marks the request as failed and sends the entry to both
            // logs. The Error line is written either way.
            bool failed = !String.IsNullOrEmpty(errorMessage);
            WriteLineBreak(failed);
            WriteHeader(UserTokenHeader, failed);
            WriteMessage("Server URL", userAuthorizeURL, failed);
            WriteMessage("Server Response", responseFromServer, failed);
            WriteMessage("Error", errorMessage, failed);
            WriteMessage("Time", DateTime.Now.ToString(DateTimeFormat), failed);
        }

        public void WriteFailedEOT(String message)
        {
            WriteLineBreak(true);
            WriteHeader(EOTHeader, true);
            WriteMessage("Error", message, true);
            WriteMessage("Time", DateTime.Now.ToString(DateTimeFormat), true);
        }

        public override void WriteSucceededFile(UploadRecord record, string message)
        {
            WriteFileTokenConnectionResult(HeroManager.FileAuthorizeURL, record, record.ServerMessage, false);
            // The status line follows the file block with the same flag, so the two read as one
            // entry.
            WriteMessage("Status", message, false);
        }

        public override void WriteFailedFile(UploadRecord record, string message)
        {
            WriteFileTokenConnectionResult(HeroManager.FileAuthorizeURL, record, record.ServerMessage, true);
            WriteMessage("Error", message, true);
        }

        /// <summary>
        /// A skipped file is written like a succeeded one, with its reason as the status.
        /// </summary>
        public override void WriteSkippedFile(UploadRecord record, string message)
        {
            WriteSucceededFile(record, message);
        }
    }
}
