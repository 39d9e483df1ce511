/*
 * Drives the upload screen. It owns an UploadProcess and receives its manifest and file progress
 * through two callbacks. It turns that progress into header text, a task list, a tile and button
 * visibility flags that the view binds to. A manifest update fills TaskStatus, and each file
 * update then changes the matching task; a task at 100 percent is removed, and the summary appears
 * once the list is empty. A Waiting task starts a one-second DispatcherTimer that counts
 * SecondsLeft down and resumes the process at zero, unless the user skips or stops the wait first.
 * Commands are created on first use and route to pause, resume, run, help, setup, log viewing and
 * a confirmed exit.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.IO;

using PublishingManager5.Properties;
using PublishingManager5.Tool;



namespace PublishingManager5
{
    /// <summary>
    /// Holds all state for one upload session. The Show* setters only store the flag and raise a
    /// change; they do not start or stop the process.
    /// </summary>
    public class UploadViewModel : BaseViewModel
    {
        #region Event hanlders
        /// <summary>
        /// Called by the process's file progress callback, and ignores updates that carry no
        /// TaskViewModel. WaitingTime is multiplied by 60, so a WaitingTime of 2 sets SecondsLeft
        /// to 120. The Header set here may be replaced again by UpdateTileview for a Waiting or
        /// Complete task.
        /// </summary>
        private void UploadFileProgressChanged(FileSummary fileSummary)
        {
            if (fileSummary.TaskViewModel != null)
            {
                Header = fileSummary.Header;
                SecondsLeft = fileSummary.WaitingTime * 60;
                UpdateTaskView(fileSummary.TaskViewModel);
                UpdateTileview(fileSummary.TaskViewModel, fileSummary.Header, fileSummary.Subheader);
            }
        }
        /// <summary>
        /// Called by the manifest progress callback. It turns on both log buttons and appends the
        /// manifest's tasks to TaskStatus without clearing earlier entries. It then publishes the
        /// summary and its reports for binding.
        /// </summary>
        private void UploadManifestStatusChanged(ManifestSummary summary)
        {
            ShowLog = true;
            ShowErrorLog = true;
            if (summary.TaskList != null && summary.TaskList.Count() > 0)
            {
                foreach (var item in summary.TaskList)
                {
                    TaskStatus.Add(item);
                }
                

            }
            
            this.ManifestSummary = summary;
            this.Summaries = summary.Summaries;
        }
        #endregion

        #region Methods

        /// <summary>
        /// Refresh count down timer.
        /// </summary>
        /// <param name="scope"></param>
        /// <param name="e"></param>
        private void RefreshCountDownTimer(object scope, EventArgs e)
        {
            // With a debugger attached, each one-second tick removes a full minute, so a 120
            // second wait ends after two ticks instead of 120.
            if (System.Diagnostics.Debugger.IsAttached)
            {
                SecondsLeft-=60;
            }
            else
            {
                SecondsLeft--;
            }
            // Only the Minutes and Seconds components are read, each in the range 0 to 59, and a
            // part that is zero is left out. A SecondsLeft of 125 gives texts for 2 and 5, 60
            // gives only the minute text, and 3700 gives texts for 1 and 40 because the hour is
            // not shown.
            TimeSpan remainingtime = TimeSpan.FromSeconds(SecondsLeft);
            string minute="";
            if (remainingtime.Minutes > 0)
            {
                minute = remainingtime.Minutes.PuralString("minute");
            }
            string second="";
            if (remainingtime.Seconds > 0)
            {
                second = remainingtime.Seconds.PuralString("second");
            }

            
                
            // The header is the label saved when the wait began, followed by the remaining time.
            // The tile created for the Waiting task gets the same text.
            Header = _PauseTypeLabel + minute + second;
            
            TileStatus.TileMessage = Header;
            // At zero or below, the clock hides and the timer stops so no further ticks arrive.
            // The pause button then returns and the process is resumed.
            if (SecondsLeft <= 0)
            {
                ShowClock = false;
                timer.Stop();
                ShowPause = true;

                UploadProcess.LogHelper.WriteStatus("Upload resume");
                UploadProcess.Resume();
            }
        }

        /// <summary>
        /// Copies progress from an update onto the task in TaskStatus that has the same TaskType.
        /// Nothing happens when the list is empty, or when zero or more than one task share that
        /// type.
        /// </summary>
        private void UpdateTaskView(TaskViewModel status)
        {
            
            if (TaskStatus.Count > 0)
            {
                // The query is lazy and is evaluated again by Count and by each FirstOrDefault.
                // The list does not change in between, so all of them find the same task.
                IEnumerable<TaskViewModel> matchTask= TaskStatus.Where(s => s.TaskType == status.TaskType);
                if (matchTask.Count() == 1)
                {
                    var updateTask = matchTask.FirstOrDefault();

                    updateTask.CompletePercentage = status.CompletePercentage;
                    updateTask.TaskStatus = status.TaskStatus;
                    updateTask.ProgressText = status.ProgressText;
                    updateTask.TileMessage = status.TileMessage;
                    updateTask.IsOn = true;
                    // A task reaching 100 percent is removed, and removing the last one shows the
                    // summary.
                    if (status.CompletePercentage == 100)
                    {
                        TaskStatus.Remove(matchTask.FirstOrDefault());
                    }
                    if (TaskStatus.Count == 0)
                    {
                        ShowSummary = true;
                    }
                }
                
            }
        }

        /// <summary>
        /// Sets the subheader for every update, but updates at 100 percent change nothing else.
        /// Each other call replaces the tile with a new TileStatusViewModel, which must be in place
        /// before the timer starts because every tick writes its message.
        /// </summary>
        private void UpdateTileview(TaskViewModel status, string header, string subheader)
        {
            SubHeader = subheader;
            if (status.CompletePercentage != 100)
            {
                TileStatusViewModel tileStatus = new TileStatusViewModel();
                tileStatus.TileColor = status.TileColor;
                tileStatus.TileMessage = status.TileMessage;
                tileStatus.ImagePath = status.ImagePath;
                TileStatus = tileStatus;
                switch (status.TaskType)
                {
                    // The header passed in becomes the countdown label. The timer and its Tick
                    // handler are created only once, so a later wait restarts the same timer
                    // without adding a second handler. Counting starts from the SecondsLeft
                    // already set by UploadFileProgressChanged.
                    case TaskType.Waiting:
                        _PauseTypeLabel = header;
                        ShowClock = true;
                        ShowPause = false;
                        Header = _PauseTypeLabel;
                        if (timer == null)
                        {
                            timer = new System.Windows.Threading.DispatcherTimer();
                            timer.Interval = new TimeSpan(0, 0, 1);
                            timer.Tick += new EventHandler(RefreshCountDownTimer);
                        }
                        timer.Start();

                        break;
                    // Ends the session display: the task list is cleared, the subheader is
                    // blanked, pause is hidden, and the close button and summary are shown.
                    case TaskType.Complete:
                        TaskStatus.Clear();
                        Header = header;
                        TileStatus.TileMessage = header;
                        
                        SubHeader = "";
                        ShowClose = true;
                        ShowPause = false;
                        this.ShowSummary = true;
                        break;
                }
            }
        }

        private void UpdateConfirmationRetryCounter()
        {
        }
        /// <summary>
        /// Execute Skip Waiting behavior.
        /// </summary>
        /// <param name="parameter"></param>
        private void SkipWaiting(object parameter)
        {
            // Ends a wait early in the same way as a countdown reaching zero. SecondsLeft is left
            // as it is until the next file update sets it again.
            ShowPause = true;
            ShowClock = false;
            timer.Stop();
            UploadProcess.LogHelper.WriteStatus("Upload retry");
            UploadProcess.Resume();
        }
        /// <summary>
        /// Stop hero confirmation
        /// </summary>
        /// <param name="parameter"></param>
        private void StopWaiting(object parameter)
        {
            // Behaves like SkipWaiting, but sets the process's Retry value to 99 before resuming.
            ShowClock = false;
            timer.Stop();
            ShowPause = true;
            UploadProcess.LogHelper.WriteStatus("Stop hero confirmation");
            UploadProcess.Retry = 99;
            UploadProcess.Resume();
        }
        /// <summary>
        /// Execute Help behavior.
        /// </summary>
        /// <param name="parameter"></param>
        private void Help(object parameter)
        {
            // Pauses first so the upload does not keep running while help is shown. The help view
            // model is cached and reused.
            Pause(null);
            SiteService.ChangeView(HelpViewModel);
        }

        /// <summary>
        /// Execute Pause behavior.
        /// </summary>
        /// <param name="parameter"></param>
        private void Pause(object parameter)
        {
            // The buttons swap and the header changes in every state. The process itself is paused
            // and the pause logged only from the Running state.
            ShowPause = false;
            ShowResume = true;
            if (UploadProcess.UploadingState == ParallelProcessState.Running)
            {
                UploadProcess.Pause();
                UploadProcess.LogHelper.WriteStatus("Upload paused");
            }
            Header = "Upload paused";
            SubHeader = "";
        }
        /// <summary>
        /// Execute Resume behavior.
        /// </summary>
        /// <param name="parameter"></param>
        private void Resume(object parameter)
        {
            ShowPause = true;
            ShowResume = false;
            
            // Acts only from the Paused state; in any other state pressing resume just swaps the
            // buttons.
            if (UploadProcess.UploadingState == ParallelProcessState.Paused)
            {
                UploadProcess.Resume();
                UploadProcess.LogHelper.WriteStatus("User resume");
            }
        }

        /// <summary>
        /// Run the task in the queue
        /// </summary>
        /// <param name="parameter"></param>
        private void ManuallyRun(object parameter)
        {
            // Starts the existing UploadProcess, which the getter creates with its callbacks on
            // first access, and replaces the start and setup buttons with pause.
            ShowStart = false;
            ShowPause = true;
            ShowSetup = false;
            
            UploadProcess.Run();
            SubHeader = "";

        }

        /// <summary>
        /// Check the log file.
        /// </summary>
        /// <param name="parameter"></param>
        private void Viewlog(object parameter)
        {
            // Opens the log in Notepad only when the file exists; a missing file is ignored
            // without any message.
            string file = LogTool.GetFullLogPath();
            
            if (File.Exists(file))
            {
                System.Diagnostics.Process.Start("notepad.exe", file);
            }
        }

        /// <summary>
        /// Check the error log file.
        /// </summary>
        /// <param name="parameter"></param>
        private void ViewErrorLog(object parameter)
        {
            // Works like Viewlog, but for the error log file.
            string file = LogTool.GetErrorLogPath();

            if (File.Exists(file))
            {
                System.Diagnostics.Process.Start("notepad.exe", file);
            }
        }

        private void SetupEmail(object parameter)
        {
            // Shows the cached email setup view model, so the same instance is used on each visit.
            SiteService.ChangeView(EmailSetupViewModel);
        }

        private void Setup(object parameter)
        {
            // Pauses before leaving, and builds a new SetupViewModel on every call.
            Pause(null);
            SetupViewModel svm = new SetupViewModel();
            SiteService.ChangeView(svm);
        }
        /// <summary>
        /// Called by MainViewModel when all start parameters are present. Unlike ManuallyRun, it
        /// also shows both log buttons and starts a new process.
        /// </summary>
        public void Run()
        {
            ShowLog = true;
            ShowErrorLog = true;
            ShowStart = false;
            ShowPause = true;
            ShowSetup = false;
            
            // Assigning null makes the next read of UploadProcess build a new process with both
            // callbacks registered, and Run then starts that process.
            UploadProcess = null;
            UploadProcess.Run();
            SubHeader = "";
        }
        /// <summary>
        /// Close the program.
        /// </summary>
        /// <param name="parameter"></param>
        private void Close(object parameter)
        {
            // ViewService returns the MessageBoxResult as an int. Only Yes writes the closing log
            // entries and then calls Environment.Exit(0), which ends the process.
            ViewService vs = new ViewService();
            int result = vs.ShowDialog();
            // Any answer other than Yes keeps the program running.
            if (result == (int)System.Windows.MessageBoxResult.Yes)
            {
                UploadProcess.LogHelper.WriteLineBreak(true);
                UploadProcess.LogHelper.WriteStatus("User close the program");

                System.Environment.Exit(0);
            }
        }

        #endregion

        #region Fields

        /// <summary>
        /// Created on the first Waiting task and reused after that. Its ticks run on the dispatcher
        /// thread, so the handler can set bound properties directly.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer timer;
        /// <summary>
        /// Text saved from the Waiting header and placed before the remaining time on every tick.
        /// </summary>
        string _PauseTypeLabel="";
        /// <summary>
        /// Remaining wait in seconds. As a plain field it raises no change notification, so the
        /// view sees the countdown only through Header.
        /// </summary>
        public int SecondsLeft = 0;
        /// <summary>
        /// Starting texts, shown until a run or a progress update replaces them.
        /// </summary>
        private string _Header = "Welcome to Publishing Manager";
        private string _SubHeader = "Click Start to begin processing";
        /// <summary>
        /// The start and setup buttons stay visible until a run begins.
        /// </summary>
        private bool _ShowStart = true;
        private bool _ShowSetup = true;
        #endregion

        #region Properties
        /// <summary>
        /// Get or set the header.
        /// </summary>
        public string Header
        {
            get { return _Header; }
            set { _Header = value; RaisePropertyChanged(); }
        }

        /// <summary>
        /// Get or set the SubHeader.
        /// </summary>
        public string SubHeader
        {
            get { return _SubHeader; }
            set { _SubHeader = value; RaisePropertyChanged(); }
        }

        public UploadProcess _UploadProcess;
        /// <summary>
        /// Created on first read, with the manifest and file callbacks pointing at this view model.
        /// The setter stores the value as given, so callbacks are registered only when the getter
        /// creates the instance.
        /// </summary>
        public UploadProcess UploadProcess {
            get
            {
                if (_UploadProcess == null)
                {
                    _UploadProcess = new UploadProcess();
                    _UploadProcess.ManifestProgressCallback.SetCallback(UploadManifestStatusChanged);
                    _UploadProcess.FileProgressCallback.SetCallback(UploadFileProgressChanged);
                }                
                return _UploadProcess;
            }
            set
            {
                _UploadProcess = value;
                RaisePropertyChanged();
            }
        }

        private EmailSetupViewModel _EmailSetupViewModel;
        /// <summary>
        /// Get or set Email Setup
        /// </summary>
        public EmailSetupViewModel EmailSetupViewModel
        {
            get
            {
                if (_EmailSetupViewModel == null)
                {
                    _EmailSetupViewModel = new EmailSetupViewModel();
                }
                return _EmailSetupViewModel;
            }
            set { _EmailSetupViewModel = value; RaisePropertyChanged(); }
        }

        private HelpViewModel _HelpViewModel;
        /// <summary>
        /// Get or set help view model.
        /// </summary>
        public HelpViewModel HelpViewModel
        {
            get 
            {
                if (_HelpViewModel == null)
                {
                    _HelpViewModel = new HelpViewModel();
                }
                return _HelpViewModel; 
            }
            set { _HelpViewModel = value; RaisePropertyChanged(); }
        }

        #region Command
        /// <summary>
        /// Each command below is created on first read and bound to its private handler. Assigning
        /// a different command replaces what the view invokes.
        /// </summary>
        private RelayCommand _RunCommand;
        /// <summary>
        /// Get or set run command
        /// </summary>
        public RelayCommand RunCommand
        {
            get 
            {
                if (_RunCommand == null)
                {
                    _RunCommand = new RelayCommand(ManuallyRun);
                }
                return _RunCommand; }
            set { _RunCommand = value; RaisePropertyChanged(); }
        }

        /// <summary>
        /// MainViewModel copies this command as its own close command when it shows this view.
        /// </summary>
        private RelayCommand _CloseCommand;
        /// <summary>
        /// Get or set close behavior. The behevior is in the model. 
        /// After view model attached a view, we could find matched
        /// Command in this model.
        /// </summary>
        public RelayCommand CloseCommand
        {
            get
            {
                if (_CloseCommand == null)
                {
                    _CloseCommand = new RelayCommand(Close);
                }
                return _CloseCommand;
            }
            set { _CloseCommand = value; RaisePropertyChanged(); }
        }

        private RelayCommand _PauseCommand;
        /// <summary>
        /// Get or set pause behavior. The behevior is in the model. 
        /// After view model attached a view, we could find matched
        /// Command in this model.
        /// </summary>
        public RelayCommand PauseCommand
        {
            get
            {
                if (_PauseCommand == null)
                {
                    _PauseCommand = new RelayCommand(Pause);
                }
                return _PauseCommand;
            }
            set { _PauseCommand = value; RaisePropertyChanged(); }
        }

        private RelayCommand _ResumeCommand;
        /// <summary>
        /// Get or set resume behavior. The behevior is in the model. 
        /// After view model attached a view, we could find matched
        /// Command in this model.
        /// </summary>
        public RelayCommand ResumeCommand
        {
            get 
            {
                if (_ResumeCommand == null)
                {
                    _ResumeCommand = new RelayCommand(Resume);
                }
                return _ResumeCommand; }
            set { _ResumeCommand = value; RaisePropertyChanged(); }
        }

        private RelayCommand _SkipWaitingCommand;
        /// <summary>
        /// Get or set SkipWaiting command.
        /// </summary>
        public RelayCommand SkipWaitingCommand
        {
            get 
            {
                if (_SkipWaitingCommand == null)
                {
                    _SkipWaitingCommand = new RelayCommand(SkipWaiting);
                }
                return _SkipWaitingCommand;
            }
            set { _SkipWaitingCommand = value; RaisePropertyChanged(); }
        }

        private RelayCommand _StopWaitingCommand;
        /// <summary>
        /// Get or set StopWaiting command.
        /// </summary>
        public RelayCommand StopWaitingCommand
        {
            get
            {
                if (_StopWaitingCommand == null)
                {
                    _StopWaitingCommand = new RelayCommand(StopWaiting);
                }
                return _StopWaitingCommand;
            }
            set { _StopWaitingCommand = value; RaisePropertyChanged(); }
        }

        private RelayCommand _EmailSetupCommand;

        /// <summary>
        /// Get or set EmailSetupCommand
        /// </summary>
        public RelayCommand EmailSetupCommand
        {
            get 
            {
                if (_EmailSetupCommand == null)
                {
                    _EmailSetupCommand = new RelayCommand(SetupEmail);
                }
                return _EmailSetupCommand; 
            }
            set { _EmailSetupCommand = value; RaisePropertyChanged(); }
        }

        private RelayCommand _SetupCommand;

        /// <summary>
        /// Get or set SetupCommand
        /// </summary>
        public RelayCommand SetupCommand
        {
            get 
            {
                if (_SetupCommand == null)
                {
                    _SetupCommand = new RelayCommand(Setup);
                }
                return _SetupCommand; 
            }
            set { _SetupCommand = value; RaisePropertyChanged(); }
        }


        private RelayCommand _ViewLogCommand;

        /// <summary>
        /// Get or set ViewLogCommand
        /// </summary>
        public RelayCommand ViewLogCommand
        {
            get
            {
                if (_ViewLogCommand == null)
                {
                    _ViewLogCommand = new RelayCommand(Viewlog);
                }
                return _ViewLogCommand;
            }
            set { _ViewLogCommand = value; RaisePropertyChanged(); }
        }

        private RelayCommand _ViewErrorLogCommand;

        /// <summary>
        /// Get or set ViewErrorLogCommand
        /// </summary>
        public RelayCommand ViewErrorLogCommand
        {
            get
            {
                if (_ViewErrorLogCommand == null)
                {
                    _ViewErrorLogCommand = new RelayCommand(ViewErrorLog);
                }
                return _ViewErrorLogCommand;
            }
            set { _ViewErrorLogCommand = value; RaisePropertyChanged(); }
        }


        private RelayCommand _HelpCommand;

        /// <summary>
        /// Get or set HelpCommand
        /// </summary>
        public RelayCommand HelpCommand
        {
            get 
            {
                if (_HelpCommand == null)
                {
                    _HelpCommand = new RelayCommand(Help);
                }
                return _HelpCommand; 
            }
            set { _HelpCommand = value; RaisePropertyChanged(); }
        }
        #endregion

        private ManifestSummary _ManifestSummary;
        /// <summary>
        /// Get or set ManifestSummary
        /// </summary>
        public ManifestSummary ManifestSummary
        {
            get { return _ManifestSummary; }
            set { _ManifestSummary = value; RaisePropertyChanged(); }
        }

        /// <summary>
        /// Tasks of the current manifest. UploadManifestStatusChanged adds to the list, and
        /// UpdateTaskView removes tasks as they complete.
        /// </summary>
        ObservableCollection<TaskViewModel> _TaskStatus;
        /// <summary>
        /// Get or set TaskStatus
        /// </summary>
        public ObservableCollection<TaskViewModel> TaskStatus
        {
            get {
                if (_TaskStatus == null)
                {
                    _TaskStatus = new System.Collections.ObjectModel.ObservableCollection<TaskViewModel>();
                }
                return _TaskStatus; 
            }
            set { _TaskStatus = value; RaisePropertyChanged(); }
        }
        /// <summary>
        /// Set to true once the task list empties or a Complete task arrives; nothing in this class
        /// sets it back to false.
        /// </summary>
        private bool _ShowSummary;
        /// <summary>
        /// Get or set ShowSummary
        /// </summary>
        public bool ShowSummary
        {
            get { return _ShowSummary; }
            set { _ShowSummary = value; RaisePropertyChanged(); }
        }

        /// <summary>
        /// Get or set ShowStart
        /// </summary>
        public bool ShowStart
        {
            get { return _ShowStart; }
            set { _ShowStart = value; RaisePropertyChanged(); }
        }


        private bool _ShowClock;
        /// <summary>
        /// Get or set ShowClock
        /// </summary>
        public bool ShowClock
        {
            get { return _ShowClock; }
            set { _ShowClock = value; RaisePropertyChanged(); }
        }

        private bool _ShowResume;
        /// <summary>
        /// Get or set ShowResume
        /// </summary>
        public bool ShowResume
        {
            get { return _ShowResume; }
            set { _ShowResume = value; RaisePropertyChanged(); }
        }

        private bool _ShowPause;
        /// <summary>
        /// Get or set ShowPause
        /// </summary>
        public bool ShowPause
        {
            get { return _ShowPause; }
            set { _ShowPause = value; RaisePropertyChanged(); }
        }

        private bool _ShowClose;
        /// <summary>
        /// Get or set ShowClose
        /// </summary>
        public bool ShowClose
        {
            get { return _ShowClose; }
            set { _ShowClose = value; RaisePropertyChanged(); }
        }

        private bool _ShowLog;
        /// <summary>
        /// Get or set ShowLog
        /// </summary>
        public bool ShowLog
        {
            get { return _ShowLog; }
            set { _ShowLog = value; RaisePropertyChanged(); }
        }


        /// <summary>
        /// Get or set ShowSetup
        /// </summary>
        public bool ShowSetup
        {
            get { return _ShowSetup; }
            set { _ShowSetup = value; RaisePropertyChanged(); }
        }

        private bool _ShowErrorLog;
        /// <summary>
        /// Get or set ShowErrorLog
        /// </summary>
        public bool ShowErrorLog
        {
            get { return _ShowErrorLog; }
            set { _ShowErrorLog = value; RaisePropertyChanged(); }
        }
        #region Policy sequence

        /// <summary>
        /// Receives the same collection object carried by each manifest update.
        /// </summary>
        private ObservableCollection<SummaryReport> _Summaries;
        /// <summary>
        /// Get or set the summarues.
        /// </summary>
        public ObservableCollection<SummaryReport> Summaries
        {
            get { return _Summaries; }
            set { _Summaries = value; RaisePropertyChanged(); }
        }

        #endregion



        /// <summary>
        /// Null until the first tile update below 100 percent, and replaced on every such update.
        /// </summary>
        private TileStatusViewModel _TileStatus;
        /// <summary>
        /// Get or set TileStatus
        /// </summary>
        public TileStatusViewModel TileStatus
        {
            get { return _TileStatus; }
            set { _TileStatus = value; RaisePropertyChanged(); }
        }
        
        #endregion
    }
}
