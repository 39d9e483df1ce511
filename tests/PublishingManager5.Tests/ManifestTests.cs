/*
 * Drives ManifestManager.ReadManifest over manifests written into fresh folders and checks how
 * header lines, file lines and settings become records, candidate lists and flags. Each test
 * builds its manager through NewManager, which sets the global user name, stand-alone mode and
 * backup setting before the read.
 */
using System;
using System.IO;
using System.Linq;
using PublishingManager5.Properties;
using Xunit;

namespace PublishingManager5.Tests
{
    public class ManifestTests
    {
        /// <summary>
        /// Header lines start with #; Destination names both Hero and Email, and the Hero and Email
        /// lines both ask for Run.
        /// </summary>
        private const string Header = "#AlphaTest\n#Revision|2\n#Version|5.0\n#Source|Editorial\n#Destination|Hero|Email\n#Protocol|1\n#Hero|Run\n#Email|Run\n";

        private static ManifestManager NewManager(string folder)
        {
            TestEnvironment.UseLogs(folder);
            // The user name starts each FileId, giving editor/2/report.pdf at revision 2.
            ApplicationParameters.UserName = "editor";
            ApplicationParameters.IsStandAlone = true;
            Settings.Default.BackupUpload = false;
            return new ManifestManager { LogHelper = new LogHelper() };
        }

        private static string WriteManifest(string folder, string text)
        {
            string path = Path.Combine(folder, "System.Manifest.txt");
            File.WriteAllText(path, text);
            return path;
        }

        [Fact]
        public void ReadsRecordsCandidatesAndBackup()
        {
            string folder = TestEnvironment.NewFolder();
            ManifestManager manager = NewManager(folder);
            Settings.Default.BackupUpload = true;
            // Each file holds its own ten-character name, matching the size 10 in its manifest
            // line.
            foreach (string name in new[] { "index.html", "report.pdf", "letter.pdf" })
            {
                File.WriteAllText(Path.Combine(folder, name), name);
            }
            string path = WriteManifest(folder, Header
                + "Hero|System|index.html|Index||10|2026-12-14|10:00:00|2026-12-14|09:00:00|\n"
                + "Hero|Document|C:/Publish/report.pdf|Annual Report|reader@example.org|10|2026-12-14|10:00:00|2026-12-14|09:00:00|T-7\n"
                + "Email|Document|letter.pdf|Letter|desk@example.org|10|2026-12-14|10:00:00|2026-12-14|09:00:00|\n"
                + "Ignore|Document|old.pdf|Old||3|2026-12-14|10:00:00|2026-12-14|09:00:00|\n"
                + "\nHero|Document|after-blank-line.pdf|After||3|||||\n");

            manager.ReadManifest(path);

            Assert.True(manager.IsAlphaTest);
            Assert.Equal(2, manager.Revision);
            // Neither the Ignore line nor the line after the blank line yields a record.
            Assert.Equal(new[] { "index.html", "report.pdf", "letter.pdf" }, manager.UploadRecords.Select(r => r.FileName));
            UploadRecord report = manager.UploadRecords[1];
            Assert.Equal(UploadAction.Hero, report.Action);
            // The path is expected inside the manifest folder, keeping only the file name from the
            // manifest line.
            Assert.Equal(Path.Combine(folder, "report.pdf"), report.FilePath);
            Assert.Equal("Annual Report", report.DisplayName);
            Assert.Equal("reader@example.org", report.MailTo);
            Assert.Equal(10, report.FileSize);
            Assert.Equal("09:00:00", report.FileUTCTime);
            Assert.Equal("T-7", report.TagSerial);
            Assert.Equal("editor/2/report.pdf", report.FileId);
            Assert.Equal("pdf", report.FileInformationParser.FileExtension);

            Assert.Equal("index.html", manager.SystemFileCandidates.Single().FileName);
            Assert.Equal("report.pdf", manager.DocumentCandidates.Single().FileName);
            // Email candidates are the two records with a recipient: the Hero report as well as
            // the Email letter.
            Assert.Equal(new[] { "report.pdf", "letter.pdf" }, manager.EmailCandidates.Select(r => r.FileName));
            Assert.Equal("report.pdf", manager.ConfirmCandidates.Single().FileName);
            // The system file and the document make 1 + 1 = 2 Hero files.
            Assert.Equal(2, manager.TotalHeroFiles);
            Assert.True(manager.CanUploadToHero);
            Assert.True(manager.CanEmail);

            // A record is returned only once a file at its path plus the given suffix exists, and
            // it comes back as the same instance, not a copy.
            Assert.Empty(manager.RemoveCandidates(ApplicationParameters.HeroCompleteFilePrefix));
            File.WriteAllText(report.GetExtensionFilePath(ApplicationParameters.HeroCompleteFilePrefix), "");
            Assert.Same(report, manager.RemoveCandidates(ApplicationParameters.HeroCompleteFilePrefix).Single());

            // With backup on, reading is expected to create one subfolder under Backup that holds
            // a copy of each of the three files.
            string backup = Directory.GetDirectories(Path.Combine(folder, "Backup")).Single();
            Assert.Equal(new[] { "index.html", "letter.pdf", "report.pdf" }, Directory.GetFiles(backup).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal));
        }

        [Fact]
        public void ReadsOnlyTheActionsThatTheManifestRuns()
        {
            string folder = TestEnvironment.NewFolder();
            ManifestManager manager = NewManager(folder);
            string path = WriteManifest(folder, "#Revision|1\n#Destination|Email\n"
                + "|Document|letter.pdf|Letter|desk@example.org|10|||||\n"
                + "Hero|Document|report.pdf|Report||10|||||\n");

            manager.ReadManifest(path);

            // The empty action field takes the header's Destination, Email.
            Assert.Equal(UploadAction.Email, manager.UploadRecords[0].Action);
            Assert.True(manager.CanEmail);
            // The Hero line is read, but with Destination naming only Email, Hero upload is off
            // and no document is counted.
            Assert.False(manager.CanUploadToHero);
            Assert.Equal(0, manager.DocumentNumber);
        }

        [Fact]
        public void SkipsCommentLinesAndUploadsWhenTheHeaderNamesNoAction()
        {
            string folder = TestEnvironment.NewFolder();
            ManifestManager manager = NewManager(folder);
            // The first line is a comment; with no Destination or action lines, upload to Hero is
            // still enabled.
            string path = WriteManifest(folder, "# Published by the desk\n#Revision|1\n"
                + "Hero|Document|report.pdf|Report||10|||||\n");

            manager.ReadManifest(path);

            Assert.True(manager.CanUploadToHero);
            Assert.Equal(1, manager.DocumentNumber);
        }

        [Theory]
        [InlineData("#Confirm|Run\n", "Confirmdefines twice")]
        [InlineData("Hero|Document|a.pdf|A||10\n", "has 6 fields, 11 expected")]
        [InlineData("Upload|Document|a.pdf|A||10|||||\n", "Unknown action 'Upload'")]
        [InlineData("Hero|Document|a.pdf|A||ten|||||\n", "Invalid file size 'ten'")]
        public void RefusesABadManifest(string lines, string message)
        {
            string folder = TestEnvironment.NewFolder();
            string path = WriteManifest(folder, "#Revision|1\n" + lines);

            // Any exception type passes; only its message is checked.
            Exception error = Assert.ThrowsAny<Exception>(() => NewManager(folder).ReadManifest(path));

            Assert.Contains(message, error.Message);
        }

        [Fact]
        public void RefusesAMissingManifestAndLogsIt()
        {
            string folder = TestEnvironment.NewFolder();
            string missing = Path.Combine(folder, "System.Manifest.txt");

            // Null and a missing path get distinct messages, and the missing file is also logged
            // to full.log.
            Assert.Equal("Expected manifest path parameter", Assert.ThrowsAny<Exception>(() => NewManager(folder).ReadManifest(null)).Message);
            Assert.Equal("System.Manifest.txt was not found " + missing, Assert.ThrowsAny<Exception>(() => NewManager(folder).ReadManifest(missing)).Message);
            Assert.Contains("was not found", File.ReadAllText(Path.Combine(folder, "full.log")));
        }
    }
}
