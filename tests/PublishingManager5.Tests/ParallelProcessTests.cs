/*
 * Checks the pause, resume and cancel states of a ParallelProcess run and how a failing run
 * reports itself. GatedProcess holds its run at events that the test sets, so each check happens
 * at a known point of the run.
 */
using System;
using System.IO;
using System.Threading;
using Xunit;

namespace PublishingManager5.Tests
{
    public class ParallelProcessTests
    {
        /// <summary>
        /// A run that throws its Failure, or waits for Go, posts once and ends on Release.
        /// </summary>
        private class GatedProcess : ParallelProcess<FileSummary>
        {
            public readonly ManualResetEvent Go = new ManualResetEvent(false);
            public readonly ManualResetEvent Finished = new ManualResetEvent(false);
            public readonly ManualResetEvent Release = new ManualResetEvent(false);
            public Exception Failure;

            protected override void InternalRun()
            {
                if (Failure != null)
                {
                    throw Failure;
                }
                // Each wait is bounded at five seconds, so a missed Set lets the run end instead
                // of hanging the test.
                Go.WaitOne(5000);
                ExtraCallback.PostCallback(new FileSummary());
                Finished.Set();
                Release.WaitOne(5000);
            }
        }

        [Fact]
        public void ResumeBeforeTheWorkerPausesKeepsItRunning()
        {
            GatedProcess process = new GatedProcess();
            TestEnvironment.RunOnWorker(process);

            process.Pause();
            // Go is not set yet, so the worker is still waiting when Resume arrives, and the state
            // stays Running.
            process.Resume();

            Assert.Equal(ParallelProcessState.Running, process.Status.State);
            process.Go.Set();
            process.Release.Set();
            Assert.True(process.Finished.WaitOne(5000));
        }

        [Fact]
        public void CancelEndsAPausedRunAndANewRunWaitsForIt()
        {
            GatedProcess process = new GatedProcess();
            TestEnvironment.RunOnWorker(process);
            process.Pause();
            process.Go.Set();
            // The test expects the pause to take hold only after Go is set and the run goes on to
            // post.
            Assert.True(SpinWait.SpinUntil(() => process.Status.State == ParallelProcessState.Paused, 5000));

            process.Cancel();
            Assert.True(process.Finished.WaitOne(5000));
            // Finished shows the run got past its post, but it still waits on Release, so a second
            // Run while it is active throws.
            Assert.Throws<InvalidOperationException>(() => TestEnvironment.RunOnWorker(process));

            process.Release.Set();
            Assert.True(SpinWait.SpinUntil(() => process.Status.State == ParallelProcessState.Cancelled, 5000));
        }

        [Fact]
        public void ASynchronousRunReportsAndLogsItsException()
        {
            string errorLog = TestEnvironment.UseLogs(TestEnvironment.NewFolder());
            GatedProcess process = new GatedProcess { Failure = new IOException("Disk full") };
            // With no synchronization context, the run is expected to end with its exception in
            // the status and the error log instead of being thrown.
            SynchronizationContext.SetSynchronizationContext(null);

            process.Run();

            Assert.Equal(ParallelProcessState.Failed, process.Status.State);
            Assert.Equal("Disk full", process.Status.ErrorMessage);
            Assert.Contains("Disk full", File.ReadAllText(errorLog));
        }
    }
}
