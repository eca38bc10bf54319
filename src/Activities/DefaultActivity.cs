/*
 * Defines the default activity, whose constructor only names it "DefaultActivity";
 * DefaultActivityDesigner draws it.
 */
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Diagnostics;
using System.Workflow.ComponentModel;

namespace Fensanix.Foundation.Wwf.Activities
{
    [Designer(typeof(DefaultActivityDesigner), typeof(IDesigner))]
    public class DefaultActivity : BaseActivity
    {
        public DefaultActivity()
        {
            this.InitializeComponent();
        }        

        [DebuggerNonUserCode]
        private void InitializeComponent()
        {
            this.Name = "DefaultActivity";
        }
    }    
}
