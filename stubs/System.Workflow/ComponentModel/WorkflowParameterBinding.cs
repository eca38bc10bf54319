// Stand-in for Windows Workflow Foundation 3 (System.Workflow.ComponentModel): parameter bindings.
using System.Collections.ObjectModel;

namespace System.Workflow.ComponentModel
{
    public sealed class WorkflowParameterBinding : DependencyObject
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(object), typeof(WorkflowParameterBinding));

        internal Activity m_owner;

        public WorkflowParameterBinding()
        {
        }

        public WorkflowParameterBinding(string parameterName)
        {
            ParameterName = parameterName;
        }

        public string ParameterName { get; set; }

        public object Value
        {
            get { return GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        internal override Activity BindingContext
        {
            get { return m_owner; }
        }
    }

    /// <summary>
    /// Bindings keyed by parameter name; an unknown name reads as null.
    /// </summary>
    public sealed class WorkflowParameterBindingCollection : KeyedCollection<string, WorkflowParameterBinding>
    {
        private readonly Activity m_owner;

        public WorkflowParameterBindingCollection(Activity ownerActivity)
        {
            m_owner = ownerActivity;
        }

        public new WorkflowParameterBinding this[string key]
        {
            get { return Contains(key) ? base[key] : null; }
        }

        protected override string GetKeyForItem(WorkflowParameterBinding item)
        {
            return item.ParameterName;
        }

        protected override void InsertItem(int index, WorkflowParameterBinding item)
        {
            item.m_owner = m_owner;
            base.InsertItem(index, item);
        }
    }
}
