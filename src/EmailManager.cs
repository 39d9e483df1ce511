/*
 * Sends a file as an email attachment over SMTP. TryEmail is the entry point: if no SmtpClient
 * exists yet, it builds one from the application settings through TrySetupSMTPClient.
 * TrySetupEmail then fills in the subject, body, addressees and attachment before the message is
 * sent. The client and the sender address in _EmailUserName are kept across calls, so later emails
 * reuse the same configuration until SMTPClient is replaced. Failures come back as false plus an
 * error message rather than as exceptions, and an SMTP failure also records its status code.
 */
using System;
using System.IO;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.ServiceProcess;
using System.Net.Mail;
using System.IO.Compression;
using PublishingManager5.Tool;
using PublishingManager5.Properties;
using System.Net.Security;
using System.Net;
using System.Collections.Generic;

namespace PublishingManager5
{
    public class EmailManager
    {
        #region Fields

        /// <summary>
        /// Sender address stored by TrySetupSMTPClient; TrySetupEmail uses it as the From address,
        /// so it must be set before an email is built.
        /// </summary>
        private String _EmailUserName;
        private EmailLog _EmailLog;
        private SmtpClient _SMTPClient;

        /// <summary>
        /// Set together with _StautsCode from the SmtpException status when a send fails, so both
        /// hold the same value afterwards; a later successful send resets neither.
        /// </summary>
        private SmtpStatusCode _EmailStatusCode;
        public SmtpStatusCode SmtpStatusCode { get { return _EmailStatusCode; } set { _EmailStatusCode = value; } }

        #endregion

        #region Properties

        /// <summary>
        /// Created on first read, so the getter returns null only if null was assigned through the
        /// setter.
        /// </summary>
        public EmailLog EmailLog
        {
            get
            {
                if (_EmailLog == null)
                {
                    _EmailLog = new EmailLog();
                }
                return _EmailLog;
            }
            set
            {
                _EmailLog = value;
            }
        }
        /// <summary>
        /// Stays null until TrySetupSMTPClient succeeds or a client is assigned; TryEmail treats
        /// null as the signal to build one from settings.
        /// </summary>
        public SmtpClient SMTPClient
        {
            get
            {
                return _SMTPClient;
            }
            set { _SMTPClient = value; }
        }

        private SmtpStatusCode _StautsCode;

        public SmtpStatusCode StautsCode
        {
            get { return _StautsCode; }
            set { _StautsCode = value; }
        }
        #endregion

        #region Connection

        /// <summary>
        /// Rejects a missing server, a missing sender or port 0 without building anything, so a
        /// false result leaves any previous client in place. The sender address doubles as the
        /// login name of the network credential.
        /// </summary>
        public bool TrySetupSMTPClient(string MailFrom, string SMTPServer, int SMTPPort,String Password, bool EnableSSL)
        {
            if (String.IsNullOrEmpty(SMTPServer) || String.IsNullOrEmpty(MailFrom) || SMTPPort == 0)
            {
                return false;
            }
            try
            {
                _SMTPClient = new SmtpClient
                {
                    Host = SMTPServer,
                    Port = SMTPPort,
                    UseDefaultCredentials = false,
                    DeliveryMethod = SmtpDeliveryMethod.Network,
                    Credentials = new NetworkCredential(MailFrom, Password),
                    EnableSsl = EnableSSL
                };
                _EmailUserName = MailFrom;
                // The certificate callback is a process-wide static, so from here on it decides
                // server certificates for every connection that goes through ServicePointManager,
                // not only this client's.
                ServicePointManager.ServerCertificateValidationCallback = ValidateServerCertificate;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Email a content with an attachment
        /// </summary>
        /// <param name="emailRecord">Record holding the recipient, display name and file to attach</param>
        /// <param name="errorMessage">Error description when sending fails</param>
        /// <returns></returns>
        public bool TryEmail(UploadRecord emailRecord, out string errorMessage)
        {
            String mailSubject = emailRecord.DisplayName;
            String mailTo = emailRecord.MailTo;
            String filePath = emailRecord.FilePath;
            // FileInformationParser is dereferenced before the empty-address check, so it must be
            // non-null even for records that end up rejected.
            String extension = emailRecord.FileInformationParser.FileExtension;
            errorMessage = "";

            if (string.IsNullOrEmpty(mailTo))
            {
                errorMessage = "The email address is empty";
                return false;
            }

            // Created outside the try so every catch can dispose its attachments, which releases
            // the file opened by the Attachment.
            MailMessage email = new MailMessage();
            try
            {
                // try pre-set up email setting to reduce connection socket
                if (SMTPClient == null)
                {
                    // Settings are read only while no client exists; once one does, changed
                    // settings take effect only if SMTPClient is replaced.
                    String fromAclias = Settings.Default.EmailAddress;
                    String SMTPServer = Settings.Default.SMTP;
                    Int32 SMTPPort = Settings.Default.SMTPPort;
                    String password = Settings.Default.Password;
                    Boolean enableSSL = Settings.Default.SSL;
                    Boolean emailSetup = TrySetupSMTPClient(fromAclias, SMTPServer, SMTPPort, password, enableSSL);
                    if (!emailSetup)
                    {
                        errorMessage = "SMTP setup failed. Email:" + fromAclias + " SMTP Server:" + SMTPServer + " Port:" + SMTPPort;
                        return false;
                    }
                }

                // email based on context
                if (!TrySetupEmail(email, mailSubject, mailTo, filePath, extension, out errorMessage))
                {
                    return false;
                }
                SMTPClient.Send(email);
                // Disposing the attachments closes the attached file's stream after sending, so
                // the file is not left open.
                email.Attachments.Dispose();
                return true;
            }
            catch (AuthenticationException e)
            {
                errorMessage = e.Message;
                email.Attachments.Dispose();
                return false;
            }
            catch (SmtpException e)
            {
                // Both status properties receive the SMTP code here; the other catches leave them
                // unchanged.
                SmtpStatusCode = e.StatusCode;
                errorMessage = e.Message;
                email.Attachments.Dispose();
                StautsCode = e.StatusCode;
                return false;
            }
            catch (Exception e)
            {
                errorMessage = e.Message;
                email.Attachments.Dispose();
                return false;
            }
        }

        /// <summary>
        /// Fills an existing message without sending it. Subject and body fall back in order: the
        /// configured Subject or Body setting when non-empty, otherwise mailSubject, which itself
        /// falls back to the file name without extension. Example: an empty subject, empty settings
        /// and C:\out\report.pdf with extension "pdf" give subject and body "report" and an
        /// attachment named "report.pdf".
        /// </summary>
        public bool TrySetupEmail(MailMessage email, string mailSubject, string mailTo, string filePath, string attachmentExtension, out string errorMessage)
        {
            errorMessage = "";
            email.IsBodyHtml = false;
            if (String.IsNullOrEmpty(mailSubject))
            {
                mailSubject = Path.GetFileNameWithoutExtension(filePath);
            }
            String defaultMailSubject = Settings.Default.Subject;
            String defaultMailBody = Settings.Default.Body;
            if (String.IsNullOrEmpty(defaultMailSubject))
            {
                email.Subject = mailSubject;
            }
            else
            {
                email.Subject = defaultMailSubject;
            }
            if (String.IsNullOrEmpty(defaultMailBody))
            {
                email.Body = mailSubject;
            }
            else
            {
                email.Body = defaultMailBody;
            }

            try
            {
                // Throws inside the try when no sender was stored, which turns into a false result
                // carrying the exception text.
                email.From = new MailAddress(_EmailUserName);                                               
                if (!SetupAddressee(email.To, mailTo))
                {
                    errorMessage = "Invalid email adddress " + mailTo;
                    return false;
                }

                // Extra recipients from settings go to CC when IsCC is set; otherwise they are
                // appended to the To list after mailTo.
                if (!String.IsNullOrEmpty(Settings.Default.AdditionalRecipents))
                {
                    if (Settings.Default.IsCC)
                    {
                        if (!SetupAddressee(email.CC, Settings.Default.AdditionalRecipents))
                        {
                            errorMessage = "Invalid cc email adddress " + Settings.Default.AdditionalRecipents;
                            return false;
                        }
                    }
                    else
                    {
                        if (!SetupAddressee(email.To, Settings.Default.AdditionalRecipents))
                        {
                            errorMessage = "Invalid cc email adddress " + Settings.Default.AdditionalRecipents;
                            return false;
                        }
                    }
                }
                if (!String.IsNullOrEmpty(Settings.Default.ReplyTo))
                {
                    if (!SetupAddressee(email.ReplyToList, Settings.Default.ReplyTo))
                    {
                        errorMessage = "Invalid reply to email adddress " + Settings.Default.ReplyTo;
                        return false;
                    }
                }
                // An empty path sends with no attachment, while a non-empty path that does not
                // exist fails the whole email rather than sending it bare. The attachment is named
                // after mailSubject, not the final Subject, so a configured Subject setting does
                // not rename it.
                if (filePath != String.Empty)
                {
                    if (File.Exists(filePath))
                    {
                        Attachment attachment = new Attachment(filePath);
                        attachment.Name = mailSubject;
                        if (!string.IsNullOrEmpty(attachmentExtension))
                        {
                            attachment.Name += "." + attachmentExtension;
                        }
                        email.Attachments.Add(attachment);
                    }
                    else
                    {
                        errorMessage = "Attachment file does not exist at " + filePath;
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                errorMessage = ex.Message;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Adds each parsed address in order and stops at the first one EmailTool rejects.
        /// Addresses added before it stay in the collection, so a false result can leave the
        /// message partly addressed. An empty parsed list adds nothing and returns true.
        /// </summary>
        private bool SetupAddressee(MailAddressCollection mailto, string addressee)
        {
            List<string> emailAddressList = EmailTool.ParseEmailList(addressee);
            foreach (var item in emailAddressList)
            {
                if (EmailTool.IsValidEmail(item))
                {
                    mailto.Add(item);
                }
                else
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Accepts a certificate only when there are no policy errors; any error, including a name
        /// mismatch, rejects the connection.
        /// </summary>
        public bool ValidateServerCertificate(Object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            string info = "";
            if (sslPolicyErrors == SslPolicyErrors.None)
                return true;          
            info += (string.Format("Certificate error: {0} <BR/>", sslPolicyErrors));            
            // Chain details are gathered only when chain errors are the sole error; a combination
            // of flags does not match this equality test.
            if (sslPolicyErrors == SslPolicyErrors.RemoteCertificateChainErrors)
            {
                foreach (var item in chain.ChainStatus)
                {
                    info += (string.Format("Chain error: {0}: {1} <BR/>", item.Status, item.StatusInformation));
                }
            }
            return false;
        }
        #endregion
    }

}
