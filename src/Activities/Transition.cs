/*
 * Describes one connection between two activities, identified by name. For each end it records
 * which designer edge the connection attaches to and an index on that edge. All six values live in
 * dependency properties of a DependencyObject, so they are stored and serialized the way workflow
 * objects are. The names are not checked against existing activities here.
 */
using System;
using System.Workflow.ComponentModel;
using System.Workflow.ComponentModel.Design;
using System.Workflow.ComponentModel.Serialization;

namespace Fensanix.Foundation.Wwf.Activities
{
    [Serializable]
    public class Transition : DependencyObject
    {
        /// <summary>
        /// The property keys are private, so the values are reachable only through the wrapper
        /// properties below.
        /// </summary>
        private static readonly DependencyProperty SourceActivityNameProperty = DependencyProperty.Register("SourceActivityName", typeof(string), typeof(Transition));
        private static readonly DependencyProperty SourceActivityEdgeProperty = DependencyProperty.Register("SourceActivityEdge", typeof(DesignerEdges), typeof(Transition));
        private static readonly DependencyProperty SourceActivityIndexProperty = DependencyProperty.Register("SourceActivityIndex", typeof(int), typeof(Transition));
        
        public string SourceActivityName {
            // Read with "as", so a missing or non-string value gives null instead of throwing.
            get { return this.GetValue(SourceActivityNameProperty) as string; }
            set { this.SetValue(SourceActivityNameProperty, value); }
        }

        public DesignerEdges SourceActivityEdge {
            // A direct cast, unlike the name, so the stored value must be a DesignerEdges.
            get { return (DesignerEdges)this.GetValue(SourceActivityEdgeProperty); }
            set { this.SetValue(SourceActivityEdgeProperty, value); }
        }

        public int SourceActivityIndex {
            // A direct cast to int, so the stored value must be an int.
            get { return (int)this.GetValue(SourceActivityIndexProperty); }
            set { this.SetValue(SourceActivityIndexProperty, value); }
        }

        /// <summary>
        /// The destination end mirrors the source end, with the same three kinds of value.
        /// </summary>
        private static readonly DependencyProperty DestinationActivityNameProperty = DependencyProperty.Register("DestinationActivityName", typeof(string), typeof(Transition));
        private static readonly DependencyProperty DestinationActivityEdgeProperty = DependencyProperty.Register("DestinationActivityEdge", typeof(DesignerEdges), typeof(Transition));
        private static readonly DependencyProperty DestinationActivityIndexProperty = DependencyProperty.Register("DestinationActivityIndex", typeof(int), typeof(Transition));

        public string DestinationActivityName {
            get { return this.GetValue(DestinationActivityNameProperty) as string; }
            set { this.SetValue(DestinationActivityNameProperty, value); }
        }

        public DesignerEdges DestinationActivityEdge {
            get { return (DesignerEdges)this.GetValue (DestinationActivityEdgeProperty); }
            set { this.SetValue(DestinationActivityEdgeProperty, value); }
        }

        public int DestinationActivityIndex {
            get { return (int)this.GetValue(DestinationActivityIndexProperty); }
            set { this.SetValue(DestinationActivityIndexProperty, value); }
        }

        /// <summary>
        /// The parameterless constructor lets a serializer create the object and then set the
        /// properties.
        /// </summary>
        public Transition()
        {
        }
    }
}
