using System;
using System.Workflow.Activities;
using System.Workflow.ComponentModel;
using System.Workflow.Runtime;
using Fensanix.Foundation.Messages;

namespace Fensanix.Foundation.Wwf.LocalServices 
{
  /// <summary>
  /// A local service that provides mesaging between workflows or a workflow and the caller world.
  /// </summary>
    [ExternalDataExchange()]
    public interface IMessageService
    {
        /// <summary>
        /// Event if the world has to send a message to a workflow instance
        /// </summary>
        event EventHandler<MessageServiceEventArgs> NewMessageForWorkflow;
        /// <summary>
        /// Send a generic message to the world
        /// </summary>
        /// <param name="message"></param>
        void SendMessageToWorld(Message message);
    }
}
