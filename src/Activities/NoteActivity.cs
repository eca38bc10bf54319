/*
 * Defines a note activity that holds only a free-text message and names itself "NoteActivity";
 * NoteActivityDesigner draws it.
 */
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Diagnostics;
using System.Workflow.ComponentModel;

namespace Fensanix.Foundation.Wwf.Activities
{
    [Designer(typeof(NoteActivityDesigner), typeof(IDesigner))]
    public class NoteActivity : BaseActivity
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public NoteActivity()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Message.
        /// </summary>
        public string Message
        {
            get
            {
                // The message is returned exactly as it was set, and it is null until something
                // sets it.
                return m_message;
            }
            set
            {
                m_message = value;
            }
        }

        [DebuggerNonUserCode]
        private void InitializeComponent()
        {
            this.Name = "NoteActivity";
        }

        /// <summary>
        /// Message.
        /// </summary>
        private string m_message;
    }

}
