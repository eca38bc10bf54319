using System;
using System.Workflow.Runtime.Hosting;
using System.Workflow.Runtime;
using System.Threading;
using Fensanix.Foundation.Threading;
using System.Collections.Generic;
using Fensanix.Foundation.Diagnostics;

namespace Fensanix.Foundation.Wwf.Runtime.Hosting
{
    /// <summary>
    /// A concurrent workflow schedule service using STAThreads
    /// </summary>
    public class STAThreadWorkflowSchedulerService : WorkflowSchedulerService
    {
        private static readonly ILog s_log = LogProvider.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Defines a class which contains all neccessary information, 
        /// that the timer shouldn't be loose
        /// </summary>
        private class TimerInformation
        {
            /// <summary>
            /// Gets or sets the call back.
            /// </summary>
            /// <value>The call back.</value>
            public WaitCallback CallBack
            {
                get
                {
                    return m_callback;
                }
                set
                {
                    m_callback = value;
                }
            }
            /// <summary>
            /// Gets or sets the workflow instance id.
            /// </summary>
            /// <value>The workflow instance id.</value>
            public Guid WorkflowInstanceId
            {
                get
                {
                    return m_workflowInstanceId;
                }
                set
                {
                    m_workflowInstanceId = value;
                }
            }
            /// <summary>
            /// Gets or sets the date when.
            /// </summary>
            /// <value>The date when.</value>
            public DateTime WhenUtc
            {
                get
                {
                    return m_when;
                }
                set
                {
                    m_when = value;
                }
            }
            /// <summary>
            /// Gets or sets the timer id.
            /// </summary>
            /// <value>The timer id.</value>
            public Guid TimerId
            {
                get
                {
                    return m_timerId;
                }
                set
                {
                    m_timerId = value;
                }
            }
            /// <summary>
            /// Private internal members
            /// </summary>
            private WaitCallback m_callback;
            private Guid m_workflowInstanceId;
            private DateTime m_when;
            private Guid m_timerId;
        }
        /// <summary>
        /// Private internal members
        /// </summary>
        private STAThreadPool m_threadPool;
        /// <summary>
        /// Holds all currently "active" WorkflowTimer and a refernce to just "disabling" it
        /// </summary>
        private Dictionary<Guid, Timer> m_timers;
        /// <summary>
        /// The longest due time a Timer takes (4294967294 ms, about 49.7 days)
        /// </summary>
        private static readonly TimeSpan s_maxTimerDueTime = TimeSpan.FromMilliseconds(4294967294);

        #region Public methods
        /// <summary>
        /// Creates a new instancen
        /// </summary>
        public STAThreadWorkflowSchedulerService()
            : base()
        {
            // Keyed by the timer id the runtime passes to Schedule, which is the same id Cancel
            // later receives.
            m_timers = new Dictionary<Guid, Timer>();
            // Workflow callbacks run on this pool's STA threads. The pool is started in Start and
            // stopped in Stop.
            m_threadPool = new STAThreadPool(5, 100, "STAThreadWorkflowSchedulerService");
        }
        #endregion


        /// <summary>
        /// Called upon cancelling a timer.
        /// </summary>
        protected override void Cancel(Guid timerId)
        {
            s_log.DebugFormat("Canceling timer with id '{0}'", timerId);
            // Cancelling an unknown or already-fired timer does nothing, since RemoveTimer ignores
            // missing ids.
            RemoveTimer(timerId);
        }
        /// <summary>
        /// Called upon schedueling a new callback for the specific workflow instance id.
        /// </summary>
        protected override void Schedule(WaitCallback callback, Guid workflowInstanceId)
        {
            Validate.IsNotNull(callback, "WaitCallback");
            Validate.IsNotEmpty(workflowInstanceId, "WorkflowInstanceId");

            s_log.DebugFormat("Schedule callback for workflow '{0}'", workflowInstanceId);
            m_threadPool.PostRequest(callback, workflowInstanceId);
        }
        /// <summary>
        /// Called upon schedueling a new callback for the specific workflow instance id and
        /// requesting:
        /// - A workflow timer id (This timerId is used for the cancel call)
        /// - When this callback should be called
        /// </summary>
        protected override void Schedule(WaitCallback callback, Guid workflowInstanceId, DateTime whenUtc, Guid timerId)
        {
            Validate.IsNotNull(callback, "WaitCallback");
            Validate.IsNotEmpty(workflowInstanceId, "WorkflowInstanceId");

            s_log.DebugFormat("Schedule callback for workflow '{0}' to be executed on '{1}' with timerId '{2}'"
                , workflowInstanceId, whenUtc, timerId);
            TimerCallback timerCallback = new TimerCallback(OnTimerCallback);
            // whenUtc is in UTC, so the delay is measured against UtcNow. Local time would shift
            // every timer by the UTC offset.
            TimeSpan timerAwake = whenUtc.Subtract(System.DateTime.UtcNow);
            
            // The date has to be after now, otherwise take the simple schedule
            if (timerAwake.Ticks > 0)
            {
                // The due time is in the future, so a one-shot timer carries everything needed to
                // post the callback when it fires.
                TimerInformation timerInformation = new TimerInformation();
                timerInformation.CallBack = callback;
                timerInformation.TimerId = timerId;
                timerInformation.WhenUtc = whenUtc;
                timerInformation.WorkflowInstanceId = workflowInstanceId;
                
                s_log.DebugFormat("Create timer for timerId '{0}' and workflow '{1}' to be fired on '{2}' for the " +
                    "scheduled callback."
                    , timerId, workflowInstanceId, whenUtc);

                // An infinite period makes the timer fire once. A due time above
                // the longest a Timer takes is waited for in steps: OnTimerCallback waits again
                // until WhenUtc.
                // The timer is created and added under the lock, so a timer that fires at once
                // finds its entry in RemoveTimer.
                lock (this.m_timers)
                {
                    Timer workflowTimer = new Timer(timerCallback, timerInformation, timerAwake < s_maxTimerDueTime ?
                        timerAwake : s_maxTimerDueTime, Timeout.InfiniteTimeSpan);

                    // Dictionary.Add throws if the same timerId is scheduled again while its first
                    // timer is still held.
                    m_timers.Add(timerId, workflowTimer); //The timer has to be in the List otherwise it's deleted by the garbage collection at the end of the method                
                }
            }
            else
            {
                // The timer is already expired, so immediately execute the callback
                s_log.InfoFormat("The timer with ID '{0}' is already expired for workflow '{1}'"
                    , timerId, workflowInstanceId);
                // A due time of now or earlier runs the callback right away. No timer is kept, so
                // a later Cancel for this id finds nothing.
                this.Schedule(callback, workflowInstanceId);
            }
        }
        /// <summary>
        /// Called upon starting the scheduler service.
        /// </summary>
        protected override void Start()
        {
            // The pool is started before the base service here, and Stop likewise stops the pool
            // before the base.
            m_threadPool.Start();
            base.Start();
        }
        /// <summary>
        /// Called upon stopping the scheduler service.
        /// </summary>
        protected override void Stop()
        {
            m_threadPool.Stop();

            // Timers are disposed and cleared under the same lock RemoveTimer uses, so a
            // concurrent Cancel never sees a half-cleared dictionary.
            lock (this.m_timers)
            {
                foreach (Timer timer in this.m_timers.Values)
                {
                    timer.Dispose();
                } 

                this.m_timers.Clear();
            }
            
            base.Stop();
        }
        /// <summary>
        /// Callback which is fired by a timer
        /// </summary>
        /// <param name="stateInfo"></param>
        private void OnTimerCallback(Object stateInfo)
        {
            // The state is the TimerInformation passed when the timer was created. Any other state
            // is only logged, and no callback is posted.
            TimerInformation timerInformation = stateInfo as TimerInformation;
           // The state info has to be of the type TimerInformation
            if (timerInformation == null)
            {
                s_log.ErrorFormat("Call of function OnTimerCallback but the argument is not of type '{0}'. " +
                    "It is of type '{1}'", typeof(TimerInformation), 
                        stateInfo == null ? null : stateInfo.GetType());
            }
            else
            {
                // Checked first so the message is only built when debug logging is on.
                if (s_log.IsDebugEnabled)
                {
                    s_log.DebugFormat("Received timer callback to execute the callback for workflow '{0}' and " +
                        "timerId '{1}' on '{2}'",
                        timerInformation.WorkflowInstanceId, timerInformation.TimerId, timerInformation.WhenUtc);
                }
                // A timer that fired before WhenUtc, because its due time was longer than a Timer
                // takes, waits again unless it was cancelled meanwhile.
                TimeSpan timerAwake = timerInformation.WhenUtc.Subtract(System.DateTime.UtcNow);
                if (timerAwake.Ticks > 0)
                {
                    lock (this.m_timers)
                    {
                        Timer workflowTimer;
                        if (this.m_timers.TryGetValue(timerInformation.TimerId, out workflowTimer))
                            workflowTimer.Change(timerAwake < s_maxTimerDueTime ? timerAwake : s_maxTimerDueTime, Timeout.InfiniteTimeSpan);
                    }
                    return;
                }
                // A fired timer is one-shot, so its entry is removed after posting to drop the
                // reference and dispose the Timer.
                this.Schedule(timerInformation.CallBack, timerInformation.WorkflowInstanceId);
                RemoveTimer(timerInformation.TimerId);
            }
        }
        /// <summary>
        /// Removes a timer from an internal list (which is hold alive)
        /// </summary>
        /// <param name="timerId"></param>
        private void RemoveTimer(Guid timerId)
        {
            // Disposes and removes under the lock. A missing id, after firing, Cancel or Stop,
            // does nothing.
            lock (this.m_timers)
            {
                Timer workflowTimer;
                if (this.m_timers.TryGetValue(timerId, out workflowTimer))
                {
                    s_log.DebugFormat("Remove timer with id '{0}' from the Timer collection.", timerId);
                    workflowTimer.Dispose();
                    // Remove the timer from the internal timer list -> makes them disposable
                    this.m_timers.Remove(timerId);
                }
            }
        }
    }
}
