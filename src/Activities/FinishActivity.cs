/*
 * Marks the end of a workflow. It registers FinishActivityDesigner both as its designer and as its
 * root designer, sets the default Name "Finish", and on execution only logs a debug line before
 * closing.
 */
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Workflow.ComponentModel;
using System.Workflow.ComponentModel.Compiler;
using System.Workflow.ComponentModel.Design;
using System.Workflow.ComponentModel.Serialization;
using System.Workflow.Activities;
using System.Diagnostics;

using System.Reflection;


using Fensanix.Foundation.Diagnostics;
using Fensanix.Foundation.Wwf;

namespace Fensanix.Foundation.Wwf.Activities
{
    [Designer(typeof(FinishActivityDesigner), typeof(IDesigner))]
    [Designer(typeof(FinishActivityDesigner), typeof(IRootDesigner))]
    public class FinishActivity : BaseActivity
    {
        /// <summary>
        /// One logger per type, named after the declaring type that reflection finds when the
        /// static field is initialized.
        /// </summary>
        private static ILog s_log = LogProvider.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        [DebuggerNonUserCode]
        private void InitializeComponent()
        {
            this.Name = "Finish";            
        }

        public FinishActivity()
            : base()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Closing immediately lets the workflow complete without waiting on any event.
        /// </summary>
        protected override ActivityExecutionStatus Execute(ActivityExecutionContext executionContext)
        {
            s_log.Debug("Execute");
            return ActivityExecutionStatus.Closed;
        }
    }
}
