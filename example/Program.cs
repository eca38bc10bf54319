/*
 * Reads the command line and either runs OrderWorkflow once or lays out its steps on a design
 * surface and paints them. Run wires a workflow runtime, its services and a MessageService, sends
 * one message built from the arguments, and blocks until the instance ends. Design adds the same
 * steps and connections through designers, prints transitions, removes a step, edits a dynamic
 * property and saves a picture.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Drawing.Imaging;
using System.Threading;
using System.Workflow.Activities;
using System.Workflow.ComponentModel;
using System.Workflow.ComponentModel.Design;
using System.Workflow.Runtime;
using Fensanix.Foundation.Diagnostics;
using Fensanix.Foundation.Messages;
using Fensanix.Foundation.Wwf.Activities;
using Fensanix.Foundation.Wwf.LocalServices;
using Fensanix.Foundation.Wwf.Runtime.Hosting;

namespace Fensanix.Foundation.Wwf.Example
{
    /// <summary>
    /// A host of the library: runs OrderWorkflow with one message, or designs its steps.
    /// </summary>
    public static class Program
    {
        private static readonly ILog s_log = LogProvider.GetLogger(typeof(Program));

        public static int Main(string[] args)
        {
            // run needs at least the message name, design exactly a file name; anything else
            // prints usage and exits with 2.
            if (args.Length >= 2 && args[0] == "run")
                return Run(args[1], args);
            if (args.Length == 2 && args[0] == "design")
                return Design(args[1]);
            Console.Error.WriteLine("usage: run <message name> [Name=value ...] | design <file.png>");
            return 2;
        }

        private static int Run(string messageName, string[] args)
        {
            Message message = new Message { Name = messageName };
            for (int i = 2; i < args.Length; i++)
            {
                // Split at the first '=' only, so a value may contain '='; CustomerId=7 becomes an
                // int parameter 7 and Status=open a string.
                string[] pair = args[i].Split(new[] { '=' }, 2);
                int number;
                bool isNumber = int.TryParse(pair[1], out number);
                message.Parameters.Add(new Parameter { Name = pair[0], Type = isNumber ? typeof(int) : typeof(string), Value = isNumber ? (object)number : pair[1] });
            }

            // Set by the termination handler on a runtime thread before ended is signalled, and
            // read only after WaitOne returns.
            int exitCode = 0;
            using (ManualResetEvent ended = new ManualResetEvent(false))
            using (WorkflowRuntime runtime = new WorkflowRuntime())
            {
                // All services are added before StartRuntime, and the exchange service joins the
                // runtime before MessageService is added to it.
                runtime.AddService(new STAThreadWorkflowSchedulerService());
                runtime.AddService(new DummyPersistenceService());
                ExternalDataExchangeService exchange = new ExternalDataExchangeService();
                runtime.AddService(exchange);
                MessageService messageService = new MessageService();
                exchange.AddService(messageService);

                // Handlers are attached before the instance starts so no reply or end is missed; a
                // reply prints as, e.g., Orders(To=Order, Rows=3, OrderIds=5,1,2).
                messageService.NewMessageForWorld += (sender, e) => Console.WriteLine("Message for the world: " + Describe(e.Message));
                runtime.WorkflowCompleted += (sender, e) =>
                {
                    Console.WriteLine("Workflow completed.");
                    ended.Set();
                };
                runtime.WorkflowTerminated += (sender, e) =>
                {
                    FensanixError error = FensanixErrors.ExceptionInWorkflow(s_log, typeof(OrderWorkflow).FullName, e.WorkflowInstance.InstanceId, e.Exception);
                    Console.WriteLine("Workflow terminated: error " + error.Code + ": " + error.Message);
                    exitCode = 1;
                    ended.Set();
                };

                runtime.StartRuntime();
                WorkflowInstance instance = runtime.CreateWorkflow(typeof(OrderWorkflow));
                instance.Start();
                Console.WriteLine("Sending to the workflow: " + Describe(message));
                messageService.SendMessageToWorkflow(instance.InstanceId, message);
                // Blocks until completion or termination sets ended; the runtime is stopped only
                // after that.
                ended.WaitOne();
                runtime.StopRuntime();
            }
            return exitCode;
        }

        private static string Describe(Message message)
        {
            List<string> parameters = new List<string>();
            foreach (Parameter parameter in message.Parameters)
                parameters.Add(parameter.Name + "=" + parameter.Value);
            // Example: Order with CustomerId 7 gives "Order(CustomerId=7)"; no parameters give
            // "Order()".
            return message.Name + "(" + string.Join(", ", parameters) + ")";
        }

        private static int Design(string pngFile)
        {
            using (DesignSurface surface = new DesignSurface())
            {
                // BeginLoad with a type creates a FlowchartActivity as root component; the host
                // then yields it and its designer.
                surface.BeginLoad(typeof(FlowchartActivity));
                IDesignerHost host = (IDesignerHost)surface.GetService(typeof(IDesignerHost));
                FlowchartActivity flowchart = (FlowchartActivity)host.RootComponent;
                FlowchartActivityDesigner flowchartDesigner = (FlowchartActivityDesigner)host.GetDesigner(flowchart);

                Dictionary<string, ActivityDesigner> designers = new Dictionary<string, ActivityDesigner>();
                Activity[] steps = OrderSteps.Create();
                for (int i = 0; i < steps.Length; i++)
                {
                    flowchart.Activities.Add(steps[i]);
                    // Adding each step to the container sites it, which lets GetDesigner return
                    // its designer; a repeated name makes the container or the dictionary throw.
                    surface.ComponentContainer.Add(steps[i], steps[i].Name);
                    ActivityDesigner designer = (ActivityDesigner)host.GetDesigner(steps[i]);
                    // Four steps per row, 170 pixels across and 90 down: step 5 lands at (180,
                    // 100), and the 18 steps fill five rows.
                    designer.Location = new Point(10 + (i % 4) * 170, 10 + (i / 4) * 90);
                    designers.Add(steps[i].Name, designer);
                }

                foreach (string[] connection in OrderSteps.Connections)
                {
                    // Each row's names and edge words pick the two designers and their edges, with
                    // connection index 0 on both ends.
                    flowchartDesigner.AddConnector(new ConnectionPoint(designers[connection[0]], OrderSteps.Edge(connection[1]), 0),
                        new ConnectionPoint(designers[connection[2]], OrderSteps.Edge(connection[3]), 0));
                }
                PrintTransitions("Transitions rebuilt from the connectors", flowchart);

                // designers keeps Note's entry, so it is still counted below.
                flowchartDesigner.RemoveActivities(new ReadOnlyCollection<Activity>(new Activity[] { flowchart.GetActivityByName("Note") }));
                PrintTransitions("Transitions after removing the note", flowchart);

                Activity findOrders = flowchart.GetActivityByName("FindOrders");
                PropertyDescriptor customerId = TypeDescriptor.GetProperties(findOrders)["CustomerId"];
                Console.WriteLine("FindOrders.CustomerId was: " + customerId.GetValue(findOrders));
                customerId.SetValue(findOrders, 9);
                Console.WriteLine("FindOrders.CustomerId set to: " + TypeDescriptor.GetProperties(findOrders)["CustomerId"].GetValue(findOrders));

                // 700x460 holds the grid: the last column starts at x 520 and the fifth row at y
                // 370.
                using (Bitmap canvas = new Bitmap(700, 460))
                using (Graphics graphics = Graphics.FromImage(canvas))
                {
                    graphics.Clear(Color.White);
                    foreach (ActivityDesigner designer in designers.Values)
                    {
                        using (Image preview = designer.GetPreviewImage(graphics))
                            graphics.DrawImage(preview, designer.Location);
                    }
                    canvas.Save(pngFile, ImageFormat.Png);
                }
                Console.WriteLine("Painted " + designers.Count + " steps to " + pngFile);
            }
            return 0;
        }

        private static void PrintTransitions(string title, FlowchartActivity flowchart)
        {
            Console.WriteLine(title + ": " + flowchart.Transitions.Count);
            foreach (Transition transition in flowchart.Transitions)
            {
                Console.WriteLine("  {0} ({1}) -> {2} ({3})", transition.SourceActivityName, transition.SourceActivityEdge,
                    transition.DestinationActivityName, transition.DestinationActivityEdge);
            }
        }
    }
}
