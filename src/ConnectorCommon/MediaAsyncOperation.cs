using System;
using System.Threading;


namespace Obvivia.ConnectorCommon
{
    /// <summary>
    /// Base for one unit of background work with a thread-safe state machine: NotStarted to
    /// Running, then to Complete, Aborted or Canceled. Only the first transition out of Running
    /// takes effect.
    /// </summary>
    public abstract class MediaAsyncOperation
    {
        #region Lifetime & Properties

        public enum State
        {
            NotStarted,
            Running,
            Complete,
            Aborted,
            Canceled
        }

        private string sTitle = string.Empty;
        private State nState = State.NotStarted;
        private float nPercent = 0;
        private object objLock = new object();  // To protect threaded state and signaling
        private bool bCancelRequested = false;
        private Exception exError = null;
        private System.Threading.Thread objThread;
        private EventHandler changedHandler;
        /// <summary>
        /// The accessors are Synchronized so handlers can be added or removed while the worker
        /// thread raises the event.
        /// </summary>
        public event EventHandler Changed
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                changedHandler += value;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                changedHandler -= value;
            }
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void DoOperation()
        {
            // Subclass does the work here
        }

        /// <summary>
        /// Raised on the calling thread, often the worker, so UI subscribers must marshal to the UI
        /// thread. Handler exceptions are swallowed so they cannot abort the operation.
        /// </summary>
        protected void SignalChanged()
        {
            try
            {
                if (changedHandler != null)
                {
                    changedHandler(this, EventArgs.Empty);
                }
            }
            catch
            {
            }
        }

        public State CurrentState
        {
            get
            {
                return nState;
            }
        }

        #endregion
        #region Start + Thread

        // Must be called from UI thread
        public void Start()
        {
            // A second Start throws, so each instance runs exactly once.
            lock (objLock)
            {
                // Switch to running state
                if (nState != State.NotStarted)
                {
                    throw new Exception("Bad state");
                }
                nState = State.Running;
            }

            try
            {
                // Give implementers a chance to do something on the UI thread
                OnStart();

                ThreadStart dlg = new ThreadStart(MainThread);
                objThread = new Thread(dlg);
                objThread.Name = "ShutterflyUpload";
                // Below-normal priority keeps the UI responsive while several uploads run at the
                // same time.
                objThread.Priority = ThreadPriority.BelowNormal;
                objThread.Start();
            }
            catch (Exception ex)
            {
                this.Abort(ex);
                KillThread();
            }
            

        }

        /// <summary>
        /// Waits up to 100000 ms (100 seconds) for the worker, then aborts it. Called on the worker
        /// thread itself through Abort, it returns at once.
        /// </summary>
        private void KillThread()
        {
            // Release our reference to the thread
            try
            {
                Thread tmp = objThread;
                if ((tmp == null) || (tmp == Thread.CurrentThread))
                {
                    return;
                }

                // Terminate the thread if it doesn't exit on its own.
                if (!tmp.Join(100000))
                {
                    tmp.Abort();
                }
            }
            catch
            {
                objThread = null;
            }


        }

        /// <summary>
        /// Work runs on a dedicated thread; any exception turns into Aborted with the error kept,
        /// instead of crashing the process.
        /// </summary>
        private void MainThread()
        {
            try
            {
                DoOperation();
                this.Complete();

                // Helps safe shutdown since this isn't a ThreadPool thread
                objThread = null;
            }
            catch (Exception ex)
            {
                this.Abort(ex);
            }
        }

        #endregion
        #region Completion

        // Try to stop or attempt to cancel the upload
        public virtual void Abort(Exception ex)
        {
            lock (objLock)
            {
                // Only a running operation can abort, so a late error after Complete or Cancel is
                // ignored.
                if (nState == State.Running)
                {
                    exError = ex;
                    nState = State.Aborted;
                    SignalChanged();
                }
            }

            // Let the thread finish naturally
            // To protect shutdown if the object is released.
            KillThread();
        }

        // Called by worker thread to indicate 100% complete
        public virtual void Complete()
        {
            lock (objLock)
            {
                if (nState == State.Running)
                {
                    nState = State.Complete;
                    SignalChanged();
                }
            }
        }

        #endregion
        #region User Abort and Progress

        // Requests that the upload operation be rolled back
        public virtual void Cancel()
        {
            lock (objLock)
            {
                // Cancel wins even before Start; the worker sees the flag through CancelRequested
                // and must stop on its own.
                if ((nState == State.NotStarted) || (nState == State.Running))
                {
                    bCancelRequested = true;
                    nState = State.Canceled;
                    SignalChanged();
                }
            }
        }

        // To be checked periodically in async upload thread
        public bool CancelRequested
        {
            get
            {
                return bCancelRequested;
            }
            set
            {
                bCancelRequested = value;
            }
        }

        // May be inaccurate at first if compression occurs during upload.
        public float Percent
        {
            get
            {
                return nPercent;
            }
            // Clamped to 0..1; for example 1.3 is stored as 1 and -0.2 as 0.
            set
            {
                if (value < 0)
                {
                    value = 0;
                }

                if (value > 1)
                {
                    value = 1;
                }
                nPercent = value;
                SignalChanged();
            }
        }

        // For the UI.
        public string Title
        {
            get
            {
                return sTitle;
            }
            set
            {
                sTitle = value;
                SignalChanged();
            }
        }


        #endregion
    }
}
