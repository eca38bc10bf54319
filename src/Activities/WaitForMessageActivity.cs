/*
 * Waits for the NewMessageForWorkflow event of IMessageService and exposes the delivered message.
 * The constructor fixes InterfaceType and EventName, and both are hidden from the property grid
 * and from serialization, so the designer does not offer them for editing. When the event arrives,
 * OnInvoked copies the message from MessageServiceEventArgs into Message before the base handling
 * runs.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Workflow.ComponentModel;
using System.Workflow.ComponentModel.Compiler;
using System.Workflow.ComponentModel.Design;
using System.Workflow.ComponentModel.Serialization;
using System.Workflow.Activities;
using System.Diagnostics;
using System.Reflection;
using Fensanix.Foundation.Messages;
using Fensanix.Foundation.Wwf.LocalServices;

namespace Fensanix.Foundation.Wwf.Activities
{
    [Designer(typeof(WaitForMessageActivityDesigner), typeof(IDesigner))]
    public class WaitForMessageActivity : HandleExternalEventActivity
    {
        private static class Definitions
        {
            public const string IMESSAGESERVICE_EVENT_NAME = "NewMessageForWorkflow";
        }
        
        [DebuggerNonUserCode]
        private void InitializeComponent()
        {
            Name = "WaitForMessage";
        }

        public WaitForMessageActivity()
            : base()
        {
            // InterfaceType is set before EventName, so the event name refers to a member of an
            // already chosen interface.
            this.InterfaceType = typeof(IMessageService);

            // Reflection confirms that IMessageService declares an event with exactly this name
            // before the name is used.
            Validate.IsNotNull(typeof(IMessageService).GetEvent(Definitions.IMESSAGESERVICE_EVENT_NAME), "IMessageService event NewMessageForWorkflow");
            EventName = Definitions.IMESSAGESERVICE_EVENT_NAME;            

            InitializeComponent();
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public override Type InterfaceType
        {
            get { return base.InterfaceType; }
            set { base.InterfaceType = value; }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public override string EventName
        {
            get { return base.EventName; }
            set { base.EventName = value; }
        }

        public static readonly DependencyProperty MessageProperty = DependencyProperty.Register("Message", typeof(Message), typeof(WaitForMessageActivity));

        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Description("The received mesage")]
        [Category("Message")]
        public Message Message {
            get { return (Message)this.GetValue(MessageProperty); }
            // Private setter, so the value comes only from a received event.
            private set { this.SetValue(MessageProperty, value); }
        }
        
        protected override void OnInvoked(EventArgs e)
        {
            // Event data of any other type sets Message to null, so no value from an earlier event
            // is carried over.
            MessageServiceEventArgs args = e as MessageServiceEventArgs;
            if (args != null)
            {
                this.Message = args.Message;
            }
            else {
                this.Message = null;
            }
            
            // The message is assigned before the base call, so it is already set when the base
            // processing of the event runs.
            base.OnInvoked(e);
        }
    }
}
