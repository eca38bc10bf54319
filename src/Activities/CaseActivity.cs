/*
 * Base for case branches evaluated against a SwitchActivity: Matches reports whether this case
 * applies in a given execution context, and Prepare is a hook that receives the switch. The
 * default Matches never matches and the default Prepare does nothing, so a subclass must override
 * Matches for the case to be selectable. Running the case itself completes at once.
 */
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Diagnostics;
using System.Drawing.Design;
using System.Workflow.Activities;
using System.Workflow.ComponentModel;
using System.Workflow.ComponentModel.Compiler;
using System.Workflow.ComponentModel.Design;
using System.Workflow.ComponentModel.Serialization;

using Fensanix.Foundation.Diagnostics;

namespace Fensanix.Foundation.Wwf.Activities
{
    [Designer(typeof(CaseActivityDesigner), typeof(IDesigner))]
    public class CaseActivity : BaseActivity
    {        
        [DebuggerNonUserCode]
        private void InitializeComponent() {
            this.Name = "CaseActivity";
        }

        public CaseActivity()
            : base() {
            InitializeComponent();
        }

        /// <summary>
        /// Returns false for every switch, so a plain CaseActivity is never selected.
        /// </summary>
        public virtual bool Matches(SwitchActivity switchActivity, ActivityExecutionContext context) {
            Validate.IsNotNull(switchActivity, "switchActivity");

            return false;
        }

        public virtual void Prepare(SwitchActivity switchActivity) {
            Validate.IsNotNull(switchActivity, "switchActivity");

            return;
        }

        /// <summary>
        /// The case does no work of its own when it runs; it reports Closed immediately.
        /// </summary>
        protected override ActivityExecutionStatus Execute(ActivityExecutionContext executionContext) {
            return ActivityExecutionStatus.Closed;
        }
    }
}
