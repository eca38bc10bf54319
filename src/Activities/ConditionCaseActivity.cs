/*
 * Case branch that is selected when a configurable ActivityCondition evaluates to true. The
 * condition is held in a metadata dependency property, so it is set in the workflow definition
 * rather than on each instance. Matches evaluates it with this activity and the given execution
 * context, logging each outcome. A missing condition, a thrown exception or a false result all
 * give false.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Reflection;
using System.Workflow.Activities;
using System.Workflow.ComponentModel;

using Fensanix.Foundation.Diagnostics;

namespace Fensanix.Foundation.Wwf.Activities
{
    public class ConditionCaseActivity : CaseActivity
    {
        private static readonly ILog s_log = LogProvider.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Registered with DependencyPropertyOptions.Metadata, so the value belongs to the workflow
        /// definition and cannot be changed on a running instance.
        /// </summary>
        public static readonly DependencyProperty ConditionProperty = DependencyProperty.Register("Condition", typeof(ActivityCondition), typeof(ConditionCaseActivity), new PropertyMetadata(DependencyPropertyOptions.Metadata));

        [Description("The condition that will be evaluated")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Browsable(true)]
        public ActivityCondition Condition {
            get { return (ActivityCondition)this.GetValue(ConditionProperty); }
            set { this.SetValue(ConditionProperty, value); }
        }

        public override bool Matches(SwitchActivity switchActivity, ActivityExecutionContext context) {
            const string LOG_HEADER = "Matches -- ";
            
            s_log.Debug(LOG_HEADER + "Start");

            // A case without a condition simply does not match; evaluation is never attempted.
            if (this.Condition == null) {
                s_log.Debug(LOG_HEADER + "No match -- Condition is null");
                return false;
            }
            
            bool conditionResult = false;
            // Any exception from evaluation is logged as a warning and treated as no match, so it
            // does not propagate out of Matches.
            try {
                conditionResult = this.Condition.Evaluate(this, context);
            }
            catch (Exception ex) {
                s_log.Warn(LOG_HEADER + "No match -- An exception was thrown while evaluating the condition:", ex);
                return false;
            }

            if (conditionResult == false) {
                s_log.Debug(LOG_HEADER + "No match -- Condition evaluated to false");
                return false;
            }

            s_log.Debug(LOG_HEADER + "Match -- Condition evaluated to true");
            return true;
        }
    }
}
