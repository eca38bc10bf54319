using System.Collections.ObjectModel;
using System.Drawing;
using System.Workflow.ComponentModel;
using System.Workflow.ComponentModel.Design;

namespace Fensanix.Foundation.Wwf.Activities
{
    /// <summary>
    /// Free-form designer that keeps the FlowchartActivity's Transitions in step with the
    /// connectors on the canvas. Every connector change, child change or child removal rebuilds the
    /// whole list.
    /// </summary>
    public class FlowchartActivityDesigner : FreeformActivityDesigner
    {
        /// <summary>
        /// Flowchart Activity
        /// </summary>
        private FlowchartActivity m_activity;

        /// <summary>
        /// Initializes the designer and flowchart activity.
        /// </summary>
        /// <param name="activity">
        /// The activity to initialize.
        /// </param>
        protected override void Initialize(Activity activity)
        {
            base.Initialize(activity);
            // Stays null when the designer is attached to any other activity type;
            // RebuildTransitions then does nothing.
            m_activity = activity as FlowchartActivity;
        }
    
        /// <summary>
        /// Lets the user collapse the flowchart's contents in the designer.
        /// </summary>
        public override bool CanExpandCollapse
        {
            get 
            {
                return true;
            }
        }
        /// <summary>
        /// Added a connector to the activity
        /// </summary>
        /// <param name="e">
        /// </param>
        protected override void OnConnectorAdded(ConnectorEventArgs e)
        {
            //rebuild the transitions
            RebuildTransitions();

            base.OnConnectorAdded(e);            
        }
        /// <summary>
        /// Removed a connector from the activity
        /// </summary>
        /// <param name="e">
        /// </param>
        protected override void OnConnectorRemoved(ConnectorEventArgs e)
        {
            //rebuild the transitions
            RebuildTransitions();

            base.OnConnectorRemoved(e);
        }
        /// <summary>
        /// A connector change from the activity
        /// </summary>
        /// <param name="e">
        /// </param>
        protected override void OnConnectorChanged(ConnectorEventArgs e)
        {
            //rebuild the transitions
            RebuildTransitions();

            base.OnConnectorChanged(e);
        }
        /// <summary>
        /// Removes an activity
        /// </summary>
        /// <param name="activitiesToRemove"></param>
        public override void RemoveActivities(ReadOnlyCollection<Activity> activitiesToRemove)
        {
            // The rebuild runs after the base removal. Connectors whose ends no longer have this
            // flowchart as Parent are skipped by the rebuild.
            base.RemoveActivities(activitiesToRemove);
            RebuildTransitions();            
        }
        /// <summary>
        /// Contained an activity change
        /// </summary>
        /// <param name="e">ActivityChangedEventArgs</param>
        protected override void OnContainedActivityChanged(ActivityChangedEventArgs e)
        {
            base.OnContainedActivityChanged(e);
            // Transitions refer to children by Name, so any child change, a rename included,
            // triggers a rebuild rather than leaving stale names behind.
            RebuildTransitions();
        }


        /// <summary>
        /// Rebuilds the transactions between the child activities
        /// </summary>
        private void RebuildTransitions()
        {
            //ignore when there is no actvitiy
            if (m_activity == null)
                return;

            //create a list of all transitons
            Collection<Transition> cTransitions = new Collection<Transition>();
            //walk all connectors
            foreach (Connector conn in Connectors)
            {
                //only process connecors belonging to this designer
                if (!ReferenceEquals(conn.ParentDesigner, this))
                    continue;

                //get the source activity
                Activity sourceActivity = conn.Source.AssociatedDesigner.Activity;
                //sanity check
                if (sourceActivity == null)
                    continue;
                //make sure the parent is the same as the flowchart
                if (!ReferenceEquals(m_activity, sourceActivity.Parent))
                    continue;

                //get the target activity
                Activity destinationActivity = conn.Target.AssociatedDesigner.Activity;
                //sanity check
                if (destinationActivity == null)
                    continue;
                //make sure the parent is the same as the flowchart
                if (!ReferenceEquals(m_activity, destinationActivity.Parent))
                    continue;

                // Both ends are recorded by Name plus connection edge and index. This is what
                // tells apart two connectors between the same pair of activities.
                Transition newTransition = new Transition();
                newTransition.SourceActivityName = sourceActivity.Name;
                newTransition.SourceActivityEdge = conn.Source.ConnectionEdge;
                newTransition.SourceActivityIndex = conn.Source.ConnectionIndex;

                newTransition.DestinationActivityName = destinationActivity.Name;
                newTransition.DestinationActivityEdge = conn.Target.ConnectionEdge;
                newTransition.DestinationActivityIndex = conn.Target.ConnectionIndex;

                //add the new transitions to the list
                cTransitions.Add(newTransition);
            }

            //rebuild the transactions the flowchart
            m_activity.Transitions.Clear();
            // The new list is built in full before the old one is cleared. The transitions are
            // replaced wholesale, so a transition added by other code is lost on the next rebuild.
            foreach (Transition transition in cTransitions)
            {
                m_activity.Transitions.Add(transition);
            }
        }
        
        /// <summary>
        /// minimal size of the activity
        /// </summary>
        public override Size MinimumSize
        {
            get 
            { 
                // Users cannot shrink the flowchart below 100 x 50 in the designer.
                return new Size(100, 50);
            }
        }
    }
}
