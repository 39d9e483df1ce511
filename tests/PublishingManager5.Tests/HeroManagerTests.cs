/*
 * Exercises HeroManager and UploadProcess against stubs/upload_server.py, a Python script that
 * serves token requests over HTTP and uploads over FTP on free loopback ports. It keeps each
 * upload under Root/www, named by the file token it issued. One server is shared by the class
 * through the xUnit fixture, and the constructor repoints the global Settings.Default URLs at it
 * before each test, so the busy-server test can aim them at its own instance. Each test requests a
 * user token before uploading or confirming.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.IO;
using System.Threading;
using PublishingManager5.Properties;
using Xunit;

namespace PublishingManager5.Tests
{
    /// <summary>
    /// Starts the upload server's stand-in (stubs/upload_server.py) on free loopback ports.
    /// </summary>
    public sealed class UploadServer : IDisposable
    {
        /// <summary>
        /// Passed to the script as --delay; a test sleeps this long plus half a second before
        /// expecting an upload to be confirmed as processed.
        /// </summary>
        public const double ProcessingSeconds = 2;
        private readonly Process _Process;

        public string Root { get; private set; }
        public int HttpPort { get; private set; }
        public int FtpPort { get; private set; }

        public UploadServer() : this(0)
        {
        }

        internal UploadServer(int busySeconds)
        {
            Root = TestEnvironment.NewFolder();
            HttpPort = TestEnvironment.FreePort();
            FtpPort = TestEnvironment.FreePort();
            string script = Path.Combine(TestEnvironment.RepositoryFolder(), "stubs", "upload_server.py");
            // Only user editor with password secret is expected to be accepted: Connect("secret")
            // succeeds and Connect("wrong") is refused.
            _Process = TestEnvironment.StartPython(string.Format(
                "\"{0}\" --http-port {1} --ftp-port {2} --user editor --password secret --root \"{3}\" --busy {4} --delay {5}",
                script, HttpPort, FtpPort, Root, busySeconds, ProcessingSeconds), HttpPort);
        }

        public void PointSettingsHere()
        {
            // Settings are global, so the server that called this last receives all HeroManager
            // traffic; the FTP base ends in www, which is where the tests read uploaded files.
            Settings.Default.UserAuthorizeURL = "http://127.0.0.1:" + HttpPort + "/UP/tokenrequest.mvc";
            Settings.Default.FileAuthorizeURL = "http://127.0.0.1:" + HttpPort + "/UP/uploadrequest.mvc";
            Settings.Default.UploadUrlBase = "ftp://127.0.0.1:" + FtpPort + "/www";
        }

        public void Dispose()
        {
            _Process.Kill();
        }
    }

    public class HeroManagerTests : IClassFixture<UploadServer>
    {
        private readonly UploadServer _Server;
        private readonly string _Folder = TestEnvironment.NewFolder();
        private readonly string _ErrorLog;

        public HeroManagerTests(UploadServer server)
        {
            _Server = server;
            _Server.PointSettingsHere();
            _ErrorLog = TestEnvironment.UseLogs(_Folder);
            // The EOT test expects System.eot.txt in this folder, beside the manifest path.
            ApplicationParameters.ManifestPath = Path.Combine(_Folder, "System.Manifest.txt");
        }

        private static HeroManager Connect(string password)
        {
            return new HeroManager { HeroUserName = "editor", HeroPassword = password };
        }

        /// <summary>
        /// Writes a document and its manifest record, with its real size and UTC time.
        /// </summary>
        private UploadRecord WriteDocument(string name, string content)
        {
            string path = Path.Combine(_Folder, name);
            File.WriteAllText(path, content);
            // Size and UTC date and time come from the written file itself, so an unchanged file
            // matches its record and a later change can be detected.
            DateTime utc = File.GetLastWriteTimeUtc(path);
            UploadRecord record = new UploadRecord();
            // A fresh Guid in the Hero user name gives each document a unique file id on the
            // shared server, such as editor-<32 hex digits>/2/report.pdf.
            record.Parse(string.Join("|", "Hero", "Document", path, name, "", content.Length, "", "", utc.ToString("yyyy-MM-dd"), utc.ToString("HH:mm:ss"), ""), null, 2, "editor-" + Guid.NewGuid().ToString("N"));
            return record;
        }

        [Fact]
        public void UploadsDocumentAndEOTWithTheirTokens()
        {
            HeroManager hero = Connect("secret");
            UploadRecord record = WriteDocument("report.pdf", "annual report");
            string errorMessage;

            Assert.True(hero.TryRequestUserToken(out errorMessage), errorMessage);
            Assert.True(hero.TryUploadFileToHero(record, out errorMessage), errorMessage);
            Assert.Equal("annual report", File.ReadAllText(Path.Combine(_Server.Root, "www", record.UploadServerAuthorization)));

            UploadRecord eot;
            // The blank record has no file token, so its EOT line is empty; the expected file
            // holds only the real record's line and one newline, so empty lines are left out.
            Assert.True(hero.TryCreateEOT(out eot, 2, new[] { record, new UploadRecord() }.ToList()));
            Assert.Equal(record.GenerateEOTMessage() + Environment.NewLine, File.ReadAllText(Path.Combine(_Folder, "System.eot.txt")));
            Assert.True(hero.TryUploadFileToHero(eot, out errorMessage), errorMessage);
            Assert.Equal(File.ReadAllText(eot.FilePath), File.ReadAllText(Path.Combine(_Server.Root, "www", eot.UploadServerAuthorization)));
        }

        [Fact]
        public void ConfirmsAProcessedDocumentAndSkipsItsUpload()
        {
            HeroManager hero = Connect("secret");
            UploadRecord record = WriteDocument("letter.pdf", "letter");
            UploadProcess process = new UploadProcess();
            SummaryReport confirm = new SummaryReport();
            confirm.SetSummary(1);
            string errorMessage;
            Assert.True(hero.TryRequestUserToken(out errorMessage), errorMessage);
            Assert.True(hero.TryUploadFileToHero(record, out errorMessage), errorMessage);

            // Before the server's processing delay has passed, confirmation fails and the record
            // holds the Received code.
            Assert.False(process.TryConfirmFile(hero, record, confirm));
            Assert.Equal((int)FileTokenCase.Received, record.UploadServerCode);
            Thread.Sleep(TimeSpan.FromSeconds(UploadServer.ProcessingSeconds + 0.5));
            Assert.True(process.TryConfirmFile(hero, record, confirm));

            // 1 is the received-and-processed case.
            Assert.Equal(1, record.UploadServerCode);
            Assert.Equal(1, confirm.SucceededNumber);
            Assert.True(record.IsExtensionFileExist(ApplicationParameters.HeroCompleteFilePrefix));

            SummaryReport upload = new SummaryReport();
            upload.SetSummary(1);
            // With the completion marker deleted, uploading the already processed file again is
            // expected to count as a skip and to write the marker back.
            File.Delete(record.GetExtensionFilePath(ApplicationParameters.HeroCompleteFilePrefix));
            process.UploadFile(hero, record, upload);
            Assert.Equal(1, upload.SkipNumber);
            Assert.True(record.IsExtensionFileExist(ApplicationParameters.HeroCompleteFilePrefix));
        }

        [Fact]
        public void RefusesAWrongPasswordAndModifiedFiles()
        {
            string errorMessage;
            Assert.False(Connect("wrong").TryRequestUserToken(out errorMessage));
            Assert.Equal("Invalid user name or password", errorMessage);
            Assert.Contains("Invalid user name or password", File.ReadAllText(_ErrorLog));

            HeroManager hero = Connect("secret");
            Assert.True(hero.TryRequestUserToken(out errorMessage), errorMessage);
            UploadRecord resized = WriteDocument("resized.pdf", "short");
            // Appending after Parse makes the file longer than its recorded FileSize.
            File.AppendAllText(resized.FilePath, " and longer");
            Assert.False(hero.TryUploadFileToHero(resized, out errorMessage));
            Assert.Equal("This file can not be upload since has been modified by another process", errorMessage);

            UploadRecord touched = WriteDocument("touched.pdf", "same size");
            // The size is unchanged, but the write time moves an hour back, away from the recorded
            // UTC time; this refusal is checked only through the error log.
            File.SetLastWriteTimeUtc(touched.FilePath, DateTime.UtcNow.AddHours(-1));
            Assert.False(hero.TryUploadFileToHero(touched, out errorMessage));
            Assert.Contains("is not identical to file time", File.ReadAllText(_ErrorLog));
        }

        [Fact]
        public void WaitsWhileTheServerIsBusy()
        {
            // A separate busy server is disposed at the end of the block; repointing the settings
            // at it affects only this test, since the constructor repoints them at the shared
            // fixture.
            using (UploadServer busy = new UploadServer(90))
            {
                busy.PointSettingsHere();
                HeroManager hero = Connect("secret");
                string errorMessage;

                Assert.False(hero.TryRequestUserToken(out errorMessage));

                Assert.Equal(ConnectionCase.Waiting, hero.UserTokenResolver.TokenPassFailCode);
                Assert.Equal(2, hero.WaitingTime);
            }
        }
    }
}
