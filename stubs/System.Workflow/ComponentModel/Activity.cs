// Stand-in for Windows Workflow Foundation 3 (System.Workflow.ComponentModel): activities,
// composite activities, status-change listeners and conditions.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Workflow.Runtime;

namespace System.Workflow.ComponentModel
{
    public enum ActivityExecutionStatus
    {
        Initialized,
        Executing,
        Canceling,
        Closed,
        Compensating,
        Faulting
    }

    public enum ActivityExecutionResult
    {
        None,
        Succeeded,
        Canceled,
        Compensated,
        Faulted,
        Uninitialized
    }

    public interface IActivityEventListener<T> where T : EventArgs
    {
        void OnEvent(object sender, T e);
    }

    public class ActivityExecutionStatusChangedEventArgs : EventArgs
    {
        internal ActivityExecutionStatusChangedEventArgs(Activity activity)
        {
            Activity = activity;
        }

        public Activity Activity { get; private set; }

        public ActivityExecutionResult ExecutionResult
        {
            get { return Activity.ExecutionResult; }
        }
    }

    public abstract class ActivityCondition : DependencyObject
    {
        public abstract bool Evaluate(Activity activity, IServiceProvider provider);
    }

    public class Activity : DependencyObject
    {
        public static readonly DependencyProperty ClosedEvent = DependencyProperty.Register("Closed", typeof(EventHandler), typeof(Activity));

        private readonly List<IActivityEventListener<ActivityExecutionStatusChangedEventArgs>> m_closedListeners = new List<IActivityEventListener<ActivityExecutionStatusChangedEventArgs>>();
        internal WorkflowInstance m_instance;

        public string Name { get; set; }

        public string QualifiedName
        {
            get { return Name; }
        }

        public CompositeActivity Parent { get; internal set; }

        public ActivityExecutionStatus ExecutionStatus { get; internal set; }

        public ActivityExecutionResult ExecutionResult { get; internal set; }

        protected Guid WorkflowInstanceId
        {
            get { return RootActivity.m_instance.InstanceId; }
        }

        internal Activity RootActivity
        {
            get { return Parent == null ? this : Parent.RootActivity; }
        }

        internal override Activity BindingContext
        {
            get { return this; }
        }

        public Activity GetActivityByName(string activityQualifiedName)
        {
            return GetActivityByName(activityQualifiedName, false);
        }

        /// <summary>
        /// Searches this activity and its descendants, or the whole workflow.
        /// </summary>
        public Activity GetActivityByName(string activityQualifiedName, bool withinThisActivityOnly)
        {
            return (withinThisActivityOnly ? this : RootActivity).Find(activityQualifiedName);
        }

        internal virtual Activity Find(string name)
        {
            return Name == name ? this : null;
        }

        public void RegisterForStatusChange(DependencyProperty dependencyProperty, IActivityEventListener<ActivityExecutionStatusChangedEventArgs> activityStatusChangeListener)
        {
            CheckClosedEvent(dependencyProperty);
            m_closedListeners.Add(activityStatusChangeListener);
        }

        public void UnregisterForStatusChange(DependencyProperty dependencyProperty, IActivityEventListener<ActivityExecutionStatusChangedEventArgs> activityStatusChangeListener)
        {
            CheckClosedEvent(dependencyProperty);
            m_closedListeners.Remove(activityStatusChangeListener);
        }

        internal IList<IActivityEventListener<ActivityExecutionStatusChangedEventArgs>> ClosedListeners
        {
            get { return m_closedListeners.ToArray(); }
        }

        protected internal virtual ActivityExecutionStatus Execute(ActivityExecutionContext executionContext)
        {
            return ActivityExecutionStatus.Closed;
        }

        private static void CheckClosedEvent(DependencyProperty dependencyProperty)
        {
            if (dependencyProperty != ClosedEvent)
                throw new NotSupportedException("Only the Closed status change is supported.");
        }
    }

    public class CompositeActivity : Activity
    {
        private readonly ActivityCollection m_activities;

        public CompositeActivity()
        {
            m_activities = new ActivityCollection(this);
        }

        public ActivityCollection Activities
        {
            get { return m_activities; }
        }

        protected internal bool CanModifyActivities { get; set; }

        internal override Activity Find(string name)
        {
            Activity found = base.Find(name);
            foreach (Activity child in m_activities)
            {
                if (found != null)
                    break;
                found = child.Find(name);
            }
            return found;
        }
    }

    /// <summary>
    /// The children of a composite activity; adding one sets its Parent, removing clears it.
    /// </summary>
    public sealed class ActivityCollection : Collection<Activity>
    {
        private readonly CompositeActivity m_owner;

        internal ActivityCollection(CompositeActivity owner)
        {
            m_owner = owner;
        }

        protected override void InsertItem(int index, Activity item)
        {
            item.Parent = m_owner;
            base.InsertItem(index, item);
        }

        protected override void RemoveItem(int index)
        {
            this[index].Parent = null;
            base.RemoveItem(index);
        }
    }
}
