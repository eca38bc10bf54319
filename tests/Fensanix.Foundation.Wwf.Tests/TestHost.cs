/*
 * Supplies the harness the workflow tests share. TestHost builds a WorkflowRuntime with the STA
 * scheduler, the dummy persistence service and, optionally, the MessageService inside an
 * ExternalDataExchangeService, and turns the runtime's idle, completed and terminated events into
 * fields and wait handles. The runtime creates the workflow type itself through its parameterless
 * constructor, so Start passes the test's build delegate through the thread-static
 * TestFlowchart.Build, which that constructor calls to add steps and transitions. ProbeActivity
 * runs a test delegate as a single step.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Workflow.Activities;
using System.Workflow.ComponentModel;
using System.Workflow.ComponentModel.Design;
using System.Workflow.Runtime;
using Fensanix.Foundation.Messages;
using Fensanix.Foundation.Wwf.Activities;
using Fensanix.Foundation.Wwf.LocalServices;
using Fensanix.Foundation.Wwf.Runtime.Hosting;
using Xunit;

namespace Fensanix.Foundation.Wwf.Tests
{
    /// <summary>
    /// A flowchart whose steps and transitions the creating test builds in code.
    /// </summary>
    public class TestFlowchart : FlowchartActivity
    {
        /// <summary>
        /// Thread-static, so tests starting workflows on different threads do not overwrite each
        /// other's delegate; it works only while the flowchart is constructed on the thread that
        /// set it.
        /// </summary>
        [ThreadStatic]
        internal static Action<TestFlowchart> Build;

        public TestFlowchart()
        {
            // Child activities may only be added while CanModifyActivities is true, so it is
            // opened around Build and closed again afterwards.
            CanModifyActivities = true;
            Build(this);
            CanModifyActivities = false;
        }

        public TestFlowchart Steps(params Activity[] steps)
        {
            foreach (Activity step in steps)
                Activities.Add(step);
            return this;
        }

        public TestFlowchart Chain(params string[] names)
        {
            // n names give n - 1 transitions; for example Start, Probe, Finish links Start to
            // Probe and Probe to Finish.
            for (int i = 1; i < names.Length; i++)
                Connect(names[i - 1], names[i]);
            return this;
        }

        public TestFlowchart Connect(string from, string to, DesignerEdges edge = DesignerEdges.Bottom)
        {
            // Each transition leaves from the given edge, Bottom by default, and always enters the
            // destination at its Top edge.
            Transitions.Add(new Transition { SourceActivityName = from, SourceActivityEdge = edge, DestinationActivityName = to, DestinationActivityEdge = DesignerEdges.Top });
            return this;
        }

        public static T Named<T>(T activity, string name) where T : Activity
        {
            activity.Name = name;
            return activity;
        }
    }

    /// <summary>
    /// A step that runs the test's code.
    /// </summary>
    public class ProbeActivity : Activity
    {
        private readonly Action<ActivityExecutionContext> m_work;

        public ProbeActivity(string name, Action<ActivityExecutionContext> work)
        {
            Name = name;
            m_work = work;
        }

        protected override ActivityExecutionStatus Execute(ActivityExecutionContext executionContext)
        {
            m_work(executionContext);
            // Returning Closed finishes the step as soon as the delegate returns.
            return ActivityExecutionStatus.Closed;
        }
    }

    /// <summary>
    /// Hosts workflows as a program does: the STA scheduler, the dummy persistence and a message
    /// service in an ExternalDataExchangeService.
    /// </summary>
    public sealed class TestHost : IDisposable
    {
        public readonly WorkflowRuntime Runtime = new WorkflowRuntime();
        public readonly MessageService Messages = new MessageService();
        public readonly List<MessageServiceEventArgs> ToWorld = new List<MessageServiceEventArgs>();
        public readonly ManualResetEvent Idled = new ManualResetEvent(false);
        private readonly ManualResetEvent m_ended = new ManualResetEvent(false);
        public WorkflowInstance Instance;
        public Exception Error;
        public bool Completed;

        public TestHost(bool withMessageService = true, bool listen = true)
        {
            Runtime.AddService(new STAThreadWorkflowSchedulerService());
            Runtime.AddService(new DummyPersistenceService());
            if (withMessageService)
            {
                ExternalDataExchangeService exchange = new ExternalDataExchangeService();
                Runtime.AddService(exchange);
                exchange.AddService(Messages);
            }
            if (listen)
                Messages.NewMessageForWorld += (sender, e) => { lock (ToWorld) ToWorld.Add(e); };
            Runtime.WorkflowIdled += (sender, e) => Idled.Set();
            // Completed is set before the signal, so a test that sees the end also sees the flag;
            // termination instead stores the exception.
            Runtime.WorkflowCompleted += (sender, e) => { Completed = true; m_ended.Set(); };
            Runtime.WorkflowTerminated += (sender, e) => { Error = e.Exception; m_ended.Set(); };
            Runtime.StartRuntime();
        }

        public TestHost Start(Action<TestFlowchart> build, Message message = null)
        {
            // Build must be set before CreateWorkflow, because the flowchart's constructor calls
            // it.
            TestFlowchart.Build = build;
            Instance = Runtime.CreateWorkflow(typeof(TestFlowchart));
            Instance.Start();
            // The message is addressed to the new instance's id once Start has returned.
            if (message != null)
                Messages.SendMessageToWorkflow(Instance.InstanceId, message);
            return this;
        }

        public TestHost Run(Action<TestFlowchart> build, Message message = null)
        {
            Start(build, message);
            return WaitForEnd();
        }

        public TestHost WaitForEnd()
        {
            // Fails the test if neither completion nor termination arrives within 10 s.
            Assert.True(m_ended.WaitOne(10000), "The workflow did not end.");
            return this;
        }

        public void AssertCompleted()
        {
            Assert.True(Completed, "Terminated: " + Error);
        }

        public int ErrorCode
        {
            // Throws an assertion failure unless the workflow terminated with a FensanixException.
            get { return Assert.IsType<FensanixException>(Error).Error.Code; }
        }

        public void Dispose()
        {
            Runtime.Dispose();
        }

        public static Message Message(string name, params object[] namesAndValues)
        {
            Message message = new Message { Name = name };
            // namesAndValues alternates name and value; for example, ("CustomerId", 7) gives one
            // Int32 parameter. An odd count reads past the end, and a null value fails at GetType.
            for (int i = 0; i < namesAndValues.Length; i += 2)
                message.Parameters.Add(new Parameter { Name = (string)namesAndValues[i], Type = namesAndValues[i + 1].GetType(), Value = namesAndValues[i + 1] });
            return message;
        }
    }
}
