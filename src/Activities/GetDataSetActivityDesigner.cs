/*
 * Designer for GetDataSetActivity that keeps the standard drawing and lets the activity itself
 * adjust the properties shown in the property grid. After the base filtering, the property
 * dictionary is passed to the activity's GetPropertyDescriptors.
 */
using System.Collections;
using System.Drawing.Design;
using System.Drawing.Drawing2D;
using System.Workflow.ComponentModel;
using System.Workflow.ComponentModel.Compiler;
using System.Workflow.ComponentModel.Design;
using System.Workflow.Runtime;
using System.Workflow.Activities;
using System.Workflow.Activities.Rules;

namespace Fensanix.Foundation.Wwf.Activities
{
    public class GetDataSetActivityDesigner : BaseActivityDesigner
    {
        protected override void PreFilterProperties(IDictionary properties)
        {
            // Base filtering runs first, so the activity's changes are applied on top of the
            // standard property set.
            base.PreFilterProperties(properties);

            GetDataSetActivity activity = this.Activity as GetDataSetActivity;
            activity.GetPropertyDescriptors(properties);
        }
    }
}
