/*
 * Tests the message and data activities by running small flowcharts in TestHost. OrderFlow builds
 * the shared shape: Start, WaitForMessage, then a Switch leading either to the Order case or to a
 * default branch, both ending at Finish, with any extra steps placed between Order and Finish.
 * OrderCase binds its Message to WaitForMessage's Message and sets a template named Order with a
 * CustomerId parameter, so tests can send matching or non-matching messages. Query records the
 * arguments its GetDataSet receives and returns a preset DataSet, which lets the test check how
 * the where parameters were filled without a database.
 */
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Data;
using System.Workflow.ComponentModel;
using Fensanix.Foundation.Messages;
using Fensanix.Foundation.Wwf.Activities;
using Fensanix.Foundation.Wwf.LocalServices;
using Xunit;
using static Fensanix.Foundation.Wwf.Tests.TestFlowchart;

namespace Fensanix.Foundation.Wwf.Tests
{
    public class MessagingTests
    {
        public class OrderCase : ProcessMessageActivity
        {
            public OrderCase()
            {
                Name = "Order";
                // The binding resolves by name, so any flowchart that uses OrderCase must contain
                // a step named WaitForMessage.
                SetBinding(MessageProperty, new ActivityBind("WaitForMessage", "Message"));
            }

            protected override void UpdateTemplate()
            {
                // Message infers each parameter's type from its value, so the 0 makes CustomerId
                // an Int32 in the template.
                Template = TestHost.Message("Order", "CustomerId", 0);
            }
        }

        public class Query : GetDataSetActivity
        {
            public readonly DataSet Answer;
            public object[] Arguments;

            public Query(DataSet answer)
            {
                Name = "Query";
                Answer = answer;
            }

            protected override DataSet GetDataSet(ActivityExecutionContext context, string tableOrViewName, Collection<WhereParameter> whereParameters, Collection<OrderByParameter> orderByParameters, long count)
            {
                // Stores the arguments in parameter order, name, where, order by, count, so the
                // test can compare them as one array.
                Arguments = new object[] { tableOrViewName, whereParameters, orderByParameters, count };
                return Answer;
            }
        }

        public class Declared : DynamicPropertyActivity
        {
            protected override void GetPropertyDescriptors(IDictionary properties)
            {
                // Declares Count as int and Text as string; the test expects a binding for each
                // and GetPropertyType to report these types, and null for any other name.
                properties.Add("Count", new DynamicWorkflowPropertyDescriptor(GetType(), "Count", typeof(int)));
                properties.Add("Text", new DynamicWorkflowPropertyDescriptor(GetType(), "Text", typeof(string)));
            }
        }

        private static Action<TestFlowchart> OrderFlow(params Activity[] afterOrder)
        {
            return f =>
            {
                // The Switch has two outgoing transitions, to Order and to DefaultActivity, and
                // the default branch goes straight on to Finish.
                f.Steps(new StartActivity(), new WaitForMessageActivity(), new SwitchActivity(), new OrderCase(), new DefaultActivity(), new FinishActivity())
                    .Chain("Start", "WaitForMessage", "Switch", "Order").Chain("Switch", "DefaultActivity", "Finish");
                f.Steps(afterOrder);
                // With no extra steps, Order links straight to Finish. Otherwise Order links to
                // the first extra step and the last extra step links to Finish; steps in between
                // are not linked, and every caller passes zero or one.
                f.Connect("Order", afterOrder.Length == 0 ? "Finish" : afterOrder[0].Name);
                if (afterOrder.Length > 0)
                    f.Connect(afterOrder[afterOrder.Length - 1].Name, "Finish");
            };
        }

        [Fact]
        public void ProcessMessageCopiesTheMatchingMessageIntoItsBindingsForLaterSteps()
        {
            object seen = null;
            // The reader finds the Order step by name and reads the CustomerId value that
            // ProcessMessage copied into its bindings.
            ProbeActivity reader = new ProbeActivity("Reader", context => seen = ((OrderCase)context.Activity.GetActivityByName("Order")).ParameterBindings["CustomerId"].Value);
            using (TestHost host = new TestHost().Run(OrderFlow(reader), TestHost.Message("Order", "CustomerId", 7)))
            {
                host.AssertCompleted();
                Assert.Equal(7, seen);
                // Only the template's single parameter gets a binding, so exactly one binding is
                // expected.
                Assert.Single(((OrderCase)reader.GetActivityByName("Order")).ParameterBindings);
            }
        }

        [Fact]
        public void ProcessMessageMatchesOnlyTheTemplateNameAndRefusesUnknownParameters()
        {
            bool ran = false;
            // An Invoice message does not match the Order template's name, so the Switch takes the
            // default branch: the flow still completes and the reader never runs.
            using (TestHost host = new TestHost().Run(OrderFlow(new ProbeActivity("Reader", context => ran = true)), TestHost.Message("Invoice", "CustomerId", 7)))
            {
                host.AssertCompleted();
                Assert.False(ran);
            }
            // An extra parameter, Unknown, that the template lacks terminates the workflow with an
            // ArgumentNullException whose ParamName is binding.
            using (TestHost host = new TestHost().Run(OrderFlow(), TestHost.Message("Order", "CustomerId", 7, "Unknown", "x")))
                Assert.Equal("binding", Assert.IsType<ArgumentNullException>(host.Error).ParamName);
        }

        [Fact]
        public void GetDataSetFillsWhereParametersFromItsDynamicParametersAndStoresTheResult()
        {
            Query query = new Query(new DataSet()) { ViewOrTableName = "Orders", Count = 3 };
            query.DynamicQueryParameterDeclarations.Add(new DynamicPropertyDeclaration { Name = "CustomerId", Type = DynamicPropertyType.SystemInt32 });
            query.DynamicQueryParameterDeclarations.Add(new DynamicPropertyDeclaration { Name = "Status", Type = DynamicPropertyType.SystemString });
            WorkflowParameterBinding customerId = new WorkflowParameterBinding("CustomerId");
            // CustomerId is bound to the Order step's CustomerId, which holds 7 once the message
            // below has been processed.
            customerId.SetBinding(WorkflowParameterBinding.ValueProperty, new ActivityBind("Order", "CustomerId"));
            query.ParameterBindings.Add(customerId);
            query.ParameterBindings.Add(new WorkflowParameterBinding("Status") { Value = "open" });
            WhereParameter byCustomer = new WhereParameter { PropertyName = "CustomerId" };
            WhereParameter byStatus = new WhereParameter { PropertyName = "Status" };
            // nestedCustomer sits inside inner, which sits inside outer, to show that filling
            // descends into nested combinations.
            WhereParameter nestedCustomer = new WhereParameter { PropertyName = "CustomerId" };
            // fixedValue has no PropertyName, and unknown names a parameter that nothing declares;
            // both are expected to keep their own values.
            WhereParameter fixedValue = new WhereParameter { Value = "fixed" };
            WhereParameter unknown = new WhereParameter { PropertyName = "Unknown", Value = "kept" };
            WhereParameterCombination inner = new WhereParameterCombination();
            inner.WhereParameters.Add(nestedCustomer);
            WhereParameterCombination outer = new WhereParameterCombination();
            outer.WhereParameters.Add(byStatus);
            outer.WhereParameters.Add(inner);
            outer.WhereParameters.Add(fixedValue);
            query.WhereParameters.Add(byCustomer);
            query.WhereParameters.Add(outer);
            query.WhereParameters.Add(unknown);
            query.OrderByParameters.Add(new OrderByParameter("Amount", true));

            using (TestHost host = new TestHost().Run(OrderFlow(query), TestHost.Message("Order", "CustomerId", 7)))
            {
                host.AssertCompleted();
                // Count reaches GetDataSet as the long 3, and the same WhereParameters and
                // OrderByParameters collections are passed through.
                Assert.Equal(new object[] { "Orders", query.WhereParameters, query.OrderByParameters, 3L }, query.Arguments);
                // Worked case: byCustomer and nestedCustomer become 7 through the bind to Order;
                // byStatus becomes open from the plain binding value; fixed and kept stay as set.
                Assert.Equal(new object[] { 7, "open", 7, "fixed", "kept" }, new[] { byCustomer.Value, byStatus.Value, nestedCustomer.Value, fixedValue.Value, unknown.Value });
                // Result holds the very DataSet that GetDataSet returned.
                Assert.Same(query.Answer, query.Result);
            }
            // When GetDataSet returns null, the workflow terminates with an ArgumentNullException.
            using (TestHost host = new TestHost().Run(f => f.Steps(new StartActivity(), new Query(null), new FinishActivity()).Chain("Start", "Query", "Finish")))
                Assert.IsType<ArgumentNullException>(host.Error);
        }

        [Fact]
        public void DynamicPropertyActivityGetsABindingPerParameterAndKeepsEarlierOnes()
        {
            Declared declared = Named(new Declared(), "Declared");
            // A binding added in advance with value 5 must survive; only the missing Text binding
            // is added, giving two in all.
            declared.ParameterBindings.Add(new WorkflowParameterBinding("Count") { Value = 5 });
            using (TestHost host = new TestHost().Run(f => f.Steps(new StartActivity(), declared, new FinishActivity()).Chain("Start", "Declared", "Finish")))
            {
                host.AssertCompleted();
                Assert.Equal(2, declared.ParameterBindings.Count);
                Assert.Equal(5, declared.ParameterBindings["Count"].Value);
                Assert.True(declared.ParameterBindings.Contains("Text"));
                Assert.Equal(new[] { typeof(int), typeof(string), null }, new[] { declared.GetPropertyType(null, "Count"), declared.GetPropertyType(null, "Text"), declared.GetPropertyType(null, "Other") });
            }
        }

        [Fact]
        public void SendMessageHandsItsMessageToTheWorldWithTheSendingInstance()
        {
            SendMessageActivity send = new SendMessageActivity { Message = TestHost.Message("Hello") };
            using (TestHost host = new TestHost().Run(f => f.Steps(new StartActivity(), send, new FinishActivity()).Chain("Start", "SendMessageActivity", "Finish")))
            {
                host.AssertCompleted();
                // Exactly one event reaches the world handler, carrying the same message object
                // and the sending instance's id.
                MessageServiceEventArgs sent = Assert.Single(host.ToWorld);
                Assert.Same(send.Message, sent.Message);
                Assert.Equal(host.Instance.InstanceId, sent.InstanceId);
            }
            // Without a message service registered, the workflow fails with code 20002, the code
            // of the ExpectedServiceNotAvailable factory.
            using (TestHost host = new TestHost(withMessageService: false).Run(f => f.Steps(new StartActivity(), new SendMessageActivity(), new FinishActivity()).Chain("Start", "SendMessageActivity", "Finish")))
                Assert.Equal(20002, host.ErrorCode);
        }

        [Fact]
        public void WaitForMessageReceivesTheMessageSentToItsInstance()
        {
            WaitForMessageActivity wait = new WaitForMessageActivity();
            Message message = TestHost.Message("Order", "CustomerId", 7);
            // Run sends the message to the instance right after starting it, and WaitForMessage is
            // expected to hold that same object, not a copy.
            using (TestHost host = new TestHost().Run(f => f.Steps(new StartActivity(), wait, new FinishActivity()).Chain("Start", "WaitForMessage", "Finish"), message))
            {
                host.AssertCompleted();
                Assert.Same(message, wait.Message);
            }
        }

        [Fact]
        public void MessageServiceWithoutSubscribersRaisesAndFailsNothing()
        {
            // With no subscribers, SendMessageToWorkflow returns without throwing.
            new MessageService().SendMessageToWorkflow(Guid.NewGuid(), TestHost.Message("Nobody"));
            // With listen set to false, NewMessageForWorld has no handler, yet the send step still
            // completes.
            using (TestHost host = new TestHost(listen: false).Run(f => f.Steps(new StartActivity(), new SendMessageActivity(), new FinishActivity()).Chain("Start", "SendMessageActivity", "Finish")))
                host.AssertCompleted();
        }
    }
}
