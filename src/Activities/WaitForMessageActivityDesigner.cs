/*
 * Draws wait-for-message activities as green trapezia with a mail icon, keeping the base layout
 * for the icon and the text.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using Fensanix.Foundation.Drawing;
using Fensanix.Foundation.Drawing.Resources;

namespace Fensanix.Foundation.Wwf.Activities
{
    public class WaitForMessageActivityDesigner : BaseActivityDesigner
	{
        protected override ColorSet ColorSet {
            get { return ColorSetProvider.Green; }
        }

        protected override GraphicsPath GetBodyPath(Rectangle borders)
        {
            return ShapeProvider.Trapezium(borders);
        }

        public override Image Image {
            get { return Foundation.Drawing.Resources.ImagePool.Mail; }
            protected set { base.Image = value; }
        }
    }
}
