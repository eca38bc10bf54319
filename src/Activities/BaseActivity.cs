/*
 * Base activity that several activities here derive from. It only sets the default Name
 * "BaseActivity" and ties the type to BaseActivityDesigner, so every subclass without its own
 * designer gets the standard drawing in the workflow designer.
 */
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Workflow.ComponentModel;
using System.Workflow.ComponentModel.Compiler;
using System.Workflow.ComponentModel.Design;
using System.Workflow.ComponentModel.Serialization;
using System.Workflow.Activities;
using System.Diagnostics;

namespace Fensanix.Foundation.Wwf.Activities
{
    [Designer(typeof(BaseActivityDesigner), typeof(IDesigner))]
    public class BaseActivity : Activity
    {
        [DebuggerNonUserCode]
        private void InitializeComponent()
        {
            this.Name = "BaseActivity";
        }

        public BaseActivity()
            : base()
        {
            this.InitializeComponent();
        }
    }
}
