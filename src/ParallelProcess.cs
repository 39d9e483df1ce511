using System;
using System.Linq;
using System.Threading;

namespace PublishingManager5
{
    // Process Status structure
    public struct ParallelProcessStatus
    {
        /// <summary>
        /// This is a value type, so the process Status property hands out a copy. Changing that
        /// copy does not change the process.
        /// </summary>
        private ParallelProcessState _State;
        private string _Description;
        private string _ErrorMessage;
        private ParallelProcessMethod _ProcessMethod;
        private ParallelProcessMethod _CallbackMethod;
        private int _PercentCompleted;
        private bool _HasError;
        private int _ErrorCode;
        private int _WaitingTime;

        public ParallelProcessMethod CallbackMethod
        {
            get { return _CallbackMethod; }
            internal set { _CallbackMethod = value; }
        }

        public ParallelProcessMethod ProcessMethod
        {
            get { return _ProcessMethod; }
            internal set { _ProcessMethod = value; }
        }

        /// <summary>
        /// Reading State on the process's own field stores Failed into it. On a copy, only that
        /// copy changes.
        /// </summary>
        public ParallelProcessState State
        {
            get
            {
                // A process that has a run error is failed unless it is waiting
                if (HasError)
                {
                    if (_State == ParallelProcessState.Wait)
                        return _State;
                    _State = ParallelProcessState.Failed;
                    return _State;
                }
                else
                    return _State;
            }
            set { _State = value; }
        }

        public int PercentCompleted
        {
            get { return _PercentCompleted; }
            internal set { _PercentCompleted = value; }
        }

        /// <summary>
        /// Canceling already counts as terminated. A second Cancel returns early, and
        /// ProcessRunning is false while cancellation is pending.
        /// </summary>
        public bool ProcessTerminated
        {
            get
            {
                switch (State)
                {
                    case ParallelProcessState.Canceling:
                    case ParallelProcessState.Cancelled:
                    case ParallelProcessState.Failed:
                    case ParallelProcessState.Completed:
                        return true;

                    default:
                        return false;
                }
            } // get
        } // ProcessTerminated

        /// <summary>
        /// True for any state other than Idle, Wait or the terminated ones, such as Running,
        /// Pausing or Paused.
        /// </summary>
        public bool ProcessRunning
        {
            get
            {
                return (State != ParallelProcessState.Idle) && (State != ParallelProcessState.Wait) && (!ProcessTerminated);
            }
        }

        public string Description
        {
            get
            {
                // Without a set description, one is built from the state and both methods.
                if (_Description == null)
                    return State.ToString() + " Executing " + ProcessMethod.ToString() + " Callback " + CallbackMethod.ToString();
                else
                    return _Description;
            }
            internal set { _Description = value; }
        }

        public bool HasError
        {
            get { return _HasError; }
            internal set { _HasError = value; }
        }

        public int ErrorCode
        {
            get { return _ErrorCode; }
            internal set { _ErrorCode = value; }
        }

        public int WaitingTime
        {
            get { return _WaitingTime; }
            internal set { _WaitingTime = value; }
        }

        public string ErrorMessage
        {
            get
            {
                // Returns empty whenever HasError is false, even if a message was stored.
                if (!HasError)
                    return "";

                if (_ErrorMessage == null)
                    return "Process Failed";
                else
                    return _ErrorMessage;
            }
            internal set { _ErrorMessage = value; }
        }

    } // struct
    // Parallel Callback class
    public class ParallelCallback<TParameter> where TParameter : struct
    {
        private ParallelProcess _Process;
        private Action<TParameter> _Callback;

        /// <summary>
        /// Process to which this ParallelCallback is attached. It is internally set by Parallel process
        /// </summary>
        internal ParallelProcess Process
        {
            get
            {
                // Set only by the StatusCallback or ExtraCallback getters, so a callback created
                // any other way throws here.
                if (_Process == null)
                    throw new NullReferenceException("ParallelCallback is not associated with a process");
                return _Process;
            }
            set { _Process = value; }
        }

        /// <summary>
        /// Sets the external callback delegate.
        /// </summary>
        /// <param name="callback">Callback method</param>
        public void SetCallback(Action<TParameter> callback)
        {
            // Throws InvalidOperationException while the process runs, except in Wait.
            Process.VerifyNotRunning();
            _Callback = callback;
        }

        /// <summary>
        /// Invokes the callback delegate.
        /// </summary>
        /// <param name="parameter"> structure containing the information to send the client</param>
        public void PostCallback(TParameter parameter)
        {
            PostCallback(parameter, true);
        }

        internal void PostCallback(TParameter parameter, bool pauseCheck)
        {
            // The delegate is copied to a local so a client unhooking it after the null check
            // cannot cause a null call.
            Action<TParameter> callbackDelegate = _Callback;
            if (callbackDelegate != null)
            {
                // Without a parent context the callback runs inline on the worker. Otherwise it is
                // posted to the captured context, e.g. the WPF UI thread, without waiting for it.
                if (Process.IsSynchronous)
                {
                    // We use synchronous callback for regular .NET processes that do not have a synchronization context
                    callbackDelegate(parameter);
                }
                else
                {
                    Process._ParentContext.Post(AsynchronousCallback, parameter);
                }
            }
            // If we detect thepause signal and it works, the 
            // PauseIfRequested already calls the status callback so we don't need to call it here again
            if (!Process.CheckCancelSignal())
            {
                // The pause check runs only if no cancel was taken. Status callbacks pass false so
                // posting a status never re-enters the pause wait.
                if (pauseCheck)
                    Process.CheckPauseSignal();
            }
        }
        private void AsynchronousCallback(object parameter)
        {
            // temp delegate is used to detect a race condition where
            // the client attempts to unhook the delegate after our null check
            Action<TParameter> callbackDelegate = _Callback;
            if (callbackDelegate != null)
                callbackDelegate((TParameter)parameter);
        }
    } // class

    public abstract class ParallelProcess
    {
        /// <summary>
        /// Starts signalled, which means not paused. Pause resets it and Resume sets it.
        /// </summary>
        private System.Threading.ManualResetEvent _PauseSignal = new System.Threading.ManualResetEvent(true);
        private ParallelCallback<ParallelProcessStatus> _StatusCallback;
        private ParallelProcessStatus _Status;
        private bool _ReportProgress;
        /// <summary>
        /// True from Run until RunCompleted, also while a cancelled worker still executes.
        /// </summary>
        private bool _Executing;

        #region private vars
        private SynchronizationContext _parentContext;
        #endregion

        /// <summary> Delegate that encapsulates the call to InternalRun </summary>
        private delegate void RunProcess();

        #region protected methods

        private ParallelProcessMethod _runMethod;


        /// <summary>
        /// refects the call to the actual process Run
        /// </summary>
        protected abstract void InternalRun();
        #endregion

        #region internal properties

        internal SynchronizationContext _ParentContext
        {
            get { return _parentContext; }
            private set { _parentContext = value; }
        }

        internal bool IsSynchronous
        {
            // True when Run found no SynchronizationContext, or after RunSynchronous cleared it.
            // Pause and cancel are then ignored.
            get { return (_ParentContext == null); }
        }

        #endregion

        #region public progress control methods
        /// <summary>
        /// Cancels the process if it is not terminated
        /// </summary>
        public void Cancel()
        {
            // Cancel only marks Canceling and wakes a paused worker. The worker reaches
            // Cancelled at its next callback's cancel check or in RunCompleted.
            lock (this)
            {
                if (_Status.ProcessTerminated)
                    return;
                _Status.State = ParallelProcessState.Canceling;
                _PauseSignal.Set();
            }
            DoStatusCallback();
        }

        /// <summary>
        /// Verifies if the cancel signal has been posted and in that case cancels the
        /// process.
        /// </summary>
        /// <returns> true if a cancel signal has been issued and the operation failed</returns>
        internal bool CheckCancelSignal()
        {
            lock (this)
            {
                if (IsSynchronous)
                {
                    // Synchronous processes cannot be canceled
                    return false;
                }
                if (_Status.State != ParallelProcessState.Canceling)
                    return false;

                _Status.State = ParallelProcessState.Cancelled;
                DoInternalStatusCallback(false);
                return true;
            }
        }

        /// <summary>
        /// True if the process has been terminated because of completion, error or user cancelation
        /// </summary>
        protected bool ProcessTerminated
        {
            get
            {
                lock (this)
                {
                    return _Status.ProcessTerminated;
                }
            }
        }

        /// <summary>
        /// Moves the state to paused if necessary and blocks the calling thread
        /// if the operation is paused. Also, it moves the state back to
        /// executing after the process has been resumed
        /// </summary>
        /// <returns> true if the operation was paused</returns>
        internal bool CheckPauseSignal()
        {
            lock (this)
            {
                if (IsSynchronous)
                {
                    // Synchronous processes cannot be paused
                    return false;
                }
                // Check if signal was set meanwhile
                if (_PauseSignal.WaitOne(0, false))
                    return false;
                // Only Pause moves the state to Pausing. A reset signal in any other state does
                // not block.
                if (_Status.State != ParallelProcessState.Pausing)
                    return false;
                // The lock is released before the blocking wait so Resume or Cancel can take it
                // and set the signal.
                _Status.State = ParallelProcessState.Paused;
            }

            // Update the status
            DoInternalStatusCallback(false);

            // Block the thread
            _PauseSignal.WaitOne();

            // Now check internal state
            lock (this)
            {
                // If Cancel changed the state during the pause, it is kept rather than overwritten
                // with Running.
                if (_Status.State != ParallelProcessState.Paused)
                    return true;
                _Status.State = ParallelProcessState.Running;
            }

            // Update the status
            DoInternalStatusCallback(false);
            return true;
        }

        /// <summary>
        /// Pauses the process if supported and the state is ParallelProcessState.Running
        /// </summary>
        public void Pause()
        {
            // A synchronous process cannot be paused
            lock (this)
            {
                if (IsSynchronous)
                    return;
                // Pause is accepted only from Running. The worker blocks at its next status or
                // callback check, not at once.
                if (_Status.State != ParallelProcessState.Running)
                    return;
                _Status.State = ParallelProcessState.Pausing;
                _PauseSignal.Reset();
            }
            // Update the status
            DoInternalStatusCallback(false);
        }

        /// <summary>Resumes a previously paused operation</summary>
        public void Resume()
        {
            lock (this)
            {
                if (IsSynchronous)
                    return;
                // If Resume comes before the worker reaches its pause check, the set signal makes
                // that check return false and no pause happens, so Pausing goes back to Running.
                if (_Status.State == ParallelProcessState.Pausing)
                    _Status.State = ParallelProcessState.Running;
                _PauseSignal.Set();
            }
        }
        #endregion

        #region Callback control
        /// <summary>The StatusCallback exposes the callback delegate where the user is informed of the progress of the function. </summary>
        /// <remarks>The ParallelCallback returned is needed to specify the delegate. Callback is dynamic</remarks>
        public ParallelCallback<ParallelProcessStatus> StatusCallback
        {
            get
            {
                // Created lazily and attached to this process so its Process getter does not
                // throw.
                if (_StatusCallback == null)
                {
                    _StatusCallback = new ParallelCallback<ParallelProcessStatus>();
                    _StatusCallback.Process = this;
                }
                return _StatusCallback;
            }
        }

        /// <summary>Convenience method to call the status delegate with numerator of overall</summary>
        public void DoProgressCallback(
            decimal numerator,
            decimal denominator)
        {
            decimal percentCompleted;

            // A zero or negative denominator reports 0. The value is not clamped: 5 of 4 reports
            // 125.
            if (denominator <= 0)
            {
                percentCompleted = 0;
            }

            else
            {
                percentCompleted = (numerator / denominator) * 100;
            }

            // Convert.ToInt32 rounds to nearest with ties to even: 1/3 gives 33, and 2.5 gives 2.
            DoProgressCallback(Convert.ToInt32(percentCompleted));
        }

        /// <summary>Convenience method to call the status delegate with percentComplete</summary>
        public void DoProgressCallback(int percentComplete)
        {
            lock (this)
            {
                // Update progress in the status structure
                _Status.PercentCompleted = percentComplete;
            }
            // This may block the calling worker when a pause is pending.
            DoStatusCallback();
        }


        /// <summary>Convenience method to call the status delegate with the current status</summary>
        public void DoStatusCallback()
        {
            // The call to CheckPauseSignal already calls DoInternalStatusCallback() if pause succeeds
            if (!CheckPauseSignal())
                DoInternalStatusCallback(false);
        }
        /// <summary>Actually makes the status callback only when reportProgress was set to true</summary>
        /// <param name="completed">
        /// Forces to perform this last callback, because the client
        /// needs to be informed of the final result</param>
        private void DoInternalStatusCallback(bool completed)
        {
            // A final callback skips the terminated and ReportProgress checks so the client always
            // learns the end result.
            if (!completed)
            {
                if (ProcessTerminated)
                    return;
                if (!ReportProgress)
                    return;
            }
            // Status is a locked snapshot. The false flag keeps the status post from re-entering
            // the pause check.
            StatusCallback.PostCallback(Status, false);
        }
        /// <summary> Returns the current status information of the process </summary>
        public ParallelProcessStatus Status
        {
            get
            {
                lock (this)
                {
                    return _Status;
                }
            }
        }

        /// <summary>
        /// Gets or sets the current status description. This value should be set after the Run() method has been called
        /// and should be accesed from the callback.
        /// </summary>
        public string StatusDescription
        {
            get
            {
                lock (this)
                {
                    return _Status.Description;
                }
            }
            set
            {
                lock (this)
                {
                    _Status.Description = value;
                }
            }
        }

        /// <summary>
        /// Gets /sets the actual process method being used.
        /// This property should be accesed after the Run() method has been called.
        /// </summary>
        public ParallelProcessMethod ProcessMethod
        {
            get
            {
                return Status.ProcessMethod;
            }
            internal set
            {
                lock (this)
                {
                    _Status.ProcessMethod = value;
                }
            }
        }

        /// <summary>
        /// Gets /sets the method to be used to run the process. Default runs as WorkerThread.
        /// This property should be accesed before the Run() method has been called
        /// i.e. from within the callback, or before calling Run().
        /// </summary>
        public ParallelProcessMethod RunMethod
        {
            get { return _runMethod; }
            set { _runMethod = value; }
        }

        /// <summary>Set to true if we need to be informed of progress.</summary>
        public bool ReportProgress
        {
            get
            {
                lock (this)
                {
                    return _ReportProgress;
                }
            }
            set
            {
                lock (this)
                {
                    _ReportProgress = value;
                }
            }
        }

        private void RunProtected()
        {
            try
            {
                // An exception becomes the error result, so State reads Failed. It is also written
                // to both logs while the lock is held.
                InternalRun();
            }
            catch (Exception exc)
            {
                // Exceptions need to be passed as an error result
                lock (this)
                {
                    _Status.ErrorMessage = exc.Message;
                    _Status.HasError = true;
                    Tool.LogTool.WriteException(exc);
                }
            }
        }

        private void PrepareForRun(ParallelProcessMethod method)
        {
            VerifyNotRunning();


            // Captured on the thread calling Run. On the WPF UI thread this is its dispatcher
            // context, and all callbacks are posted back to it.
            _ParentContext = SynchronizationContext.Current;
            if (_ParentContext == null)
            {
                // Parent thread with no synchronization context, must run synchronously
                method = ParallelProcessMethod.Synchronous;
            }
            else if (method == ParallelProcessMethod.Default)
            {
                // Default option is WorkerThread
                method = ParallelProcessMethod.WorkerThread;
            }

            // prelare the statuc structure for the run
            ParallelProcessStatus status = new ParallelProcessStatus();
            status.ProcessMethod = method;
            status.CallbackMethod = ParallelProcessMethod.Default;
            // The fresh structure clears any earlier error, percent and description. Running is
            // set before work starts so a second Run is rejected.
            status.State = ParallelProcessState.Running;

            lock (this)
            {
                if (_Executing)
                    throw new InvalidOperationException("Cannot perform operation while process is running");
                _Executing = true;
                _Status = status;
            }
        }

        internal void VerifyNotRunning()
        {
            // Wait counts as not running, so a waiting process can be run again or get a new
            // callback.
            if (Status.ProcessRunning && Status.State != ParallelProcessState.Wait)
                throw new InvalidOperationException("Cannot perform operation while process is running");
        }

        /// <summary>
        /// Runs the process with the method set in RunMethod. Any callback delegate set before the run is used.
        /// </summary>
        public void Run()
        {
            PrepareForRun(RunMethod);

            // Better do all this work with a local copy. The status uses a lock and no other thread should
            // be changing the process status. Whatever else the process does should consider that the Status.ProcessMethod
            // does not change once the run has begun
            ParallelProcessStatus status = Status;

            switch (status.ProcessMethod)
            {
                case ParallelProcessMethod.Asynchronous:
                    RunAsynchronous();
                    break;

                case ParallelProcessMethod.WorkerThread:
                    RunWorkerThread();
                    break;

                default:
                // Default never gets here, because PrepareForRun maps it to WorkerThread or
                // Synchronous. Any other value runs synchronously.
                case ParallelProcessMethod.Synchronous:
                    RunSynchronous();
                    break;

            }
        }

        /// <summary>
        /// Run process in a particular method with a callback template
        /// </summary>
        /// <param name="statusCallback"> External callback </param>
        /// <param name="reportProgress"> true if the callback is expected to  be called with Progress updates </param>
        public void Run(Action<ParallelProcessStatus> statusCallback, bool reportProgress)
        {
            StatusCallback.SetCallback(statusCallback);
            // Must be set before Run, because status callbacks check it once the process runs.
            _ReportProgress = reportProgress;
            Run();
        }

        private void RunAsynchronous()
        {
            // BeginInvoke runs RunProtected on a thread-pool thread, and RunCompleted then runs on
            // that same thread.
            RunProcess runDelegate = RunProtected;

            // start the async operation
            runDelegate.BeginInvoke(this.RunAsynchronousEnd, runDelegate);
        }

        private void RunAsynchronousEnd(IAsyncResult result)
        {
            ((RunProcess)result.AsyncState).EndInvoke(result);
            RunCompleted();
        }
        private void RunSynchronous()
        {
            // Clearing the context makes callbacks run inline and disables pause and cancel for
            // this run.
            _ParentContext = null;
            try
            {
                InternalRun();
            }
            catch (Exception exc)
            {
                // The exception is logged. Its message applies only if InternalRun did not already
                // report an error.
                Tool.LogTool.WriteException(exc);
                if (!Status.HasError)
                    ReportError(exc.Message, -1);
            }
            RunCompleted();
        }

        private void RunWorkerThread()
        {
            // WorkerThread currently uses the same thread-pool path as Asynchronous.
            RunAsynchronous();
        }
        /// <summary>
        /// The State then reads Failed unless it is Wait. The error shows at the final callback.
        /// </summary>
        public void ReportError(string errorMessage, int ErrorCode)
        {
            lock (this)
            {
                _Status.HasError = true;
                _Status.ErrorCode = ErrorCode;
                _Status.ErrorMessage = errorMessage;
            }
            // No need for a status update since this method is called from Internal_Run() and it is enough for external clients
            // to know that the process has an error at the end of the Run()
        }

        public void SetWaitingTime(int waintingTime)
        {
            lock (this)
            {
                _Status.WaitingTime = waintingTime;
            }
        }

        /// <summary>
        /// Changes the state, for example to Wait or Failed.
        /// </summary>
        /// <param name="state"> New Status</param>
        public void UpdateStatus(ParallelProcessState state)
        {
            // Used to move the process to Wait or Failed from outside. A terminated or Wait state
            // posts nothing.
            lock (this)
            {
                _Status.State = state;
            }
            DoInternalStatusCallback(false);
        }

        private void RunCompleted()
        {
            lock (this)
            {
                _Executing = false;
                switch (_Status.State)
                {
                    // Wait ends the run without a final callback and leaves the process able to
                    // run again.
                    case ParallelProcessState.Wait:
                        _Status.State = ParallelProcessState.Wait;
                        return;
                    case ParallelProcessState.Canceling:
                        _Status.State = ParallelProcessState.Cancelled;
                        break;

                    default:
                        // Running, Pausing or Paused become Completed at 100%. Failed and
                        // Cancelled keep their state.
                        if (_Status.ProcessRunning)
                        {
                            _Status.State = ParallelProcessState.Completed;
                            _Status.PercentCompleted = 100;
                        }
                        break;
                }
            } // lock

            DoInternalStatusCallback(true);
        }
        #endregion
    } // class
    // wrapper class to abstract-away the extra parameter (it becomes Nil)
    public abstract class ParallelProcess<TParameter> : ParallelProcess
        where TParameter : struct
    {
        /// <summary>
        /// Created lazily and attached to this process, like StatusCallback.
        /// </summary>
        private ParallelCallback<TParameter> _ExtraCallback;

        /// <summary>The ExtraCallback exposes the callback delegate where the user is informed of the progress of the function. </summary>
        /// <remarks>
        ///     The ParallelCallback returned is needed to specify the delegate. <br/>
        ///     This parameter is used when there is a more specific parameter packet different from <see cref="ParallelProcessStatus" />
        /// </remarks> 
        public ParallelCallback<TParameter> ExtraCallback
        {
            get
            {
                if (_ExtraCallback == null)
                {
                    _ExtraCallback = new ParallelCallback<TParameter>();
                    _ExtraCallback.Process = this;
                }
                return _ExtraCallback;
            }
        }
    } // class
}
