using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using PublishingManager5.Tool;

namespace PublishingManager5
{
    /// <summary>
    /// The upload run. It reads the manifest, uploads the system files and hero documents,
    /// e-mails, confirms and removes the finished files, in the order of ManifestManager.QueueTasks,
    /// and posts its progress to the upload page through its two callbacks.
    /// </summary>
    public class UploadProcess : ParallelProcess<FileSummary>
    {
        #region Fields

        /// <summary>
        /// Rounds of waiting for the server. Stop waiting sets Retry to 99, which ends them.
        /// </summary>
        private const int MaxRetry = 10;

        /// <summary>
        /// Minutes between two rounds of confirmation.
        /// </summary>
        private const int ConfirmWaitingTime = 1;

        private ParallelCallback<ManifestSummary> _ManifestProgressCallback;
        private LogHelper _LogHelper;
        private Dictionary<TaskType, SummaryReport> _Summaries;

        #endregion

        #region Properties

        /// <summary>
        /// Posted once, when the manifest has been read.
        /// </summary>
        public ParallelCallback<ManifestSummary> ManifestProgressCallback
        {
            get
            {
                if (_ManifestProgressCallback == null)
                {
                    _ManifestProgressCallback = new ParallelCallback<ManifestSummary>();
                    _ManifestProgressCallback.Process = this;
                }
                return _ManifestProgressCallback;
            }
        }

        /// <summary>
        /// Posted for each file and each tile.
        /// </summary>
        public ParallelCallback<FileSummary> FileProgressCallback
        {
            get { return ExtraCallback; }
        }

        public LogHelper LogHelper
        {
            get
            {
                if (_LogHelper == null)
                {
                    _LogHelper = new LogHelper();
                }
                return _LogHelper;
            }
        }

        /// <summary>
        /// Counts the rounds of the current wait.
        /// </summary>
        public int Retry { get; set; }

        public ParallelProcessState UploadingState
        {
            get { return Status.State; }
        }

        public ManifestManager ManifestManager { get; private set; }

        #endregion

        #region Run

        protected override void InternalRun()
        {
            if (!TryReadManifest())
            {
                return;
            }
            PostManifestSummary();

            HeroManager heroManager = new HeroManager();
            heroManager.HeroUserName = ApplicationParameters.UserName ?? "";
            heroManager.HeroPassword = ApplicationParameters.Password ?? "";
            bool heroConnected = false;
            if (ManifestManager.CanUploadToHero)
            {
                heroConnected = TryConnectHero(heroManager);
                if (heroConnected)
                {
                    UploadToHero(heroManager, TaskType.SystemFile, ManifestManager.SystemFileCandidates);
                    UploadToHero(heroManager, TaskType.Hero, ManifestManager.DocumentCandidates);
                    UploadEOT(heroManager);
                }
                RemoveFiles(TaskType.RemoveHero);
            }
            if (ManifestManager.CanEmail)
            {
                EmailFiles();
                RemoveFiles(TaskType.RemoveEmail);
            }
            if (ManifestManager.CanUploadToHero)
            {
                ConfirmHero(heroManager, heroConnected);
                RemoveFiles(TaskType.RemoveConfirm);
            }

            LogHelper.WriteStatus("Upload complete");
            PostTile(TaskType.Complete, "Publishing complete", "", 0, 0);
        }

        /// <summary>
        /// Creates the logs beside the manifest and reads it. A manifest that can't be read ends the
        /// run with the Error tile.
        /// </summary>
        private bool TryReadManifest()
        {
            ManifestManager = new ManifestManager();
            ManifestManager.LogHelper = LogHelper;
            try
            {
                LogTool.CreateLogFiles(ApplicationParameters.ManifestPath);
                LogHelper.WriteStatus("Upload start");
                ManifestManager.ReadManifest(ApplicationParameters.ManifestPath);
                return true;
            }
            catch (Exception e)
            {
                LogHelper.WriteAllLog(e.Message);
                ReportError(e.Message, -1);
                PostTile(TaskType.Error, e.Message, "", 0, 0);
                return false;
            }
        }

        private void PostManifestSummary()
        {
            ObservableCollection<TaskViewModel> tasks = ManifestManager.QueueTasks();
            _Summaries = tasks.ToDictionary(task => task.TaskType, task => ManifestManager.CreateSummary(task.TaskType));
            ManifestSummary summary = new ManifestSummary();
            summary.TaskList = tasks;
            summary.Summaries = new ObservableCollection<SummaryReport>(tasks.Select(task => _Summaries[task.TaskType]));
            ManifestProgressCallback.PostCallback(summary);
        }

        /// <summary>
        /// Asks for the user token; while the server answers Waiting, waits its minutes and asks again.
        /// </summary>
        private bool TryConnectHero(HeroManager heroManager)
        {
            LogHelper.WriteStatus("Connect to Hero");
            string errorMessage = "";
            for (Retry = 0; Retry < MaxRetry; Retry++)
            {
                if (Retry > 0)
                {
                    Wait(heroManager.WaitingTime, "Hero server is busy. Retry in ");
                }
                if (heroManager.TryRequestUserToken(out errorMessage))
                {
                    return true;
                }
                if (heroManager.UserTokenResolver.TokenPassFailCode != ConnectionCase.Waiting)
                {
                    break;
                }
                errorMessage = "Hero server is busy";
            }
            LogHelper.WriteAllLog("Hero connection failed: " + errorMessage);
            foreach (TaskType task in new TaskType[] { TaskType.SystemFile, TaskType.Hero })
            {
                _Summaries[task].AddFatalError(errorMessage);
                PostProgress(task, errorMessage);
            }
            return false;
        }

        private void UploadToHero(HeroManager heroManager, TaskType task, List<UploadRecord> records)
        {
            LogHelper.WriteStatus("Upload " + _Summaries[task].Label);
            foreach (UploadRecord record in records)
            {
                UploadFile(heroManager, record, _Summaries[task]);
                PostProgress(task, record.DisplayName);
            }
            PostProgress(task, "");
        }

        /// <summary>
        /// Uploads one file. A file that the server already has is skipped; one that it has
        /// processed gets its marker file, so that RemoveHero removes it.
        /// </summary>
        internal void UploadFile(HeroManager heroManager, UploadRecord record, SummaryReport summary)
        {
            string errorMessage;
            if (heroManager.TryUploadFileToHero(record, out errorMessage))
            {
                summary.AddSucceed();
                heroManager.HeroLog.WriteSucceededFile(record, "Uploaded");
            }
            else if (record.UploadServerCode == (int)FileTokenCase.ReceivedAndProcessed || record.UploadServerCode == (int)FileTokenCase.Received)
            {
                if (record.UploadServerCode == (int)FileTokenCase.ReceivedAndProcessed)
                {
                    WriteMarkerFile(record, ApplicationParameters.HeroCompleteFilePrefix);
                }
                summary.AddSkipped();
                heroManager.HeroLog.WriteSkippedFile(record, "Already received by Hero");
            }
            else
            {
                summary.AddErorr();
                heroManager.HeroLog.WriteFailedFile(record, errorMessage);
            }
        }

        /// <summary>
        /// Writes System.eot.txt, which lists the uploaded files, beside the manifest and uploads it.
        /// </summary>
        private void UploadEOT(HeroManager heroManager)
        {
            LogHelper.WriteStatus("Upload EOT");
            List<UploadRecord> heroRecords = ManifestManager.SystemFileCandidates.Concat(ManifestManager.DocumentCandidates).ToList();
            UploadRecord eotRecord;
            string errorMessage;
            if (heroManager.TryCreateEOT(out eotRecord, ManifestManager.Revision, heroRecords))
            {
                if (heroManager.TryUploadFileToHero(eotRecord, out errorMessage))
                {
                    heroManager.HeroLog.WriteSucceededFile(eotRecord, "Uploaded");
                }
                else
                {
                    heroManager.HeroLog.WriteFailedFile(eotRecord, errorMessage);
                }
            }
        }

        private void EmailFiles()
        {
            LogHelper.WriteStatus("Email documents");
            EmailManager emailManager = new EmailManager();
            foreach (UploadRecord record in ManifestManager.EmailCandidates)
            {
                EmailFile(emailManager, record, _Summaries[TaskType.Email]);
                PostProgress(TaskType.Email, record.DisplayName);
            }
            PostProgress(TaskType.Email, "");
        }

        /// <summary>
        /// E-mails one file; a sent file gets its marker file.
        /// </summary>
        internal void EmailFile(EmailManager emailManager, UploadRecord record, SummaryReport summary)
        {
            string errorMessage;
            if (emailManager.TryEmail(record, out errorMessage))
            {
                WriteMarkerFile(record, ApplicationParameters.EmailCompleteFilePrefix);
                summary.AddSucceed();
                emailManager.EmailLog.WriteSucceededFile(record, "");
            }
            else
            {
                summary.AddErorr();
                emailManager.EmailLog.WriteFailedFile(record, errorMessage);
            }
        }

        /// <summary>
        /// Asks the server about each uploaded document, in rounds with a wait between them, until
        /// all are settled or the rounds end; the rest are counted as skipped.
        /// </summary>
        private void ConfirmHero(HeroManager heroManager, bool heroConnected)
        {
            LogHelper.WriteStatus("Confirm Hero documents");
            SummaryReport summary = _Summaries[TaskType.Confirm];
            List<UploadRecord> pending = heroConnected ? ManifestManager.ConfirmCandidates : new List<UploadRecord>();
            heroManager.SetComfirmProcess(true);
            for (Retry = 0; pending.Count > 0 && Retry < MaxRetry; Retry++)
            {
                if (Retry > 0)
                {
                    Wait(ConfirmWaitingTime, "Waiting for Hero to process the documents. Retry in ");
                }
                pending = pending.Where(record => !TryConfirmFile(heroManager, record, summary)).ToList();
                PostProgress(TaskType.Confirm, "");
            }
            foreach (UploadRecord record in pending)
            {
                heroManager.ConfirmLog.WriteSkippedFile(record, "Confirmation stopped");
            }
            heroManager.SetComfirmProcess(false);
            summary.StopProcess();
            PostProgress(TaskType.Confirm, "");
        }

        /// <summary>
        /// True once the file is settled: processed (its marker file is written) or failed. False
        /// while the server is still processing it.
        /// </summary>
        internal bool TryConfirmFile(HeroManager heroManager, UploadRecord record, SummaryReport summary)
        {
            string fileToken;
            string errorMessage;
            record.IsConfirmProcess = true;
            if (heroManager.TryRequestFileToke(record, out fileToken, out errorMessage))
            {
                errorMessage = "Hero has not received the file";
            }
            else if (record.UploadServerCode == (int)FileTokenCase.ReceivedAndProcessed)
            {
                WriteMarkerFile(record, ApplicationParameters.HeroCompleteFilePrefix);
                summary.AddSucceed();
                heroManager.ConfirmLog.WriteSucceededFile(record, "");
                return true;
            }
            else if (string.IsNullOrEmpty(errorMessage))
            {
                return false;
            }
            summary.AddErorr();
            heroManager.ConfirmLog.WriteFailedFile(record, errorMessage);
            return true;
        }

        /// <summary>
        /// Removes the files of the task whose marker files exist; the others are skipped.
        /// </summary>
        private void RemoveFiles(TaskType task)
        {
            LogHelper.WriteStatus(StringTool.SplitUpperCaseText(task));
            RemoveManager removeManager = new RemoveManager();
            removeManager.AllCandidates = ManifestManager.UploadRecords;
            removeManager.SetRemoveCandidateFiles(task);
            SummaryReport summary = _Summaries[task];
            summary.SetSummary(removeManager.RemoveCandidates.Count);
            foreach (UploadRecord record in removeManager.RemoveCandidates)
            {
                RemoveFile(removeManager, record, summary);
                PostProgress(task, record.DisplayName);
            }
            PostProgress(task, "");
        }

        internal void RemoveFile(RemoveManager removeManager, UploadRecord record, SummaryReport summary)
        {
            string warningMessage;
            if (removeManager.TryRemoveConfirmedFile(record, out warningMessage))
            {
                summary.AddSucceed();
                removeManager.RemoveLog.WriteSucceededFile(record, "Removed");
            }
            else
            {
                summary.AddSkipped();
                removeManager.RemoveLog.WriteSkipMessage(record, warningMessage);
            }
        }

        #endregion

        #region Progress

        /// <summary>
        /// Pauses the run and posts the Waiting tile; the post blocks the run until the page's
        /// countdown, Skip waiting or Stop waiting resumes it.
        /// </summary>
        private void Wait(int minutes, string header)
        {
            LogHelper.WriteStatus(header + minutes.PuralString("minute"));
            Pause();
            PostTile(TaskType.Waiting, header, "", 0, minutes);
        }

        private void PostProgress(TaskType task, string subheader)
        {
            SummaryReport summary = _Summaries[task];
            PostTile(task, summary.Label, subheader, summary.GetPercentage(), 0);
        }

        /// <summary>
        /// Posts a copy of the task's tile, so that the page alone changes the tiles it shows.
        /// </summary>
        private void PostTile(TaskType task, string header, string subheader, int percentage, int waitingTime)
        {
            TaskViewModel tile = ManifestManager.StatusModelDictionary[task];
            TaskViewModel status = new TaskViewModel();
            status.TaskType = task;
            status.TileColor = tile.TileColor;
            status.ImagePath = tile.ImagePath;
            status.TileMessage = header;
            status.CompletePercentage = percentage;
            SummaryReport summary;
            if (_Summaries != null && _Summaries.TryGetValue(task, out summary))
            {
                status.ProgressText = (summary.TotalNumber - summary.RemainingNumber) + " of " + summary.TotalNumber;
                status.TaskStatus = summary.SucceededNumber + " succeeded, " + summary.ErrorNumber + " failed, " + summary.SkipNumber + " skipped";
            }
            FileSummary fileSummary = new FileSummary();
            fileSummary.TaskViewModel = status;
            fileSummary.Header = header;
            fileSummary.Subheader = subheader;
            fileSummary.WaitingTime = waitingTime;
            FileProgressCallback.PostCallback(fileSummary);
        }

        private static void WriteMarkerFile(UploadRecord record, string extension)
        {
            File.WriteAllText(record.GetExtensionFilePath(extension), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
        }

        #endregion
    }
}
