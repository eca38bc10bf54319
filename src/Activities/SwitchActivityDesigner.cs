/*
 * Draws a switch activity as an orange diamond with no image. It uses the same diamond as
 * DecisionActivityDesigner but a different colour set, and it draws no edge labels.
 */
using System.ComponentModel.Design;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Workflow.ComponentModel.Design;
using Fensanix.Foundation.Drawing;
using System.Workflow.ComponentModel;
using Fensanix.Foundation.Drawing.Resources;

namespace Fensanix.Foundation.Wwf.Activities
{
    public class SwitchActivityDesigner : BaseActivityDesigner
    {
        #region BaseActivityDesigner Overrides
        protected override ColorSet ColorSet
        {
            get
            {
                return ColorSetProvider.Orange;
            }
        }       
        protected override GraphicsPath GetBodyPath(Rectangle borders)
        {
            return ShapeProvider.Diamond(borders);
        }
        #endregion
        /// <summary>
        /// Image associated with this activity.
        /// </summary>
        public override System.Drawing.Image Image
        {
            get
            {
                // The getter returns null regardless of what the setter stores in the base.
                return null;
            }
            protected set
            {
                base.Image = value;
            }
        }        
    }
}
