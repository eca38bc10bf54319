// Stand-in for Windows Workflow Foundation 3 (System.Workflow.Runtime): the runtime, its services
// and its events.
using System.Collections.Generic;
using System.Threading;
using System.Workflow.ComponentModel;
using System.Workflow.Runtime.Hosting;

namespace System.Workflow.Runtime
{
    public class WorkflowEventArgs : EventArgs
    {
        internal WorkflowEventArgs(WorkflowInstance instance)
        {
            WorkflowInstance = instance;
        }

        public WorkflowInstance WorkflowInstance { get; private set; }
    }

    public class WorkflowCompletedEventArgs : WorkflowEventArgs
    {
        internal WorkflowCompletedEventArgs(WorkflowInstance instance)
            : base(instance)
        {
        }
    }

    public class WorkflowTerminatedEventArgs : WorkflowEventArgs
    {
        internal WorkflowTerminatedEventArgs(WorkflowInstance instance, Exception exception)
            : base(instance)
        {
            Exception = exception;
        }

        public Exception Exception { get; private set; }
    }

    public static class WorkflowEnvironment
    {
        [ThreadStatic]
        internal static WorkflowInstance s_current;

        /// <summary>
        /// The id of the workflow instance whose work runs on this thread.
        /// </summary>
        public static Guid WorkflowInstanceId
        {
            get
            {
                if (s_current == null)
                    throw new InvalidOperationException("No workflow instance is running on this thread.");
                return s_current.InstanceId;
            }
        }
    }

    public class WorkflowRuntime : IDisposable
    {
        private readonly List<object> m_services = new List<object>();
        private readonly Dictionary<Guid, WorkflowInstance> m_instances = new Dictionary<Guid, WorkflowInstance>();

        public event EventHandler<WorkflowCompletedEventArgs> WorkflowCompleted;
        public event EventHandler<WorkflowTerminatedEventArgs> WorkflowTerminated;
        public event EventHandler<WorkflowEventArgs> WorkflowIdled;

        private bool m_started;

        public void AddService(object service)
        {
            WorkflowRuntimeService runtimeService = service as WorkflowRuntimeService;
            if (runtimeService != null)
                runtimeService.SetRuntime(this);
            lock (m_services)
                m_services.Add(service);
        }

        public object GetService(Type serviceType)
        {
            lock (m_services)
                return m_services.Find(serviceType.IsInstanceOfType);
        }

        public T GetService<T>()
        {
            return (T)GetService(typeof(T));
        }

        internal IEnumerable<object> Services
        {
            get { lock (m_services) return m_services.ToArray(); }
        }

        public void StartRuntime()
        {
            foreach (object service in Services)
            {
                if (service is WorkflowRuntimeService)
                    ((WorkflowRuntimeService)service).Start();
            }
            m_started = true;
        }

        public void StopRuntime()
        {
            if (!m_started)
                return;
            m_started = false;
            foreach (object service in Services)
            {
                if (service is WorkflowRuntimeService)
                    ((WorkflowRuntimeService)service).Stop();
            }
        }

        public void Dispose()
        {
            StopRuntime();
        }

        public WorkflowInstance CreateWorkflow(Type workflowType)
        {
            if (!m_started)
                StartRuntime();
            // Unlike WF3, the workflow type is not validated here, and no WorkflowCreated event is
            // raised before the instance is returned.
            WorkflowInstance instance = new WorkflowInstance(this, (Activity)Activator.CreateInstance(workflowType));
            lock (m_instances)
                m_instances.Add(instance.InstanceId, instance);
            return instance;
        }

        internal WorkflowInstance GetInstance(Guid instanceId)
        {
            WorkflowInstance instance;
            lock (m_instances)
                m_instances.TryGetValue(instanceId, out instance);
            if (instance == null)
                throw new InvalidOperationException("The workflow instance '" + instanceId + "' is not running.");
            return instance;
        }

        /// <summary>
        /// Runs an instance's work through the added scheduler service, or the thread pool.
        /// </summary>
        internal void Schedule(WaitCallback callback, Guid instanceId)
        {
            WorkflowSchedulerService scheduler = GetService<WorkflowSchedulerService>();
            // WF3 adds a DefaultWorkflowSchedulerService when the runtime starts without a
            // scheduler; this stub adds no service and queues straight onto the thread pool.
            if (scheduler != null)
                scheduler.Schedule(callback, instanceId);
            else
                ThreadPool.QueueUserWorkItem(callback, instanceId);
        }

        internal void OnIdled(WorkflowInstance instance)
        {
            Raise(WorkflowIdled, new WorkflowEventArgs(instance));
        }

        internal void OnEnded(WorkflowInstance instance, Exception exception)
        {
            lock (m_instances)
                m_instances.Remove(instance.InstanceId);
            if (exception == null)
                Raise(WorkflowCompleted, new WorkflowCompletedEventArgs(instance));
            else
                Raise(WorkflowTerminated, new WorkflowTerminatedEventArgs(instance, exception));
        }

        private void Raise<T>(EventHandler<T> handler, T e) where T : EventArgs
        {
            if (handler != null)
                handler(this, e);
        }
    }
}
