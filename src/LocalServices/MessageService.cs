using System;
using System.Workflow.Activities;
using System.Workflow.Runtime;
using Fensanix.Foundation.Messages;
using Fensanix.Foundation.Diagnostics;

namespace Fensanix.Foundation.Wwf.LocalServices
{
    /// <summary>
    /// The host calls SendMessageToWorkflow and workflows call SendMessageToWorld. Each call raises
    /// the matching event synchronously on the caller's thread, and does nothing when nobody has
    /// subscribed.
    /// </summary>
    public class MessageService : IMessageService
    {
        /// <summary>
        /// Event if the world has to send a message to a workflow instance
        /// </summary>
        public event EventHandler<MessageServiceEventArgs> NewMessageForWorkflow;
        /// <summary>
        /// Event if a workflow wants to send a message to the world
        /// </summary>
        public event EventHandler<MessageServiceEventArgs> NewMessageForWorld;

        /// <summary>
        /// Send a generic message to a workflow
        /// </summary>
        /// <param name="workflowId"></param>
        /// <param name="message"></param>
        public void SendMessageToWorkflow(Guid workflowId, Message message)
        {
            this.OnNewMessageForWorkflow(workflowId, message);
        }
        /// <summary>
        /// Send a generic message to the world
        /// </summary>
        /// <param name="message"></param>
        public void SendMessageToWorld(Message message)
        {
            // Reads the id of the workflow instance running on the current thread, so this must be
            // called from inside a running workflow.
            Guid workflowId = WorkflowEnvironment.WorkflowInstanceId;
            this.OnNewMessageForWorld(workflowId, message);
        }
        /// <summary>
        /// Raise NewMessageForWorkflow event
        /// </summary>
        /// <param name="workflowId">Caller workflow id</param>
        /// <param name="message">the generic message</param>
        private void OnNewMessageForWorkflow(Guid workflowId, Message message)
        {
            if (this.NewMessageForWorkflow == null)
                return;
            MessageServiceEventArgs messageServiceArgs = new MessageServiceEventArgs(workflowId, message);
            // The sender is null here, while NewMessageForWorld passes this service. Handlers must
            // take the target workflow id from the event args.
            this.NewMessageForWorkflow(null, messageServiceArgs);
        }
        /// <summary>
        /// Rise NewMessageForWorld event
        /// </summary>
        /// <param name="workflowId">Caller workflow id</param>
        /// <param name="message">the generic message</param>
        private void OnNewMessageForWorld(Guid workflowId, Message message)
        {
            if (this.NewMessageForWorld == null)
                return;
            MessageServiceEventArgs messageServiceArgs = new MessageServiceEventArgs(workflowId, message);
            NewMessageForWorld(this, messageServiceArgs);
        }        
    }
}
