/*
 * Event data that carries a Message to one workflow instance, identified by the Guid passed to the
 * base ExternalDataEventArgs. It is marked serializable because external event data is queued into
 * the workflow runtime. WaitForMessageActivity reads Message from it.
 */
using System;
using Fensanix.Foundation.Diagnostics;
using Fensanix.Foundation.Messages;
using System.Workflow.Activities;

namespace Fensanix.Foundation.Wwf.LocalServices
{
    [Serializable]
    public class MessageServiceEventArgs : ExternalDataEventArgs
    {
        private Message m_message;

        public MessageServiceEventArgs(Guid workflowId, Message message)
            : base(workflowId)
        {
            // The message is stored as given and may be null.
            m_message = message;
        }

        public Message Message
        {
            get { return m_message; }
            set { m_message = value; }
        }
    }
}
