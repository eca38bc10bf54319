// Stand-in for Windows Workflow Foundation 3 (System.Workflow.Activities): external data exchange
// between the host's local services and waiting activities.
using System.Collections.Generic;
using System.Reflection;
using System.Workflow.ComponentModel;
using System.Workflow.Runtime;
using System.Workflow.Runtime.Hosting;

namespace System.Workflow.Activities
{
    [AttributeUsage(AttributeTargets.Interface)]
    public sealed class ExternalDataExchangeAttribute : Attribute
    {
    }

    [Serializable]
    public class ExternalDataEventArgs : EventArgs
    {
        public ExternalDataEventArgs(Guid instanceId)
        {
            InstanceId = instanceId;
        }

        /// <summary>
        /// These args carry only InstanceId, unlike WF3's ExternalDataExchange event args, which
        /// also have Identity, WaitForIdle, WorkItem and WorkHandler.
        /// </summary>
        public Guid InstanceId { get; set; }
    }

    /// <summary>
    /// Holds the host's local services. Each event of an [ExternalDataExchange] interface that a
    /// service implements is delivered to the instance named by its args.
    /// </summary>
    public class ExternalDataExchangeService : WorkflowRuntimeService
    {
        private readonly List<object> m_services = new List<object>();

        /// <summary>
        /// This stub does not check for a repeated service type and lets a null service fail with
        /// NullReferenceException, unlike WF3, which throws InvalidOperationException on a
        /// duplicate and ArgumentNullException on null.
        /// </summary>
        public void AddService(object service)
        {
            foreach (Type interfaceType in service.GetType().GetInterfaces())
            {
                if (!interfaceType.IsDefined(typeof(ExternalDataExchangeAttribute), false))
                    continue;
                foreach (EventInfo eventInfo in interfaceType.GetEvents())
                {
                    EventSink sink = new EventSink(this, EventKey(interfaceType, eventInfo.Name));
                    eventInfo.AddEventHandler(service, Delegate.CreateDelegate(eventInfo.EventHandlerType, sink, typeof(EventSink).GetMethod("OnEvent")));
                }
            }
            lock (m_services)
                m_services.Add(service);
        }

        public object GetService(Type serviceType)
        {
            lock (m_services)
                return m_services.Find(serviceType.IsInstanceOfType);
        }

        internal static string EventKey(Type interfaceType, string eventName)
        {
            return interfaceType.FullName + "." + eventName;
        }

        private class EventSink
        {
            private readonly ExternalDataExchangeService m_owner;
            private readonly string m_key;

            public EventSink(ExternalDataExchangeService owner, string key)
            {
                m_owner = owner;
                m_key = key;
            }

            public void OnEvent(object sender, ExternalDataEventArgs e)
            {
                m_owner.Runtime.GetInstance(e.InstanceId).RaiseEvent(m_key, e);
            }
        }
    }

    /// <summary>
    /// Waits for the event named by InterfaceType and EventName; OnInvoked gets its args, then the
    /// activity closes.
    /// </summary>
    public class HandleExternalEventActivity : Activity
    {
        public virtual Type InterfaceType { get; set; }

        public virtual string EventName { get; set; }

        protected internal virtual void OnInvoked(EventArgs e)
        {
        }

        protected internal override ActivityExecutionStatus Execute(ActivityExecutionContext executionContext)
        {
            RootActivity.m_instance.Wait(this, ExternalDataExchangeService.EventKey(InterfaceType, EventName));
            return ActivityExecutionStatus.Executing;
        }
    }
}

namespace System.Workflow.Activities.Rules
{
    internal static class NamespacePlaceholder
    {
    }
}
