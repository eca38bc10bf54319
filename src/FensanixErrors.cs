/*
 * Factory methods for the errors of the workflow layer. Each one pairs a fixed code from
 * FensanixErrorCodes with a message template and passes both, with the caller's logger and any
 * arguments for the template, to the foundation-level CreateError. Callers such as
 * SendMessageActivity wrap the result in a FensanixException and throw it.
 */
using System;
using Fensanix.Foundation;
using Fensanix.Foundation.Diagnostics;
using System.Workflow.ComponentModel;

namespace Fensanix.Foundation.Wwf
{
	public static class FensanixErrors
	{
        public static FensanixError NoStartActivity(ILog log) {
            return Fensanix.Foundation.FensanixErrors.CreateError(log, FensanixErrorCodes.NoStartActivity, "No start activity was found on the workflow instance");
        }

        public static FensanixError MultipleStartActivities(ILog log) {
            return Fensanix.Foundation.FensanixErrors.CreateError(log, FensanixErrorCodes.MultipleStartActivities, "More than 1 start activity was found on the workflow.");
        }

        public static FensanixError ExpectedServiceNotAvailable(ILog log, Type expectedService) {
            // The missing service's Type supplies {0} in the message.
            return Fensanix.Foundation.FensanixErrors.CreateError(log, FensanixErrorCodes.ExpectedServiceNotAvailable, "The workflow communication service could not be found: {0}", expectedService);
        }

        public static FensanixError LastActivityNoFinishActivity(ILog log, string activityQualifiedName) {
            // The activity's qualified name is passed as a string for {0}.
            return Fensanix.Foundation.FensanixErrors.CreateError(log, FensanixErrorCodes.LastActivityNoFinishActivity, "The activity '{0}' was the last activity in the workflow, but it is no FinishActivity.", activityQualifiedName);
        }

        public static FensanixError FoundNoSuccessorForSwitchActivity(ILog log, string activityQualifiedName) {
            // Covers the case where no case activity matches and no default activity exists
            // either; the switch's qualified name supplies {0}.
            return Fensanix.Foundation.FensanixErrors.CreateError(log, FensanixErrorCodes.FoundNoSuccessorForSwitchActivity, "The switch activity '{0}' has no matching case activity and no default activity.", activityQualifiedName);
        }

        public static FensanixError ExceptionInWorkflow(ILog log, string workflowType, Guid workflowInstanceId, Exception exception)
        {
            // Workflow type, instance id and exception supply placeholders {0}, {1} and {2}, in
            // that order.
            return Fensanix.Foundation.FensanixErrors.CreateError(log, FensanixErrorCodes.ExceptionInWorkflow, "There was an exception when executing the workflow of type '{0}' with ID '{1}'. The exception is: '{2}'", workflowType, workflowInstanceId, exception);
        }
    }
}
