/*
 * Builds a flowchart workflow from OrderSteps and defines its custom steps. Steps reach one
 * another by name through GetActivityByName and ActivityBind, so the names set in Create, the rows
 * of Connections and the lookups in the step classes must agree. On the Order branch FindOrders
 * queries a built-in table, Summarize turns the rows into parameters, AnyOrders records whether
 * any were found, and every reply names the received message.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Workflow.ComponentModel;
using System.Workflow.ComponentModel.Design;
using Fensanix.Foundation.Messages;
using Fensanix.Foundation.Wwf.Activities;

namespace Fensanix.Foundation.Wwf.Example
{
    /// <summary>
    /// Waits for a message and answers it: an order is looked up, a ping is answered, anything
    /// else is refused.
    /// </summary>
    public class OrderWorkflow : FlowchartActivity
    {
        public OrderWorkflow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Activities can be added to a composite only while CanModifyActivities is true, so it is
        /// set around the adds and reset after.
        /// </summary>
        private void InitializeComponent()
        {
            this.CanModifyActivities = true;
            foreach (Activity step in OrderSteps.Create())
                this.Activities.Add(step);
            foreach (Transition transition in OrderSteps.CreateTransitions())
                this.Transitions.Add(transition);
            this.Name = "OrderWorkflow";
            this.CanModifyActivities = false;
        }
    }

    /// <summary>
    /// The steps of OrderWorkflow and how they are joined, shared by the run and the designer.
    /// </summary>
    public static class OrderSteps
    {
        /// <summary>
        /// Each row is source step, source edge, destination step, destination edge; edge words
        /// must be DesignerEdges member names and step names must match Create, since
        /// Program.Design looks designers up by them.
        /// </summary>
        public static readonly string[][] Connections =
        {
            new[] { "Start", "Bottom", "Note", "Top" },
            new[] { "Note", "Bottom", "WaitForMessage", "Top" },
            new[] { "WaitForMessage", "Bottom", "Switch", "Top" },
            new[] { "Switch", "Bottom", "OrderCase", "Top" },
            new[] { "Switch", "Right", "PingCase", "Top" },
            new[] { "Switch", "Left", "Default", "Top" },
            new[] { "OrderCase", "Bottom", "FindOrders", "Top" },
            new[] { "FindOrders", "Bottom", "Summarize", "Top" },
            new[] { "Summarize", "Bottom", "AnyOrders", "Top" },
            new[] { "AnyOrders", "Bottom", "ReplyOrders", "Top" },
            new[] { "AnyOrders", "Right", "ReplyNoOrders", "Top" },
            new[] { "ReplyOrders", "Bottom", "Finish", "Top" },
            new[] { "ReplyNoOrders", "Bottom", "FinishNoOrders", "Top" },
            new[] { "PingCase", "Bottom", "ReplyPong", "Top" },
            new[] { "ReplyPong", "Bottom", "FinishPing", "Top" },
            new[] { "Default", "Bottom", "ReplyUnknown", "Top" },
            new[] { "ReplyUnknown", "Bottom", "FinishUnknown", "Top" },
        };

        /// <summary>
        /// Builds fresh instances on each call, so the running workflow and the designer each get
        /// their own. Start, WaitForMessage and the first Finish step keep their types' own names,
        /// which Connections refers to as Start, WaitForMessage and Finish.
        /// </summary>
        public static Activity[] Create()
        {
            OrderCaseActivity orderCase = new OrderCaseActivity();
            orderCase.Name = "OrderCase";
            // The case's Message is bound by name to the WaitForMessage step's Message property.
            orderCase.SetBinding(ProcessMessageActivity.MessageProperty, new ActivityBind("WaitForMessage", "Message"));

            ConditionCaseActivity pingCase = new ConditionCaseActivity();
            pingCase.Name = "PingCase";
            pingCase.Condition = new MessageNameCondition("Ping");

            FindOrdersActivity findOrders = new FindOrdersActivity();
            findOrders.Name = "FindOrders";
            // Declares CustomerId as an Int32 dynamic parameter, bound below to the OrderCase
            // step's CustomerId; Program.Design reads and sets it under this name.
            findOrders.DynamicQueryParameterDeclarations.Add(new DynamicPropertyDeclaration { Name = "CustomerId", Type = DynamicPropertyType.SystemInt32 });
            WorkflowParameterBinding customerId = new WorkflowParameterBinding("CustomerId");
            customerId.SetBinding(WorkflowParameterBinding.ValueProperty, new ActivityBind("OrderCase", "CustomerId"));
            findOrders.ParameterBindings.Add(customerId);
            // CustomerId = @CustomerId AND (Status = 'open' OR Status = 'shipped')
            WhereParameterCombination status = new WhereParameterCombination { CombineOperator = "AND" };
            status.WhereParameters.Add(new WhereParameter { ColumnName = "Status", CompareOperator = "=", Value = "open" });
            status.WhereParameters.Add(new WhereParameter { ColumnName = "Status", CompareOperator = "=", Value = "shipped", CombineOperator = "OR" });
            // This term has no fixed Value; PropertyName names the CustomerId parameter declared
            // above.
            findOrders.WhereParameters.Add(new WhereParameter { ColumnName = "CustomerId", CompareOperator = "=", PropertyName = "CustomerId" });
            findOrders.WhereParameters.Add(status);
            findOrders.OrderByParameters.Add(new OrderByParameter("Amount", true));
            // At most three rows: customer 7's open and shipped orders are 5 (210), 1 (120), 2
            // (75) and 6 (15); largest first, 6 is dropped and Summarize yields OrderIds "5,1,2".
            findOrders.Count = 3;

            NoteActivity note = new NoteActivity();
            note.Name = "Note";
            note.Message = "Orders are answered with the open and shipped ones, largest first.";

            return new Activity[]
            {
                new StartActivity(), note, new WaitForMessageActivity(), Named(new SwitchActivity(), "Switch"),
                orderCase, pingCase, Named(new DefaultActivity(), "Default"),
                findOrders, Named(new SummarizeActivity(), "Summarize"), Named(new AnyOrdersActivity(), "AnyOrders"),
                Reply("ReplyOrders", "Orders"), Reply("ReplyNoOrders", "NoOrders"), Reply("ReplyPong", "Pong"), Reply("ReplyUnknown", "Unknown"),
                new FinishActivity(), Named(new FinishActivity(), "FinishNoOrders"), Named(new FinishActivity(), "FinishPing"), Named(new FinishActivity(), "FinishUnknown"),
            };
        }

        public static IEnumerable<Transition> CreateTransitions()
        {
            // Built lazily: every enumeration makes new Transition objects, and a bad edge word
            // throws only when its row is reached.
            foreach (string[] connection in Connections)
            {
                Transition transition = new Transition();
                transition.SourceActivityName = connection[0];
                transition.SourceActivityEdge = Edge(connection[1]);
                transition.DestinationActivityName = connection[2];
                transition.DestinationActivityEdge = Edge(connection[3]);
                yield return transition;
            }
        }

        public static DesignerEdges Edge(string name)
        {
            // Enum.Parse is case-sensitive here and throws ArgumentException for a word that is no
            // DesignerEdges member, such as "bottom".
            return (DesignerEdges)Enum.Parse(typeof(DesignerEdges), name);
        }

        private static Activity Named(Activity activity, string name)
        {
            activity.Name = name;
            return activity;
        }

        private static Activity Reply(string name, string replyName)
        {
            ReplyActivity reply = new ReplyActivity();
            reply.Name = name;
            reply.ReplyName = replyName;
            return reply;
        }
    }

    /// <summary>
    /// Matches an "Order" message with the customer's id.
    /// </summary>
    public class OrderCaseActivity : ProcessMessageActivity
    {
        protected override void UpdateTemplate()
        {
            Message template = new Message { Name = "Order" };
            template.Parameters.Add(new Parameter { Name = "CustomerId", Type = typeof(int) });
            Template = template;
        }
    }

    /// <summary>
    /// True when the message received by the WaitForMessage step has the given name.
    /// </summary>
    public class MessageNameCondition : ActivityCondition
    {
        private readonly string m_messageName;

        public MessageNameCondition(string messageName)
        {
            m_messageName = messageName;
        }

        public override bool Evaluate(Activity activity, IServiceProvider provider)
        {
            // The cast throws if the step of that name isn't a WaitForMessageActivity; before a
            // message arrives Message is null and the result is false. Names compare ordinally, so
            // "ping" doesn't match "Ping".
            Message message = ((WaitForMessageActivity)activity.GetActivityByName("WaitForMessage")).Message;
            return message != null && message.Name == m_messageName;
        }
    }

    /// <summary>
    /// Selects from the example's own small table of orders.
    /// </summary>
    public class FindOrdersActivity : GetDataSetActivity
    {
        /// <summary>
        /// One table for every instance, built once; GetDataSet only reads it and copies chosen
        /// rows out.
        /// </summary>
        public static readonly DataTable Orders = CreateOrders();

        private static DataTable CreateOrders()
        {
            DataTable orders = new DataTable("Orders");
            orders.Columns.Add("OrderId", typeof(int));
            orders.Columns.Add("CustomerId", typeof(int));
            orders.Columns.Add("Status", typeof(string));
            orders.Columns.Add("Amount", typeof(decimal));
            // Customer 7 has four open or shipped orders and customer 9 only a cancelled one, so
            // asking for 9 yields no rows.
            orders.Rows.Add(1, 7, "open", 120m);
            orders.Rows.Add(2, 7, "shipped", 75m);
            orders.Rows.Add(3, 7, "cancelled", 300m);
            orders.Rows.Add(4, 9, "cancelled", 40m);
            orders.Rows.Add(5, 7, "open", 210m);
            orders.Rows.Add(6, 7, "shipped", 15m);
            return orders;
        }

        protected override DataSet GetDataSet(ActivityExecutionContext context, string tableOrViewName, Collection<WhereParameter> whereParameters, Collection<OrderByParameter> orderByParameters, long count)
        {
            IEnumerable<DataRow> rows = Orders.Rows.Cast<DataRow>().Where(row => Matches(row, whereParameters));
            IOrderedEnumerable<DataRow> sorted = null;
            foreach (OrderByParameter orderBy in orderByParameters)
            {
                // The foreach variable is fresh on each pass, so each key keeps its own column
                // though sorting only runs later inside Take; the first key uses OrderBy, later
                // ones ThenBy so earlier keys stay primary.
                Func<DataRow, object> key = row => row[orderBy.ColumnName];
                if (sorted == null)
                    sorted = orderBy.Descending ? rows.OrderByDescending(key) : rows.OrderBy(key);
                else
                    sorted = orderBy.Descending ? sorted.ThenByDescending(key) : sorted.ThenBy(key);
            }
            // Clone copies the schema without rows, and ImportRow copies each row, since a DataRow
            // already in Orders can't be added to another table.
            DataTable result = Orders.Clone();
            // With no order-by parameters rows keep table order; a count of 0 gives an empty
            // table.
            foreach (DataRow row in (sorted ?? rows).Take((int)count))
                result.ImportRow(row);
            DataSet dataSet = new DataSet();
            dataSet.Tables.Add(result);
            return dataSet;
        }

        private static bool Matches(DataRow row, Collection<WhereParameter> whereParameters)
        {
            // An empty list matches every row. Terms join strictly left to right with no
            // precedence, the first term's CombineOperator is ignored, and anything but "OR", null
            // included, means AND.
            bool result = true;
            bool first = true;
            foreach (WhereParameter parameter in whereParameters)
            {
                WhereParameterCombination combination = parameter as WhereParameterCombination;
                // A combination counts as one term, evaluated recursively. Trace for order 3
                // (customer 7, cancelled): the customer term is true, the status group false OR
                // false, and true AND false rejects it.
                bool match = combination != null ? Matches(row, combination.WhereParameters) : Compare(row[parameter.ColumnName], parameter.CompareOperator, parameter.Value);
                result = first ? match : (parameter.CombineOperator == "OR" ? result || match : result && match);
                first = false;
            }
            return result;
        }

        private static bool Compare(object column, string compareOperator, object value)
        {
            // The value is first converted to the column's runtime type, e.g. the string "7" to
            // int for CustomerId; Comparer.Default then compares via IComparable, strings by the
            // current culture.
            int order = Comparer.Default.Compare(column, Convert.ChangeType(value, column.GetType()));
            switch (compareOperator)
            {
                case "=": return order == 0;
                case "<>": return order != 0;
                case "<": return order < 0;
                case ">": return order > 0;
                case "<=": return order <= 0;
                case ">=": return order >= 0;
                default: throw new NotSupportedException("Unknown compare operator: " + compareOperator);
            }
        }
    }

    /// <summary>
    /// Declares two dynamic parameters and fills them from the orders found.
    /// </summary>
    public class SummarizeActivity : DynamicPropertyActivity
    {
        protected override void GetPropertyDescriptors(IDictionary properties)
        {
            properties.Add("Rows", new DynamicWorkflowPropertyDescriptor(GetType(), "Rows", typeof(int)));
            properties.Add("OrderIds", new DynamicWorkflowPropertyDescriptor(GetType(), "OrderIds", typeof(string)));
        }

        protected override ActivityExecutionStatus Execute(ActivityExecutionContext executionContext)
        {
            // Reads the first table of the FindOrders step's Result, so FindOrders must have run
            // first.
            DataTable orders = ((GetDataSetActivity)GetActivityByName("FindOrders")).Result.Tables[0];
            ParameterBindings["Rows"].Value = orders.Rows.Count;
            // Ids are joined in result order with commas, e.g. "5,1,2"; no rows give an empty
            // string.
            ParameterBindings["OrderIds"].Value = string.Join(",", orders.Rows.Cast<DataRow>().Select(row => row["OrderId"]));
            return ActivityExecutionStatus.Closed;
        }
    }

    /// <summary>
    /// Yes when any order was found.
    /// </summary>
    public class AnyOrdersActivity : DecisionActivity
    {
        protected override ActivityExecutionStatus Execute(ActivityExecutionContext executionContext)
        {
            // Unboxes the int Summarize stored in Rows, so Summarize must have run on this path
            // first.
            Result = (int)((SummarizeActivity)GetActivityByName("Summarize")).ParameterBindings["Rows"].Value > 0;
            return ActivityExecutionStatus.Closed;
        }
    }

    /// <summary>
    /// Sends a message of the given name carrying the received message's name and what the
    /// Summarize step found.
    /// </summary>
    public class ReplyActivity : SendMessageActivity
    {
        public string ReplyName { get; set; }

        protected override ActivityExecutionStatus Execute(ActivityExecutionContext executionContext)
        {
            Message reply = new Message { Name = ReplyName };
            Message received = ((WaitForMessageActivity)GetActivityByName("WaitForMessage")).Message;
            // The received message must not be null here; its name goes back as To, so Pong
            // carries To=Ping.
            reply.Parameters.Add(new Parameter { Name = "To", Type = typeof(string), Value = received.Name });
            SummarizeActivity summary = (SummarizeActivity)GetActivityByName("Summarize");
            // Summarize only runs on the Order branch, so Pong and Unknown carry To alone while
            // Orders and NoOrders also carry Rows and OrderIds.
            if (summary.ExecutionStatus == ActivityExecutionStatus.Closed)
            {
                foreach (WorkflowParameterBinding binding in summary.ParameterBindings)
                    reply.Parameters.Add(new Parameter { Name = binding.ParameterName, Type = summary.GetPropertyType(null, binding.ParameterName), Value = binding.Value });
            }
            Message = reply;
            return base.Execute(executionContext);
        }
    }
}
