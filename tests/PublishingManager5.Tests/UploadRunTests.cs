/*
 * Tests the parts of an upload run: which records a removal task picks, when a file and its marker
 * files are deleted, how SummaryReport turns counts into a percentage, and how a run that pauses
 * itself waits in its post until it is resumed. Each instance works in its own temporary folder
 * and points the logs there, so the full log that a removal writes can be read back.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace PublishingManager5.Tests
{
    public class UploadRunTests
    {
        private readonly string _Folder = TestEnvironment.NewFolder();

        public UploadRunTests()
        {
            TestEnvironment.UseLogs(_Folder);
        }

        /// <summary>
        /// Builds a record from one pipe-separated line naming a file in the test folder, sets its
        /// server code after parsing, and writes the file so that a removal has something to
        /// delete.
        /// </summary>
        private UploadRecord Record(string action, string fileType, string name, string mailTo, int serverCode)
        {
            UploadRecord record = new UploadRecord();
            record.Parse(string.Join("|", action, fileType, Path.Combine(_Folder, name), name, mailTo, 1, "", "", "", "", ""), null, 1, "editor");
            record.UploadServerCode = serverCode;
            File.WriteAllText(record.FilePath, name);
            return record;
        }

        [Fact]
        public void ChoosesTheFilesOfEachRemoval()
        {
            UploadRecord processed = Record("Hero", "Document", "processed.pdf", "", 1);
            UploadRecord processedMailed = Record("Hero", "Document", "mailed.pdf", "reader@example.org", 1);
            UploadRecord pending = Record("Hero", "Document", "pending.pdf", "", 0);
            UploadRecord emailOnly = Record("Email", "Document", "letter.pdf", "desk@example.org", 0);
            UploadRecord system = Record("Hero", "System", "index.html", "", 1);
            RemoveManager manager = new RemoveManager { AllCandidates = new[] { processed, processedMailed, pending, emailOnly, system }.ToList() };

            // Of the five records, the hero removal takes only the two Hero documents with server
            // code 1, mailed or not; the pending one, the email-only one and the System file stay
            // out.
            manager.SetRemoveCandidateFiles(TaskType.RemoveHero);
            Assert.Equal(new[] { processed, processedMailed }, manager.RemoveCandidates);
            manager.SetRemoveCandidateFiles(TaskType.RemoveEmail);
            Assert.Equal(new[] { emailOnly }, manager.RemoveCandidates);
            // Here the confirm removal picks the same two records as the hero removal.
            manager.SetRemoveCandidateFiles(TaskType.RemoveConfirm);
            Assert.Equal(new[] { processed, processedMailed }, manager.RemoveCandidates);
        }

        [Fact]
        public void RemovesAFileOnlyWithAllItsMarkerFiles()
        {
            UploadRecord record = Record("Hero", "Document", "mailed.pdf", "reader@example.org", 1);
            string heroMarker = record.GetExtensionFilePath(ApplicationParameters.HeroCompleteFilePrefix);
            string emailMarker = record.GetExtensionFilePath(ApplicationParameters.EmailCompleteFilePrefix);
            File.WriteAllText(heroMarker, "");
            UploadProcess process = new UploadProcess();
            RemoveManager manager = new RemoveManager();
            SummaryReport summary = new SummaryReport();
            // Two files are expected, one for each RemoveFile call below, so the percentage can
            // reach 100.
            summary.SetSummary(2);

            // Only the hero marker exists, so the file is skipped and kept, and the full log names
            // the missing email marker.
            process.RemoveFile(manager, record, summary);
            Assert.Equal(1, summary.SkipNumber);
            Assert.True(File.Exists(record.FilePath));
            Assert.Contains("File not fully processed (" + emailMarker + ")", File.ReadAllText(Path.Combine(_Folder, "full.log")));

            File.WriteAllText(emailMarker, "");
            process.RemoveFile(manager, record, summary);
            Assert.Equal(1, summary.SucceededNumber);
            Assert.False(File.Exists(record.FilePath) || File.Exists(heroMarker) || File.Exists(emailMarker));
            // The skip and the success together count both expected files: 2 of 2 gives 100.
            Assert.Equal(100, summary.GetPercentage());
        }

        [Fact]
        public void SummaryCountsEveryFileOnce()
        {
            SummaryReport summary = new SummaryReport();
            summary.SetSummary(5);
            summary.AddSucceed();
            summary.AddErorr();
            summary.AddSkipped();
            // Three of the five files are counted (1 succeeded, 1 error, 1 skipped), which gives
            // 60.
            Assert.Equal(60, summary.GetPercentage());
            Assert.Equal("1 Error ", summary.ErrorMessage);

            // Stopping moves the two remaining files into the skipped count, 1 + 2 = 3, which
            // leaves 0 remaining and 100 percent.
            summary.StopProcess();
            Assert.Equal(new[] { 1, 1, 3, 0 }, new[] { summary.SucceededNumber, summary.ErrorNumber, summary.SkipNumber, summary.RemainingNumber });
            Assert.Equal(100, summary.GetPercentage());

            SummaryReport failed = new SummaryReport();
            failed.SetSummary(3);
            // A fatal error counts all three files as errors at once.
            failed.AddFatalError("Invalid user name or password");
            Assert.Equal(3, failed.ErrorNumber);
            Assert.Equal(100, failed.GetPercentage());
        }

        /// <summary>
        /// Does what the upload run does to wait: pauses itself, then posts.
        /// </summary>
        private class WaitingProcess : ParallelProcess<FileSummary>
        {
            public readonly ManualResetEvent Finished = new ManualResetEvent(false);

            protected override void InternalRun()
            {
                // Pausing first means the post below is made while the run is paused.
                Pause();
                ExtraCallback.PostCallback(new FileSummary { WaitingTime = 1 });
                Finished.Set();
            }
        }

        [Fact]
        public void AWaitBlocksTheRunUntilResume()
        {
            WaitingProcess process = new WaitingProcess();
            ManualResetEvent posted = new ManualResetEvent(false);
            process.ExtraCallback.SetCallback(summary => posted.Set());
            TestEnvironment.RunOnWorker(process);

            Assert.True(posted.WaitOne(5000));
            // The callback has fired but Finished stays unset, so PostCallback holds the run while
            // it is paused.
            Assert.False(process.Finished.WaitOne(300));
            Assert.Equal(ParallelProcessState.Paused, process.Status.State);
            process.Resume();
            Assert.True(process.Finished.WaitOne(5000));
        }
    }
}
