/*
 * Checks the flowchart designer on a design surface whose root is a FlowchartActivity. Each step's
 * designer must paint a preview with the expected shape, main colour and text. Adding or removing
 * connectors, removing steps and renaming a step must rebuild the flowchart's Transitions. Dynamic
 * parameters must show up as typed properties whose edits land in ParameterBindings and are
 * reported as component changes. xUnit builds a fresh instance, and so a fresh surface, for each
 * test, and Dispose frees it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Linq;
using System.Workflow.ComponentModel;
using System.Workflow.ComponentModel.Design;
using Fensanix.Foundation.Wwf.Activities;
using Xunit;

namespace Fensanix.Foundation.Wwf.Tests
{
    public sealed class DesignerTests : IDisposable
    {
        /// <summary>
        /// Adds its properties through GetPropertyDescriptors: an int Count always, and a string
        /// property named by the value of Extra once Extra is set, so setting Extra to "Comment"
        /// makes a Comment property appear.
        /// </summary>
        public class Extensible : DynamicPropertyActivity
        {
            public string Extra { get; set; }

            protected override void GetPropertyDescriptors(IDictionary properties)
            {
                properties.Add("Count", new DynamicWorkflowPropertyDescriptor(GetType(), "Count", typeof(int)));
                if (Extra != null)
                    properties.Add(Extra, new DynamicWorkflowPropertyDescriptor(GetType(), Extra, typeof(string)));
            }
        }

        private readonly DesignSurface m_surface = new DesignSurface();
        private readonly IDesignerHost m_host;
        private readonly FlowchartActivity m_flowchart;
        private readonly FlowchartActivityDesigner m_flowchartDesigner;

        public DesignerTests()
        {
            // BeginLoad with a type creates the root component of that type; the casts below hold
            // only while the host supplies a FlowchartActivity root with a
            // FlowchartActivityDesigner.
            m_surface.BeginLoad(typeof(FlowchartActivity));
            m_host = (IDesignerHost)m_surface.GetService(typeof(IDesignerHost));
            m_flowchart = (FlowchartActivity)m_host.RootComponent;
            m_flowchartDesigner = (FlowchartActivityDesigner)m_host.GetDesigner(m_flowchart);
        }

        public void Dispose()
        {
            m_surface.Dispose();
        }

        private T Add<T>(T activity, string name) where T : Activity
        {
            // The step goes into the flowchart's Activities and is also sited in the surface's
            // container under the same name, since the host gives designers only for components in
            // its container.
            activity.Name = name;
            m_flowchart.Activities.Add(activity);
            m_surface.ComponentContainer.Add(activity, name);
            return activity;
        }

        private ActivityDesigner DesignerOf(Activity activity)
        {
            return (ActivityDesigner)m_host.GetDesigner(activity);
        }

        /// <summary>
        /// Probes, in order: top left, top right, bottom left, a sixth in from the top left, an
        /// eighth in along the top edge; 'o' painted, '.' left blank.
        /// </summary>
        private static string Outline(Bitmap image)
        {
            // For a 120 by 48 preview the probes are (1,1), (118,1), (1,46), (20,8) and (15,2);
            // alpha 0 gives '.', so "...oo" means the three corners are clear while the inset and
            // top-edge points are painted.
            int w = image.Width, h = image.Height;
            Point[] probes = { new Point(1, 1), new Point(w - 2, 1), new Point(1, h - 2), new Point(w / 6, h / 6), new Point(w / 8, 2) };
            return new string(probes.Select(p => image.GetPixel(p.X, p.Y).A == 0 ? '.' : 'o').ToArray());
        }

        private static string Hue(Color color)
        {
            // Fully transparent pixels and pixels with saturation below 0.15 give null, so grays,
            // dark text and background drop out; the rest fall in hue bands: red below 15 or above
            // 340 degrees, orange to 45, yellow to 75, green to 170, blue to 260, else other. Pure
            // blue, hue 240, gives "blue".
            float hue = color.GetHue();
            if (color.GetSaturation() < 0.15f || color.A == 0)
                return null;
            return hue < 15 || hue > 340 ? "red" : hue < 45 ? "orange" : hue < 75 ? "yellow" : hue < 170 ? "green" : hue < 260 ? "blue" : "other";
        }

        private static string Colour(Bitmap image, out int textPixels, out ILookup<string, Color> hues)
        {
            List<Color> pixels = new List<Color>();
            for (int x = 0; x < image.Width; x++)
                for (int y = 0; y < image.Height; y++)
                    pixels.Add(image.GetPixel(x, y));
            // Text pixels are near opaque (alpha over 200), dark (brightness under 0.3) and
            // grayish (saturation under 0.3).
            textPixels = pixels.Count(c => c.A > 200 && c.GetBrightness() < 0.3f && c.GetSaturation() < 0.3f);
            hues = pixels.ToLookup(Hue);
            // The dominant band is the largest non-null hue group, and it wins only if it holds at
            // least a tenth of the visible pixels. With 1000 visible pixels, 100 blue ones give
            // "blue", but 99 give "gray", since 990 is under 1000.
            string dominant = hues.Where(g => g.Key != null).OrderByDescending(g => g.Count()).Select(g => g.Key).FirstOrDefault();
            return dominant == null || hues[dominant].Count() * 10 < pixels.Count(c => c.A > 0) ? "gray" : dominant;
        }

        [Fact]
        public void EveryDesignerPaintsItsShapeColoursAndText()
        {
            NoteActivity note = new NoteActivity { Message = "Remember" };
            // Each row pairs a step with its expected probe outline and main colour; note keeps
            // its reference so its designer's Text can be checked after the loop.
            var expected = new[]
            {
                new { Step = (Activity)new StartActivity(), Outline = "...oo", Colour = "gray" },
                new { Step = (Activity)new FinishActivity(), Outline = "...oo", Colour = "gray" },
                new { Step = (Activity)new FlowchartTests.Decide(true), Outline = ".....", Colour = "blue" },
                new { Step = (Activity)new SwitchActivity(), Outline = ".....", Colour = "orange" },
                new { Step = (Activity)new CaseActivity(), Outline = "...o.", Colour = "orange" },
                new { Step = (Activity)new MessagingTests.OrderCase(), Outline = "...o.", Colour = "orange" },
                new { Step = (Activity)new DefaultActivity(), Outline = "...o.", Colour = "orange" },
                new { Step = (Activity)new SendMessageActivity(), Outline = "oo.oo", Colour = "blue" },
                new { Step = (Activity)new WaitForMessageActivity(), Outline = "oo.oo", Colour = "green" },
                new { Step = (Activity)note, Outline = "o.ooo", Colour = "yellow" },
                new { Step = (Activity)new GetDataSetActivity(), Outline = "ooooo", Colour = "blue" },
                new { Step = (Activity)new Extensible(), Outline = "ooooo", Colour = "blue" },
                new { Step = (Activity)new BaseActivity(), Outline = "ooooo", Colour = "blue" },
            };
            // The one-pixel bitmap only supplies a Graphics for GetPreviewImage, whose returned
            // image is read as a Bitmap and disposed by the inner using block.
            using (Bitmap screen = new Bitmap(1, 1))
            using (Graphics graphics = Graphics.FromImage(screen))
            {
                for (int i = 0; i < expected.Length; i++)
                {
                    ActivityDesigner designer = DesignerOf(Add(expected[i].Step, "Step" + i));
                    designer.Location = new Point(100, 40 * i);
                    using (Bitmap image = (Bitmap)designer.GetPreviewImage(graphics))
                    {
                        int textPixels;
                        ILookup<string, Color> hues;
                        Assert.Equal(expected[i].Outline + " " + expected[i].Colour, Outline(image) + " " + Colour(image, out textPixels, out hues));
                        Assert.True(textPixels > 0, "no text on " + expected[i].Step.GetType().Name);
                        // A decision's preview must also hold some green and some red pixels,
                        // taken as its YES and NO labels; Decide derives from DecisionActivity.
                        if (expected[i].Step is DecisionActivity)
                            Assert.True(hues["green"].Any() && hues["red"].Any(), "no YES and NO labels");
                    }
                }
            }
            Assert.Equal("Remember", DesignerOf(note).Text);
        }

        [Fact]
        public void AddingConnectorsRebuildsTheTransitions()
        {
            ActivityDesigner start = DesignerOf(Add(new StartActivity(), "Start"));
            ActivityDesigner decide = DesignerOf(Add(new FlowchartTests.Decide(true), "Decide"));
            // Each connector records both ends' step, edge and index, and the flowchart keeps one
            // transition per connector in the order added, including the one leading back from
            // Decide to Start.
            m_flowchartDesigner.AddConnector(new ConnectionPoint(start, DesignerEdges.Bottom, 0), new ConnectionPoint(decide, DesignerEdges.Top, 1));
            m_flowchartDesigner.AddConnector(new ConnectionPoint(decide, DesignerEdges.Right, 2), new ConnectionPoint(start, DesignerEdges.Left, 3));

            Assert.Equal(new[] { "Start Bottom 0 Decide Top 1", "Decide Right 2 Start Left 3" }, m_flowchart.Transitions.Select(t =>
                string.Join(" ", t.SourceActivityName, t.SourceActivityEdge, t.SourceActivityIndex, t.DestinationActivityName, t.DestinationActivityEdge, t.DestinationActivityIndex)));
        }

        [Fact]
        public void RemovingConnectorsOrStepsAndChangingAStepRebuildTheTransitions()
        {
            ActivityDesigner start = DesignerOf(Add(new StartActivity(), "Start"));
            NoteActivity note = Add(new NoteActivity(), "Note");
            ActivityDesigner finish = DesignerOf(Add(new FinishActivity(), "Finish"));
            Connector startToNote = m_flowchartDesigner.AddConnector(new ConnectionPoint(start, DesignerEdges.Bottom, 0), new ConnectionPoint(DesignerOf(note), DesignerEdges.Top, 0));
            m_flowchartDesigner.AddConnector(new ConnectionPoint(DesignerOf(note), DesignerEdges.Bottom, 0), new ConnectionPoint(finish, DesignerEdges.Top, 0));
            m_flowchartDesigner.AddConnector(new ConnectionPoint(start, DesignerEdges.Right, 0), new ConnectionPoint(finish, DesignerEdges.Top, 0));

            // Of the three connectors, removing Start to Note leaves Note to Finish and Start to
            // Finish, still in the order they were added.
            m_flowchartDesigner.RemoveConnector(startToNote);
            Assert.Equal(new[] { "Note", "Start" }, m_flowchart.Transitions.Select(t => t.SourceActivityName));

            // After the rename, a change for the note is raised through IComponentChangeService,
            // and the transition leaving the note then carries the name Memo.
            note.Name = "Memo";
            ((IComponentChangeService)m_host.GetService(typeof(IComponentChangeService))).OnComponentChanged(note, null, "Note", "Memo");
            Assert.Equal(new[] { "Memo", "Start" }, m_flowchart.Transitions.Select(t => t.SourceActivityName));

            // Removing the note also drops its Note to Finish transition, leaving only Start to
            // Finish.
            m_flowchartDesigner.RemoveActivities(new ReadOnlyCollection<Activity>(new Activity[] { note }));
            Assert.Equal("Start", Assert.Single(m_flowchart.Transitions).SourceActivityName);
        }

        [Fact]
        public void DynamicParametersAreEditedInThePropertyGridAndReportedAsChanges()
        {
            GetDataSetActivity query = Add(new GetDataSetActivity(), "Query");
            query.DynamicQueryParameterDeclarations.Add(new DynamicPropertyDeclaration { Name = "CustomerId", Type = DynamicPropertyType.SystemInt32 });
            List<ComponentChangedEventArgs> changes = new List<ComponentChangedEventArgs>();
            ((IComponentChangeService)m_host.GetService(typeof(IComponentChangeService))).ComponentChanged += (sender, e) => changes.Add(e);

            PropertyDescriptor customerId = TypeDescriptor.GetProperties(query)["CustomerId"];
            Assert.Equal(typeof(int), customerId.PropertyType);
            // A plain value lands as the binding's Value, while an ActivityBind lands as the
            // binding set on ValueProperty; each edit raises ComponentChanged for the query, first
            // null to 7, then 7 to the bind.
            customerId.SetValue(query, 7);
            Assert.Equal(7, query.ParameterBindings["CustomerId"].Value);
            ActivityBind bind = new ActivityBind("Order", "CustomerId");
            customerId.SetValue(query, bind);
            Assert.Same(bind, query.ParameterBindings["CustomerId"].GetBinding(WorkflowParameterBinding.ValueProperty));
            Assert.Equal(new object[] { null, 7, 7, bind }, changes.SelectMany(e => new[] { e.OldValue, e.NewValue }));
            Assert.All(changes, e => Assert.Same(query, e.Component));

            // OrderCase and Extensible get typed properties too: CustomerId and Count are ints,
            // and setting Extra to Comment adds a string property named Comment.
            Assert.Equal(typeof(int), TypeDescriptor.GetProperties(Add(new MessagingTests.OrderCase(), "Order"))["CustomerId"].PropertyType);
            Extensible extensible = Add(new Extensible(), "Extensible");
            Assert.Equal(typeof(int), TypeDescriptor.GetProperties(extensible)["Count"].PropertyType);
            TypeDescriptor.GetProperties(extensible)["Extra"].SetValue(extensible, "Comment");
            Assert.Equal(typeof(string), TypeDescriptor.GetProperties(extensible)["Comment"].PropertyType);
        }

        [Fact]
        public void DescriptorStoresValuesAndBindsInTheBindingsOfUnsitedSteps()
        {
            GetDataSetActivity query = new GetDataSetActivity();
            DynamicWorkflowPropertyDescriptor descriptor = new DynamicWorkflowPropertyDescriptor(typeof(GetDataSetActivity), "Status", typeof(string));
            // Off the surface, GetValue gives null while nothing is stored; a bind is returned as
            // set, and a later plain value replaces it, so no binding stays set on ValueProperty.
            Assert.Null(descriptor.GetValue(query));
            ActivityBind bind = new ActivityBind("Order", "Status");
            descriptor.SetValue(query, bind);
            Assert.Same(bind, descriptor.GetValue(query));
            descriptor.SetValue(query, "open");
            Assert.Equal("open", descriptor.GetValue(query));
            Assert.False(query.ParameterBindings["Status"].IsBindingSet(WorkflowParameterBinding.ValueProperty));
            // A NoteActivity takes no value through this descriptor: SetValue stores nothing, and
            // GetValue still gives null.
            NoteActivity withoutBindings = new NoteActivity();
            descriptor.SetValue(withoutBindings, "ignored");
            Assert.Null(descriptor.GetValue(withoutBindings));
        }
    }
}
