/*
 * Draws message-processing cases as orange circles, like the other case designers, but with a mail
 * icon. It also lets ProcessMessageActivity extend the property grid. Whenever the activity
 * changes, its type descriptor is refreshed, so the grid rebuilds any properties that depend on
 * current values.
 */
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Design;
using System.Workflow.ComponentModel;
using System.Workflow.ComponentModel.Design;
using System.Workflow.ComponentModel.Serialization;
using System.Workflow.Activities;
using System.Workflow.ComponentModel.Compiler;
using System.Workflow.Activities.Rules;
using System.Workflow.ComponentModel.Design.Serialization;
using System.Workflow.Runtime;
using Fensanix.Foundation.Drawing.Resources;

namespace Fensanix.Foundation.Wwf.Activities
{
    public class ProcessMessageActivityDesigner : CaseActivityDesigner
    {
        public override Image Image {
            get { return ImagePool.Mail; }
            protected set { base.Image = value; }
        }

        protected override void PreFilterProperties(IDictionary properties)
        {
            base.PreFilterProperties(properties);

            ProcessMessageActivity activity = this.Activity as ProcessMessageActivity;
            activity.GetPropertyDescriptors(properties);
        }

        protected override void OnActivityChanged(ActivityChangedEventArgs e)
        {
            base.OnActivityChanged(e);

            // TypeDescriptor.Refresh drops the cached descriptors for this activity, so the next
            // PreFilterProperties pass sees its current state.
            TypeDescriptor.Refresh(e.Activity);
        }
    }
}
