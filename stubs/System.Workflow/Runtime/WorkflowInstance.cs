// Stand-in for Windows Workflow Foundation 3 (System.Workflow.Runtime): a workflow instance and
// the executor that runs its activities.
using System.Collections.Generic;
using System.Workflow.Activities;
using System.Workflow.ComponentModel;
using System.Workflow.Runtime.Hosting;

namespace System.Workflow.Runtime
{
    /// <summary>
    /// Runs the work items of one workflow, a batch at a time, through the runtime's scheduler.
    /// An exception in an activity's code faults that activity and ends the instance as
    /// terminated.
    /// </summary>
    public sealed class WorkflowInstance
    {
        private readonly WorkflowRuntime m_runtime;
        private readonly Activity m_root;
        private readonly Guid m_instanceId = Guid.NewGuid();
        private readonly Queue<Action> m_work = new Queue<Action>();
        private readonly object m_batchLock = new object();
        private readonly Dictionary<string, Queue<EventArgs>> m_events = new Dictionary<string, Queue<EventArgs>>();
        private readonly Dictionary<string, HandleExternalEventActivity> m_waiters = new Dictionary<string, HandleExternalEventActivity>();
        internal readonly Dictionary<Activity, ActivityExecutionContext> Contexts = new Dictionary<Activity, ActivityExecutionContext>();
        private Exception m_exception;
        private bool m_ended;

        internal WorkflowInstance(WorkflowRuntime runtime, Activity root)
        {
            m_runtime = runtime;
            m_root = root;
            root.m_instance = this;
            Initialize(root);
        }

        public Guid InstanceId
        {
            get { return m_instanceId; }
        }

        public WorkflowRuntime WorkflowRuntime
        {
            get { return m_runtime; }
        }

        public void Start()
        {
            // WF3's Start throws if the instance was already started and raises WorkflowStarted;
            // here a second call queues the root to run again, and no such event exists.
            Post(delegate
            {
                ActivityExecutionContext context = new ActivityExecutionContext(this, m_root);
                Contexts[m_root] = context;
                context.ExecuteActivity(m_root);
            });
        }

        private static void Initialize(Activity activity)
        {
            activity.m_designMode = false;
            activity.InitializeProperties();
            CompositeActivity composite = activity as CompositeActivity;
            if (composite != null)
            {
                foreach (Activity child in composite.Activities)
                    Initialize(child);
            }
        }

        internal object GetService(Type serviceType)
        {
            object service = m_runtime.GetService(serviceType);
            foreach (object runtimeService in m_runtime.Services)
            {
                ExternalDataExchangeService exchange = runtimeService as ExternalDataExchangeService;
                if (service != null)
                    break;
                if (exchange != null)
                    service = exchange.GetService(serviceType);
            }
            return service;
        }

        internal ActivityExecutionContext GetContext(Activity activity)
        {
            ActivityExecutionContext context;
            return Contexts.TryGetValue(activity, out context) ? context : new ActivityExecutionContext(this, activity);
        }

        /// <summary>
        /// Queues work from outside a batch and schedules a batch to run it.
        /// </summary>
        internal void Post(Action work)
        {
            lock (m_work)
                m_work.Enqueue(work);
            m_runtime.Schedule(RunBatch, m_instanceId);
        }

        /// <summary>
        /// Queues work of the given activity inside the running batch; an exception it throws
        /// faults that activity.
        /// </summary>
        internal void Enqueue(Activity owner, Action work)
        {
            lock (m_work)
            {
                m_work.Enqueue(delegate
                {
                    try
                    {
                        work();
                    }
                    catch (Exception ex)
                    {
                        if (m_exception == null)
                            m_exception = ex;
                        // Unlike WF3, no fault handlers run and the fault is not passed up through
                        // the parents: only the first exception is kept, the owner closes as
                        // Faulted, and the instance ends as terminated once the batch drains.
                        Close(owner, ActivityExecutionResult.Faulted);
                    }
                });
            }
        }

        private Action Dequeue()
        {
            lock (m_work)
                return m_work.Count == 0 ? null : m_work.Dequeue();
        }

        private void RunBatch(object state)
        {
            lock (m_batchLock)
            {
                bool ran = false;
                WorkflowEnvironment.s_current = this;
                try
                {
                    for (Action work = Dequeue(); work != null && !m_ended; work = Dequeue())
                    {
                        ran = true;
                        work();
                    }
                }
                finally
                {
                    WorkflowEnvironment.s_current = null;
                }
                if (!ran || m_ended)
                    return;
                if (m_exception != null)
                {
                    End();
                    return;
                }
                m_runtime.OnIdled(this);
                WorkflowPersistenceService persistence = m_runtime.GetService<WorkflowPersistenceService>();
                // WF3 unloads an instance that UnloadOnIdle approves, dropping it from memory and
                // raising WorkflowUnloaded; this stub only saves its state and keeps the instance
                // running.
                if (persistence != null && persistence.UnloadOnIdle(m_root))
                    persistence.SaveWorkflowInstanceState(m_root, true);
            }
        }

        /// <summary>
        /// Closes the activity and tells its Closed listeners, with the context of its parent as
        /// the sender. Closing the root ends the instance.
        /// </summary>
        internal void Close(Activity activity, ActivityExecutionResult result)
        {
            if (activity.ExecutionStatus == ActivityExecutionStatus.Closed)
                return;
            activity.ExecutionStatus = ActivityExecutionStatus.Closed;
            activity.ExecutionResult = result;
            if (activity == m_root)
            {
                End();
                return;
            }
            ActivityExecutionContext parentContext = GetContext(activity.Parent);
            ActivityExecutionStatusChangedEventArgs e = new ActivityExecutionStatusChangedEventArgs(activity);
            foreach (IActivityEventListener<ActivityExecutionStatusChangedEventArgs> listener in activity.ClosedListeners)
            {
                IActivityEventListener<ActivityExecutionStatusChangedEventArgs> target = listener;
                Enqueue(target as Activity ?? activity.Parent, delegate { target.OnEvent(parentContext, e); });
            }
        }

        private void End()
        {
            m_ended = true;
            WorkflowPersistenceService persistence = m_runtime.GetService<WorkflowPersistenceService>();
            if (persistence != null)
                persistence.SaveWorkflowInstanceState(m_root, true);
            m_runtime.OnEnded(this, m_exception);
        }

        /// <summary>
        /// An external event for this instance: kept until an activity waits on its key.
        /// </summary>
        internal void RaiseEvent(string key, EventArgs e)
        {
            Post(delegate
            {
                Queue<EventArgs> queue;
                if (!m_events.TryGetValue(key, out queue))
                    m_events[key] = queue = new Queue<EventArgs>();
                queue.Enqueue(e);
                Deliver(key);
            });
        }

        internal void Wait(HandleExternalEventActivity activity, string key)
        {
            m_waiters[key] = activity;
            Deliver(key);
        }

        private void Deliver(string key)
        {
            HandleExternalEventActivity activity;
            Queue<EventArgs> queue;
            if (!m_waiters.TryGetValue(key, out activity) || !m_events.TryGetValue(key, out queue) || queue.Count == 0)
                return;
            m_waiters.Remove(key);
            EventArgs e = queue.Dequeue();
            Enqueue(activity, delegate
            {
                activity.OnInvoked(e);
                Close(activity, ActivityExecutionResult.Succeeded);
            });
        }
    }
}
