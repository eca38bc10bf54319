/*
 * Shows the default activity in the designer the way a case activity is shown, but with the Help2
 * image.
 */
using System.ComponentModel.Design;
using System.Drawing;
using System.Drawing.Design;
using System.Workflow.ComponentModel.Design;
using Fensanix.Foundation.Drawing.Resources;

namespace Fensanix.Foundation.Wwf.Activities
{
    public class DefaultActivityDesigner : CaseActivityDesigner
    {        
        /// <summary>
        /// Image associated with this activity.
        /// </summary>
        public override Image Image
        {
            get
            {
                // The getter always returns the pooled Help2 image, so a value stored through the
                // setter is not what this designer reports.
                return ImagePool.Help2;
            }            
            protected set
            {
                base.Image = value;
            }
        }
    }    
}
