/*
 * Fills the workflow runtime's persistence service role without storing anything. Saving instance
 * state only writes an info log, and unlocking only logs as well. Loading instance state, and
 * saving or loading completed context activities, throw NotSupportedException. UnloadOnIdle
 * returns false, which keeps idle instances in memory instead of having them persisted and
 * unloaded.
 */
using System;
using System.Workflow.ComponentModel;
using System.Workflow.Runtime.Hosting;

using Fensanix.Foundation.Diagnostics;

namespace Fensanix.Foundation.Wwf.Runtime.Hosting
{
    public class DummyPersistenceService : WorkflowPersistenceService
    {
        #region Non-public fields

        private static readonly ILog   s_log = LogProvider.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        #endregion

        #region WorkflowPersistenceService Members

        protected override Activity LoadCompletedContextActivity(Guid scopeId, Activity outerActivity)
        {
            throw new NotSupportedException();
        }

        protected override Activity LoadWorkflowInstanceState(Guid instanceId)
        {
            throw new NotSupportedException();
        }

        protected override void SaveCompletedContextActivity(Activity activity)
        {
            throw new NotSupportedException();
        }

        protected override void SaveWorkflowInstanceState(Activity rootActivity, bool unlock)
        {
            // The unlock flag and the root activity are ignored; no state is written anywhere.
            s_log.Info("Save workflow instance state is called but nothing is saved because this is a dummy persistence service.");
        }

        protected override bool UnloadOnIdle(Activity activity)
        {
            // Disable unloading workflow instances on idle.
            return false;
        }

        protected override void UnlockWorkflowInstanceState(Activity rootActivity)
        {
            s_log.Info("The workflow instance state is unlocked.");
        }
        #endregion
    }
}
