/*
 * Backs an e-mail settings screen whose properties mostly read and write straight through to the
 * application's stored settings, raising a change notification on each write. Nothing is persisted
 * until the settings are saved. Save runs CheckFields and, when the fields pass, saves the
 * settings and leaves the screen, either going back through SiteService or exiting the process.
 * Cancel reloads the stored settings, dropping unsaved edits, and leaves the same way. The test
 * command sends one message asynchronously from the configured account to itself, copying any
 * additional recipients, and reports progress and outcome through TestEmailMessage while the test
 * button is disabled.
 */
using PublishingManager5.Tool;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace PublishingManager5
{
    public class EmailSetupViewModel : BaseViewModel
    {
        /// <summary>
        /// Holds the first failure found by CheckFields, or is empty once all checks pass.
        /// </summary>
        string _ErrorMessage = "";
        public string ErrorMessage
        {
            get { return _ErrorMessage; }
            set
            {
                _ErrorMessage = value;
                RaisePropertyChanged();
            }
        }

        bool _IsDebug = false;
        List<string> _AdditionalRecipentOptions;
        string _OnlyCC = "CC to additional recipents";
        string _SendOnlyTo = "Send only to additional recipient";
        public string _SelectedOption;
        public static bool SettingMode { get; set; }
        /// <summary>
        /// Read from the stored settings once, when the view model is built; the IsTestMode setter
        /// changes only this copy, not the stored setting.
        /// </summary>
        bool _IsTestMode = Properties.Settings.Default.IsTestMode;
        /// <summary>
        /// Setting this to true overwrites the stored account, host, port, recipient, subject and
        /// body with the test values; setting it to false leaves them as they are.
        /// </summary>
        public bool IsDebug
        {
            get
            {
                return _IsDebug;
            }
            set
            {
                _IsDebug = value;
                if (_IsDebug)
                    SetupGmailTestAccount();
                RaisePropertyChanged();
            }
        }
        public List<string> AdditionalRecipentOptions
        {
            get
            {
                // Built on first read with the two fixed option texts, CC first; SelectedOption
                // compares against these same strings.
                if (_AdditionalRecipentOptions == null)
                {
                    _AdditionalRecipentOptions = new List<string>();
                    _AdditionalRecipentOptions.Add(_OnlyCC);
                    _AdditionalRecipentOptions.Add(_SendOnlyTo);
                }
                return _AdditionalRecipentOptions;
            }
            set { _AdditionalRecipentOptions = value; }
        }
        public string SelectedOption
        {
            get
            {
                // The getter ignores whatever was last assigned and recomputes from the stored
                // IsCC flag, so the selection always follows the setting.
                if (Properties.Settings.Default.IsCC)
                    _SelectedOption = _OnlyCC;
                else
                    _SelectedOption = _SendOnlyTo;

                return _SelectedOption;
            }
            set
            {
                _SelectedOption = value;
                // Only an exact match with the CC text sets IsCC; any other value, including null,
                // means sending only to the additional recipients.
                if (value == _OnlyCC)
                    Properties.Settings.Default.IsCC = true;
                else
                    Properties.Settings.Default.IsCC = false;
                RaisePropertyChanged();
            }
        }


        string _GmailSMTP = "smtp.gmail.com";
        int _GmailPort = 587;
        bool _IsGmail = false;
        public bool IsGmail
        {
            get
            {
                // Reading this while it is true writes the Gmail host and port 587 into the stored
                // SMTP settings, so each such read also raises change notifications for SMTP and
                // SMTPPort.
                if (_IsGmail)
                {
                    SMTP = _GmailSMTP;
                    SMTPPort = _GmailPort;
                }
                return _IsGmail;
            }
            set
            {
                _IsGmail = value;
                RaisePropertyChanged();
            }
        }
        string _EmailLabel = "E-Mail Account";

        public string EmailLabel
        {
            get { return _EmailLabel; }
            set
            {
                _EmailLabel = value;
                RaisePropertyChanged();
            }
        }


        /// <summary>
        /// Like the other settings-backed properties below, the value lives in
        /// Properties.Settings.Default; edits stay in memory until the settings are saved and are
        /// discarded by Reload in Cancel.
        /// </summary>
        public string EmailAddress
        {
            get
            {
                return Properties.Settings.Default.EmailAddress;
            }
            set
            {
                Properties.Settings.Default.EmailAddress = value;
                RaisePropertyChanged();
            }
        }

        public bool IsTestMode
        {
            get
            {
                return _IsTestMode;
            }
            set
            {
                _IsTestMode = value;
                RaisePropertyChanged();
            }
        }

        public string MailTo
        {
            get
            {
                return Properties.Settings.Default.MailTo;
            }
            set
            {
                Properties.Settings.Default.MailTo = value;
                RaisePropertyChanged();
            }
        }
        public string Subject
        {
            get
            {
                return Properties.Settings.Default.Subject;
            }
            set
            {
                Properties.Settings.Default.Subject = value;
                RaisePropertyChanged();
            }
        }
        public string Body
        {
            get
            {
                return Properties.Settings.Default.Body;
            }
            set
            {
                Properties.Settings.Default.Body = value;
                RaisePropertyChanged();
            }
        }
        public string AdditionalRecipents
        {
            get
            {
                return Properties.Settings.Default.AdditionalRecipents;
            }
            set
            {
                Properties.Settings.Default.AdditionalRecipents = value;
                RaisePropertyChanged();
            }
        }

        public string ReplyTo
        {
            get
            {
                return Properties.Settings.Default.ReplyTo;
            }
            set
            {
                Properties.Settings.Default.ReplyTo = value;
                RaisePropertyChanged();
            }
        }

        public bool EnableSSL
        {
            get
            {
                return Properties.Settings.Default.SSL;
            }
            set
            {
                Properties.Settings.Default.SSL = value;
                RaisePropertyChanged();
            }
        }

        public string Password
        {
            get
            {
                return Properties.Settings.Default.Password;
            }
            set
            {
                Properties.Settings.Default.Password = value;
                RaisePropertyChanged();
            }
        }

        public string SMTP
        {
            get
            {
                return Properties.Settings.Default.SMTP;
            }
            set
            {
                Properties.Settings.Default.SMTP = value;
                RaisePropertyChanged();
            }
        }
        public int SMTPPort
        {
            get
            {
                return Properties.Settings.Default.SMTPPort;
            }
            set
            {
                Properties.Settings.Default.SMTPPort = value;
                RaisePropertyChanged();
            }
        }
        string _AttachmentPath;
        /// <summary>
        /// Plain storage with no change notification, so a bound view is not told when it is
        /// assigned.
        /// </summary>
        public string AttachmentPath
        {
            get { return _AttachmentPath; }
            set { _AttachmentPath = value; }
        }

        /// <summary>
        /// Returns false at the first empty value or at a zero port. Unlike CheckFields, it also
        /// needs a subject and a body, but it does not reject an SMTP host containing '@' and sets
        /// no error message.
        /// </summary>
        public bool IsSetup()
        {
            if (string.IsNullOrEmpty(EmailAddress))
                return false;

            if (string.IsNullOrEmpty(SMTP))
                return false;

            if (string.IsNullOrEmpty(Password))
                return false;

            if (string.IsNullOrEmpty(Subject))
                return false;

            if (string.IsNullOrEmpty(Body))
                return false;

            if (SMTPPort == 0)
                return false;

            return true;
        }

        RelayCommand _SaveCommand;
        RelayCommand _TestEmailCommand;
        RelayCommand _GmailCommand;
        RelayCommand _CancelCommand;
        /// <summary>
        /// Each command is created on first read and then reused; the setters replace it.
        /// </summary>
        public RelayCommand SaveCommand
        {
            get
            {
                if (_SaveCommand == null)
                    _SaveCommand = new RelayCommand(Save);
                return _SaveCommand;
            }
            set { _SaveCommand = value; }
        }
        public RelayCommand TestEmailCommand
        {
            get
            {
                if (_TestEmailCommand == null)
                    _TestEmailCommand = new RelayCommand(TestEmailAsync);
                return _TestEmailCommand;
            }
            set { _TestEmailCommand = value; }
        }
        public RelayCommand GmailCommand
        {
            get
            {
                if (_GmailCommand == null)
                    _GmailCommand = new RelayCommand(Gmail);
                return _GmailCommand;
            }
            set { _GmailCommand = value; }
        }

        /// <summary>
        /// Fills in only the account, password, host and port; SetupGmailTestAccount also sets the
        /// recipient, subject and body.
        /// </summary>
        void Gmail(object parameter)
        {
            EmailAddress = "test.account@mail.example";
            Password = "<password>";
            SMTP = _GmailSMTP;
            SMTPPort = _GmailPort;
        }

        void Save(object parameter)
        {
            bool IsSettingMode = false;
            // A parameter that parses as false stops the save, while one that parses as true, or
            // does not parse as a bool at all, lets it continue. For example, "False" returns
            // here, but "True" or "abc" goes on.
            if (bool.TryParse(parameter.ToString(), out IsSettingMode))
            {
                if (!IsSettingMode)
                    return;
            }

            // In debug mode the test account is written over the entered values before the check,
            // so the check runs on those values.
            if (IsDebug)
                SetupGmailTestAccount();
            if (CheckFields())
            {
                Properties.Settings.Default.Save();
                // With a debugger attached, the app exits only when going back fails. Otherwise a
                // standalone run always exits and a hosted run goes back.
                if (System.Diagnostics.Debugger.IsAttached)
                {
                    if (!SiteService.BackView())
                        Environment.Exit(0);
                }
                else
                {
                    if (ApplicationParameters.IsStandAlone)
                        Environment.Exit(0);
                    else
                        SiteService.BackView();
                }
            }
        }
        /// <summary>
        /// Checks run in a fixed order and stop at the first failure, so ErrorMessage names only
        /// that one. For example, with both the password and the port missing, it reports the
        /// password. On success it clears the message and saves the settings.
        /// </summary>
        public bool CheckFields()
        {
            if (string.IsNullOrEmpty(EmailAddress))
            {
                ErrorMessage = "Email account is required";
                return false;
            }
            if (string.IsNullOrEmpty(Password))
            {
                ErrorMessage = "Email password is required";
                return false;
            }
            if (string.IsNullOrEmpty(SMTP))
            {
                ErrorMessage = "SMTP server is required";
                return false;
            }
            // Rejects a value such as an e-mail address typed into the host field.
            if (SMTP.Contains('@'))
            {
                ErrorMessage = "SMTP server name can not contain @ character";
                return false;
            }
            if (SMTPPort == 0)
            {
                ErrorMessage = "SMTP port is required";
                return false;
            }
            ErrorMessage = "";
            Properties.Settings.Default.Save();
            return true;
        }

        /// <summary>
        /// Writes the fixed test values into the stored settings through the properties, raising a
        /// change notification for each one.
        /// </summary>
        private void SetupGmailTestAccount()
        {
            EmailAddress = "test.account@mail.example";
            Password = "<password>";
            SMTP = _GmailSMTP;
            SMTPPort = _GmailPort;
            MailTo = "test.account@mail.example";
            Subject = "Publishing test";
            Body = "Please open the attachment";
        }
        public RelayCommand CancelCommand
        {
            get
            {
                if (_CancelCommand == null)
                    _CancelCommand = new RelayCommand(Cancel);
                return _CancelCommand;
            }
            set
            {
                _CancelCommand = value;
                RaisePropertyChanged();
            }
        }

        bool _NoPassword = false;
        public bool NoPassword
        {
            get
            {
                // Derived from Password on every read; the value passed to the setter is stored in
                // the field, but the getter never reads it back.
                if (string.IsNullOrEmpty(Password))
                    return true;
                return false;
            }
            set
            {
                _NoPassword = value;
                RaisePropertyChanged();
            }
        }

        bool _EnableTestEmailButton = true;
        public bool EnableTestEmailButton
        {
            get
            {
                return _EnableTestEmailButton;
            }
            set
            {
                _EnableTestEmailButton = value;
                RaisePropertyChanged();
            }
        }
        string _TestEmailMessage = "";

        public string TestEmailMessage
        {
            get { return _TestEmailMessage; }
            set
            {
                _TestEmailMessage = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Checks the host, account and port, but not the password, then starts one send and
        /// returns without waiting; the outcome arrives in SMTPClient_SendCompleted.
        /// </summary>
        private void TestEmailAsync(object parameter)
        {
            if (string.IsNullOrEmpty(SMTP))
            {
                TestEmailMessage = "SMTP can not be empty";
                return;
            }
            if (string.IsNullOrEmpty(EmailAddress))
            {
                TestEmailMessage = "User account is required";
                return;
            }
            if (SMTPPort == 0)
            {
                TestEmailMessage = "Plese set a port ";
                return;
            }

            SmtpClient client;
            MailMessage mailmsg;
            try
            {
                client = new SmtpClient()
                {
                    Host = SMTP,
                    Port = SMTPPort,
                    UseDefaultCredentials = false,
                    DeliveryMethod = SmtpDeliveryMethod.Network,
                    Credentials = new NetworkCredential(EmailAddress, Password)
                };
                client.EnableSsl = EnableSSL;
                // The account sends to itself, so a successful test needs no other recipient;
                // additional recipients are only copied.
                mailmsg = new MailMessage(EmailAddress, EmailAddress);
                mailmsg.Subject = Subject;
                mailmsg.IsBodyHtml = false;
                mailmsg.Body = Body;
                if (!string.IsNullOrEmpty(AdditionalRecipents))
                {
                    SetupAddressee(mailmsg.CC, AdditionalRecipents);
                }
                //send
                string userState = "test message";
                // Each test builds a new client and subscribes the handler to that client alone,
                // so one completion runs one handler.
                client.SendCompleted += new SendCompletedEventHandler(SMTPClient_SendCompleted);
                // ServerCertificateValidationCallback is a process-wide static, so this callback
                // also decides certificate checks for later TLS connections made through
                // ServicePointManager anywhere in the process.
                ServicePointManager.ServerCertificateValidationCallback =
     new RemoteCertificateValidationCallback(ValidateServerCertificate);
                client.SendAsync(mailmsg, userState);

                TestEmailMessage = "Connecting to mail server. Please wait.";
                // Stays disabled while the send is pending; the completion handler turns it back
                // on.
                EnableTestEmailButton = false;
            }
            catch (Exception ex)
            {
                // Only the first non-empty stack-trace line is shown after the message. For
                // example, a trace of "at A\r\nat B" yields the message followed by " at A".
                var split = ex.StackTrace.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                if (split.Count() > 0)
                {
                    TestEmailMessage = ex.Message + " " + split[0];
                }
                else
                {
                    TestEmailMessage = ex.Message;
                }
            }
        }

        /// <summary>
        /// Runs when the asynchronous send finishes; e.Error carries any failure, including one
        /// caused by certificate rejection.
        /// </summary>
        void SMTPClient_SendCompleted(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
        {
            if (e.Cancelled)
            {
                TestEmailMessage = "Cancelled!";
            }
            if (e.Error != null)
            {
                TestEmailMessage = e.Error.Message;
            }
            else
            {
                TestEmailMessage = "Email sent";
            }
            // Runs for every outcome, so the test button always becomes usable again once the send
            // completes, and the test's client closes its connection.
            EnableTestEmailButton = true;
            ((SmtpClient)sender).Dispose();
        }

        /// <summary>
        /// Reload replaces the in-memory settings with the last saved values, undoing edits made
        /// through the properties, before leaving the same way Save does for a non-debug run.
        /// </summary>
        private void Cancel(object parameter)
        {
            Properties.Settings.Default.Reload();
            if (ApplicationParameters.IsStandAlone)
                Environment.Exit(0);
            else
                SiteService.BackView();
        }

        /// <summary>
        /// Adds each piece of the split address string to the given collection, such as the
        /// message's CC list.
        /// </summary>
        void SetupAddressee(MailAddressCollection mailto, string addressee)
        {
            var list = GetMailList(addressee);
            foreach (var item in list)
            {
                mailto.Add(item);
            }
        }

        /// <summary>
        /// Semicolons take precedence over commas, so "a;b,c" yields "a" and "b,c". Empty pieces
        /// are dropped, so "a;;b;" yields "a" and "b". Text with neither separator comes back
        /// unchanged as a single entry.
        /// </summary>
        List<string> GetMailList(string mailAddress)
        {
            List<string> result = new List<string>();

            if (mailAddress.Contains(';'))
            {
                result = mailAddress.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries).ToList();
                return result;
            }

            if (mailAddress.Contains(','))
            {
                result = mailAddress.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
                return result;
            }
            result.Add(mailAddress);

            return result;
        }

        /// <summary>
        /// Accepts the server certificate only when there are no policy errors; any error returns
        /// false, which makes the test send fail and report through e.Error.
        /// </summary>
        public bool ValidateServerCertificate(
 object sender,
 X509Certificate certificate,
 System.Security.Cryptography.X509Certificates.X509Chain chain,
 SslPolicyErrors sslPolicyErrors
)
        {
            string errorMessage = "";
            if (sslPolicyErrors == SslPolicyErrors.None) return true;
            errorMessage += string.Format("Certificate error: {0} <BR/>", sslPolicyErrors);
            // Chain details are gathered only when the chain error is the sole flag; combined
            // flags skip this loop.
            if (sslPolicyErrors == SslPolicyErrors.RemoteCertificateChainErrors)
            {
                foreach (var chainstatus in chain.ChainStatus)
                {
                    errorMessage += string.Format("Chain error: {0}: {1} <BR/>", chainstatus.Status, chainstatus.StatusInformation);
                }
            }
            return false;
        }
    }
}
