/*
 * Formats each e-mail outcome as a block with a header, the file name, the recipients, a status
 * and the time. A flag passed down to the base writers decides which logs receive the block, and
 * only failures pass true.
 */
using System;

namespace PublishingManager5
{
    /// <summary>
    /// Writes each e-mailed file; failures go to both logs.
    /// </summary>
    public class EmailLog : BaseLogHelper
    {
        private const string EmailHeader = "Email";

        public override void WriteSucceededFile(UploadRecord record, string message)
        {
            // The message is ignored, so every success is logged with the fixed status Sent.
            WriteEmail(record, "Sent", false);
        }

        public override void WriteFailedFile(UploadRecord record, string message)
        {
            WriteEmail(record, message, true);
        }

        private void WriteEmail(UploadRecord record, string status, bool toAlllogs)
        {
            WriteLineBreak(toAlllogs);
            WriteHeader(EmailHeader, toAlllogs);
            WriteMessage("File", record.PhysicalFileName, toAlllogs);
            WriteMessage("Mail To", record.MailTo, toAlllogs);
            WriteMessage("Status", status, toAlllogs);
            WriteMessage("Time", DateTime.Now.ToString(DateTimeFormat), toAlllogs);
        }
    }
}
