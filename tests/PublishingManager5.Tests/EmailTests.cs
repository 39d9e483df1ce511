/*
 * Runs the email path end to end against a local aiosmtpd process that stores each message it
 * receives in a Maildir. One SmtpServer is shared by the test class through the xUnit fixture. The
 * test constructor runs again for every test and rewrites the global Settings.Default email
 * values, so a test that blanks or edits them does not leak into the next. Tests send a message,
 * then poll the Maildir until it arrives.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using PublishingManager5.Properties;
using PublishingManager5.Tool;
using Xunit;

namespace PublishingManager5.Tests
{
    /// <summary>
    /// Starts an SMTP server (Debian's aiosmtpd) that keeps what it receives in a Maildir.
    /// </summary>
    public sealed class SmtpServer : IDisposable
    {
        private readonly Process _Process;

        public string MailFolder { get; private set; }
        public int Port { get; private set; }

        public SmtpServer()
        {
            MailFolder = Path.Combine(TestEnvironment.NewFolder(), "mail");
            Port = TestEnvironment.FreePort();
            // -n keeps aiosmtpd from switching user, -l binds it to loopback on the free port, and
            // the Mailbox handler writes each received message as a file into the Maildir at
            // MailFolder.
            _Process = TestEnvironment.StartPython(string.Format(
                "-m aiosmtpd -n -l 127.0.0.1:{0} -c aiosmtpd.handlers.Mailbox \"{1}\"", Port, MailFolder), Port);
        }

        /// <summary>
        /// The received message that contains the text, waiting a while for it to arrive.
        /// </summary>
        public string FindMessage(string text)
        {
            // Up to 50 passes with 100 ms pauses give a message about five seconds to arrive
            // before the lookup fails.
            for (int attempt = 0; attempt < 50; attempt++)
            {
                // Each pass reads every file in the Maildir's new folder and returns the first
                // whose whole text, headers included, contains the search text; callers search for
                // Guid-based values, so messages from other tests do not match.
                string found = Directory.GetFiles(Path.Combine(MailFolder, "new")).Select(File.ReadAllText).FirstOrDefault(m => m.Contains(text));
                if (found != null)
                {
                    return found;
                }
                Thread.Sleep(100);
            }
            throw new InvalidOperationException("No message with " + text);
        }

        public void Dispose()
        {
            _Process.Kill();
        }
    }

    public class EmailTests : IClassFixture<SmtpServer>
    {
        private readonly SmtpServer _Server;
        private readonly string _Folder = TestEnvironment.NewFolder();

        public EmailTests(SmtpServer server)
        {
            _Server = server;
            TestEnvironment.UseLogs(_Folder);
            ApplicationParameters.IsStandAlone = false;
            // The empty Subject and Body show what the mailer sends when none is configured, and
            // the two semicolon-separated additional recipients with IsCC on are expected back as
            // one comma-separated Cc header.
            Settings.Default.EmailAddress = "publisher@example.org";
            Settings.Default.Password = "secret";
            Settings.Default.SMTP = "127.0.0.1";
            Settings.Default.SMTPPort = server.Port;
            Settings.Default.SSL = false;
            Settings.Default.Subject = "";
            Settings.Default.Body = "";
            Settings.Default.AdditionalRecipents = "cc1@example.org; cc2@example.org";
            Settings.Default.IsCC = true;
            Settings.Default.ReplyTo = "desk@example.org";
        }

        private UploadRecord WriteDocument(string mailTo, bool withFile)
        {
            string path = Path.Combine(_Folder, Guid.NewGuid().ToString("N") + ".pdf");
            if (withFile)
            {
                File.WriteAllText(path, "annual report");
            }
            UploadRecord record = new UploadRecord();
            // Parse needs all 11 fields: Hero, Document, path, display name, recipient, size 13
            // (the length of "annual report"), then five empty fields; the null destination goes
            // unused because the action is given.
            record.Parse("Hero|Document|" + path + "|Report " + Path.GetFileNameWithoutExtension(path) + "|" + mailTo + "|13|||||", null, 1, "editor");
            return record;
        }

        [Fact]
        public void EmailsTheDocumentWithItsAttachmentAndCopies()
        {
            UploadRecord record = WriteDocument("reader@example.org", true);
            SummaryReport summary = new SummaryReport();
            summary.SetSummary(1);

            new UploadProcess().EmailFile(new EmailManager(), record, summary);

            Assert.Equal(1, summary.SucceededNumber);
            Assert.True(record.IsExtensionFileExist(ApplicationParameters.EmailCompleteFilePrefix));
            string message = _Server.FindMessage(record.DisplayName);
            Assert.Contains("To: reader@example.org", message);
            Assert.Contains("Cc: cc1@example.org, cc2@example.org", message);
            Assert.Contains("Reply-To: desk@example.org", message);
            // With Subject empty, the display name is expected as the subject and, with the file's
            // .pdf extension, as the attachment name.
            Assert.Contains("Subject: " + record.DisplayName, message);
            Assert.Contains("name=\"" + record.DisplayName + ".pdf\"", message);
        }

        [Fact]
        public void SendsTheTestEmail()
        {
            EmailSetupViewModel model = new EmailSetupViewModel();
            model.Subject = "Test " + Guid.NewGuid().ToString("N");

            // Sending may finish after Execute returns, so the test first waits for the message
            // and then polls the status text for up to about five seconds.
            model.TestEmailCommand.Execute(null);

            _Server.FindMessage(model.Subject);
            for (int attempt = 0; attempt < 50 && model.TestEmailMessage != "Email sent"; attempt++)
            {
                Thread.Sleep(100);
            }
            Assert.Equal("Email sent", model.TestEmailMessage);
            Assert.True(model.EnableTestEmailButton);
        }

        [Fact]
        public void RefusesWhatCannotBeSent()
        {
            string errorMessage;
            // Each case fails for one cause: an empty recipient, one without an @ sign, a missing
            // attachment, then a blank SMTP server; messages are compared exactly except the last,
            // which is matched by prefix.
            Assert.False(new EmailManager().TryEmail(WriteDocument("", true), out errorMessage));
            Assert.Equal("The email address is empty", errorMessage);
            Assert.False(new EmailManager().TryEmail(WriteDocument("reader.example.org", true), out errorMessage));
            Assert.Equal("Invalid email adddress reader.example.org", errorMessage);
            UploadRecord missing = WriteDocument("reader@example.org", false);
            Assert.False(new EmailManager().TryEmail(missing, out errorMessage));
            Assert.Equal("Attachment file does not exist at " + missing.FilePath, errorMessage);

            // The blanked server lasts only for this test, since the constructor resets SMTP
            // before the next one.
            Settings.Default.SMTP = "";
            Assert.False(new EmailManager().TryEmail(WriteDocument("reader@example.org", true), out errorMessage));
            Assert.StartsWith("SMTP setup failed.", errorMessage);
        }

        [Fact]
        public void ChecksTheFieldsInOrder()
        {
            EmailSetupViewModel model = new EmailSetupViewModel { EmailAddress = "", Password = "", SMTP = "", SMTPPort = 0 };
            // Asserting both the failure and its message shows that the earlier fields now pass
            // and that the next field is the first one refused.
            Action<string> expect = message => { Assert.False(model.CheckFields()); Assert.Equal(message, model.ErrorMessage); };

            expect("Email account is required");
            model.EmailAddress = "publisher@example.org";
            expect("Email password is required");
            model.Password = "secret";
            expect("SMTP server is required");
            model.SMTP = "smtp@example.org";
            expect("SMTP server name can not contain @ character");
            model.SMTP = "127.0.0.1";
            // A port of 0 counts as missing.
            expect("SMTP port is required");
            model.SMTPPort = 25;
            Assert.True(model.CheckFields());
            Assert.Equal("", model.ErrorMessage);
        }

        [Fact]
        public void SaveKeepsTheSettingsAndCancelRestoresThem()
        {
            Settings.Default.StartPaused = true;
            MainViewModel workspace = new MainViewModel { Content = new UploadViewModel() };
            SiteService.RegisterWorkspace(workspace);
            EmailSetupViewModel model = new EmailSetupViewModel();
            SiteService.ChangeView(model);

            model.SMTP = "smtp.example.org";
            model.SaveCommand.Execute(true);
            Assert.IsType<UploadViewModel>(workspace.Content);

            SiteService.ChangeView(model);
            model.SMTP = "typed.example.org";
            // Cancel discards the typed server name, leaving the saved value in Settings.Default,
            // and returns the workspace to the upload view.
            model.CancelCommand.Execute(null);
            Assert.Equal("smtp.example.org", Settings.Default.SMTP);
            Assert.IsType<UploadViewModel>(workspace.Content);
        }
    }
}
