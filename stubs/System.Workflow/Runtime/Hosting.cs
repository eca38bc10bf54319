// Stand-in for Windows Workflow Foundation 3 (System.Workflow.Runtime.Hosting): the base classes of
// runtime services.
using System.Threading;
using System.Workflow.ComponentModel;

namespace System.Workflow.Runtime.Hosting
{
    public abstract class WorkflowRuntimeService
    {
        protected WorkflowRuntime Runtime { get; private set; }

        internal void SetRuntime(WorkflowRuntime runtime)
        {
            Runtime = runtime;
        }

        /// <summary>
        /// Empty here; in WF3 the base Start and Stop also move the service's State to started or
        /// stopped, which this stub does not track.
        /// </summary>
        protected internal virtual void Start()
        {
        }

        protected internal virtual void Stop()
        {
        }
    }

    public abstract class WorkflowSchedulerService : WorkflowRuntimeService
    {
        protected internal abstract void Schedule(WaitCallback callback, Guid workflowInstanceId);
        protected internal abstract void Schedule(WaitCallback callback, Guid workflowInstanceId, DateTime whenUtc, Guid timerId);
        protected internal abstract void Cancel(Guid timerId);
    }

    public abstract class WorkflowPersistenceService : WorkflowRuntimeService
    {
        protected internal abstract Activity LoadCompletedContextActivity(Guid scopeId, Activity outerActivity);
        protected internal abstract Activity LoadWorkflowInstanceState(Guid instanceId);
        protected internal abstract void SaveCompletedContextActivity(Activity activity);
        protected internal abstract void SaveWorkflowInstanceState(Activity rootActivity, bool unlock);
        protected internal abstract bool UnloadOnIdle(Activity activity);
        protected internal abstract void UnlockWorkflowInstanceState(Activity rootActivity);
    }
}
