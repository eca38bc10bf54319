/*
 * Defines a switch activity whose constructor only sets its name to "Switch";
 * SwitchActivityDesigner draws it.
 */
using System.Diagnostics;
using System.Workflow.ComponentModel;
using System.Workflow.ComponentModel.Design;
using System.ComponentModel.Design;
using Fensanix.Foundation.Diagnostics;
using System.ComponentModel;

namespace Fensanix.Foundation.Wwf.Activities
{
    [Designer(typeof(SwitchActivityDesigner), typeof(IDesigner))]
    public class SwitchActivity : BaseActivity
    {        
        /// <summary>
        /// Each new instance starts with the same name until it is renamed.
        /// </summary>
        [DebuggerNonUserCode]
        private void InitializeComponent()
        {
            this.Name = "Switch";
        }
        public SwitchActivity()
        {
            this.InitializeComponent();                     
        }       
    }
}
