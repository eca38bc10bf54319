/*
 * Marks the entry point of a workflow. It derives from Activity directly rather than from
 * BaseActivity, uses StartActivityDesigner as both its designer and its root designer, sets the
 * default Name "Start", and on execution only logs a debug line before closing.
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
    [Designer(typeof(StartActivityDesigner), typeof(IDesigner))]
    [Designer(typeof(StartActivityDesigner), typeof(IRootDesigner))]
    public class StartActivity : Activity
    {
        /// <summary>
        /// One logger per type, named after the declaring type that reflection finds when the
        /// static field is initialized.
        /// </summary>
        private static ILog s_log = LogProvider.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        [DebuggerNonUserCode]
        private void InitializeComponent()
        {
            this.Name = "Start";
        }

        public StartActivity()
            : base()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Closing at once lets the activities that follow proceed without waiting on any event.
        /// </summary>
        protected override ActivityExecutionStatus Execute(ActivityExecutionContext executionContext)
        {
            s_log.Debug("Execute");
            return ActivityExecutionStatus.Closed;
        }
    }
}
