/*
 * Draws a send-message activity in the designer as a trapezium with the MailForward image from the
 * shared image pool.
 */
using System.ComponentModel.Design;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Design;
using System.Workflow.ComponentModel.Design;
using Fensanix.Foundation.Drawing;
using Fensanix.Foundation.Drawing.Resources;

namespace Fensanix.Foundation.Wwf.Activities
{
    public class SendMessageActivityDesigner : BaseActivityDesigner
    {
        /// <summary>
        /// GetBodyPath
        /// </summary>
        /// <param name="borders"></param>
        /// <returns></returns>
        protected override System.Drawing.Drawing2D.GraphicsPath GetBodyPath(Rectangle borders)
        {
            return ShapeProvider.Trapezium(borders);
        }
        /// <summary>
        /// Image associated with this activity.
        /// </summary>
        public override Image Image
        {
            get
            {
                // The getter always returns the pooled MailForward image, so whatever the setter
                // passes to the base is not what this designer reports.
                return ImagePool.MailForward;
            }
            protected set
            {
                base.Image = value;
            }
        }

    }
}
