// Stand-in for Windows Workflow Foundation 3 (System.Workflow.ComponentModel.Design): composite and
// free-form designers and their connectors.
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace System.Workflow.ComponentModel.Design
{
    public class CompositeActivityDesigner : ActivityDesigner
    {
        public virtual void RemoveActivities(ReadOnlyCollection<Activity> activitiesToRemove)
        {
            CompositeActivity composite = (CompositeActivity)Activity;
            foreach (Activity activity in activitiesToRemove)
                composite.Activities.Remove(activity);
        }

        protected internal virtual void OnContainedActivityChanged(ActivityChangedEventArgs e)
        {
        }
    }

    public class ConnectionPoint
    {
        public ConnectionPoint(ActivityDesigner associatedDesigner, DesignerEdges designerEdge, int connectionIndex)
        {
            AssociatedDesigner = associatedDesigner;
            ConnectionEdge = designerEdge;
            ConnectionIndex = connectionIndex;
        }

        public ActivityDesigner AssociatedDesigner { get; private set; }
        public DesignerEdges ConnectionEdge { get; private set; }
        public int ConnectionIndex { get; private set; }
    }

    public class Connector
    {
        public Connector(ConnectionPoint source, ConnectionPoint target)
        {
            Source = source;
            Target = target;
        }

        public ConnectionPoint Source { get; private set; }
        public ConnectionPoint Target { get; private set; }
        public FreeformActivityDesigner ParentDesigner { get; internal set; }
    }

    public class ConnectorEventArgs : EventArgs
    {
        public ConnectorEventArgs(Connector connector)
        {
            Connector = connector;
        }

        public Connector Connector { get; private set; }
    }

    /// <summary>
    /// Lays its children out freely, joined by connectors that the host adds and removes.
    /// </summary>
    public class FreeformActivityDesigner : CompositeActivityDesigner
    {
        private readonly List<Connector> m_connectors = new List<Connector>();

        public ReadOnlyCollection<Connector> Connectors
        {
            get { return m_connectors.AsReadOnly(); }
        }

        public virtual bool CanExpandCollapse
        {
            get { return false; }
        }

        public Connector AddConnector(ConnectionPoint source, ConnectionPoint target)
        {
            Connector connector = new Connector(source, target);
            connector.ParentDesigner = this;
            m_connectors.Add(connector);
            OnConnectorAdded(new ConnectorEventArgs(connector));
            return connector;
        }

        public void RemoveConnector(Connector connector)
        {
            m_connectors.Remove(connector);
            OnConnectorRemoved(new ConnectorEventArgs(connector));
        }

        protected virtual void OnConnectorAdded(ConnectorEventArgs e)
        {
        }

        protected virtual void OnConnectorRemoved(ConnectorEventArgs e)
        {
        }

        protected virtual void OnConnectorChanged(ConnectorEventArgs e)
        {
        }
    }
}
