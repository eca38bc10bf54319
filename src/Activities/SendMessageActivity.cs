/*
 * Activity that passes its Message to the host's IMessageService when it executes, then completes.
 * The message is an ordinary instance dependency property, so it can differ per workflow instance.
 * The service is looked up in the execution context, so it must be available from the runtime
 * before this activity runs.
 */
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Diagnostics;
using System.Reflection;
using System.Workflow.ComponentModel;
using System.Workflow.ComponentModel.Compiler;
using System.Workflow.ComponentModel.Design;
using System.Workflow.ComponentModel.Serialization;
using System.Workflow.Activities;

using Fensanix.Foundation.Messages;
using Fensanix.Foundation.Diagnostics;
using Fensanix.Foundation.Wwf;
using Fensanix.Foundation.Wwf.LocalServices;

namespace Fensanix.Foundation.Wwf.Activities
{
    [Designer(typeof(SendMessageActivityDesigner), typeof(IDesigner))]
    public class SendMessageActivity : BaseActivity
    {
        private static ILog s_log = LogProvider.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType); 

        public SendMessageActivity()
            : base()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Registered without metadata options, so unlike ConditionCaseActivity.Condition its value
        /// lives on the running instance and can change during execution.
        /// </summary>
        public static readonly DependencyProperty MessageProperty = DependencyProperty.Register("Message", typeof(Message), typeof(SendMessageActivity));

        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Description("The message to send")]
        [Category("Message")]
        public Message Message {
            get { return (Message)this.GetValue(MessageProperty); }
            set { this.SetValue(MessageProperty, value); }
        }

        protected override ActivityExecutionStatus Execute(ActivityExecutionContext executionContext)
        {
            // The service is resolved from the execution context each time the activity runs, not
            // cached.
            IMessageService messageService = executionContext.GetService<IMessageService>();
            // A missing service is reported as error 20002 and thrown as FensanixException instead
            // of failing on a null reference.
            if (messageService == null) {
                throw new FensanixException(FensanixErrors.ExpectedServiceNotAvailable(s_log, typeof(IMessageService)));
            }

            // The Message is handed over as it is, even when null; nothing here checks it.
            messageService.SendMessageToWorld(this.Message);

            // Closed is returned as soon as the call returns, so the activity does not wait for
            // any reply.
            return ActivityExecutionStatus.Closed;
        }        
        
        [DebuggerNonUserCode]
        private void InitializeComponent()
        {
            this.Name = "SendMessageActivity";
        }
    }
}
