// Stand-in for Windows Workflow Foundation 3 (System.Workflow.ComponentModel): execution contexts.
using System.Workflow.Runtime;

namespace System.Workflow.ComponentModel
{
    /// <summary>
    /// The context an activity runs in. Child contexts hold the same activity object (no clone).
    /// </summary>
    public sealed class ActivityExecutionContext : IServiceProvider
    {
        private readonly WorkflowInstance m_instance;
        private readonly Activity m_activity;

        internal ActivityExecutionContext(WorkflowInstance instance, Activity activity)
        {
            m_instance = instance;
            m_activity = activity;
        }

        public Activity Activity
        {
            get { return m_activity; }
        }

        public ActivityExecutionContextManager ExecutionContextManager
        {
            get { return new ActivityExecutionContextManager(m_instance); }
        }

        public void ExecuteActivity(Activity activity)
        {
            ActivityExecutionContext context = activity == m_activity ? this : m_instance.GetContext(activity);
            activity.ExecutionStatus = ActivityExecutionStatus.Executing;
            m_instance.Enqueue(activity, delegate
            {
                if (activity.Execute(context) == ActivityExecutionStatus.Closed)
                    m_instance.Close(activity, ActivityExecutionResult.Succeeded);
            });
        }

        public void CloseActivity()
        {
            m_instance.Close(m_activity, ActivityExecutionResult.Succeeded);
        }

        public T GetService<T>()
        {
            return (T)GetService(typeof(T));
        }

        public object GetService(Type serviceType)
        {
            return m_instance.GetService(serviceType);
        }
    }

    public sealed class ActivityExecutionContextManager
    {
        private readonly WorkflowInstance m_instance;

        internal ActivityExecutionContextManager(WorkflowInstance instance)
        {
            m_instance = instance;
        }

        public ActivityExecutionContext CreateExecutionContext(Activity activity)
        {
            ActivityExecutionContext context = new ActivityExecutionContext(m_instance, activity);
            m_instance.Contexts[activity] = context;
            return context;
        }

        public ActivityExecutionContext GetExecutionContext(Activity activity)
        {
            ActivityExecutionContext context;
            return m_instance.Contexts.TryGetValue(activity, out context) ? context : null;
        }

        public void CompleteExecutionContext(ActivityExecutionContext childContext)
        {
            m_instance.Contexts.Remove(childContext.Activity);
        }
    }
}
