/*
 * Draws case activities as orange circles with no icon by default. Its own Defaults shadow the
 * base constants only for ImageRectangle, which moves the icon to 15 px from the left edge.
 * TextRectangle is still computed by the base class from the 3 px offset, so subclasses that add
 * an icon share that text layout.
 */
using System.Drawing;
using System.Drawing.Design;
using System.Drawing.Drawing2D;
using System.Workflow.ComponentModel;
using System.Workflow.ComponentModel.Design;
using System.Workflow.ComponentModel.Serialization;
using System.Workflow.Activities;
using System.Workflow.ComponentModel.Compiler;
using System.Workflow.Activities.Rules;
using System.Workflow.ComponentModel.Design.Serialization;
using System.Workflow.Runtime;
using Fensanix.Foundation.Drawing;

namespace Fensanix.Foundation.Wwf.Activities
{
    public class CaseActivityDesigner : BaseActivityDesigner
    {
        private static class Defaults
        {
            public const int IMAGE_AREA_WIDTH = 16;
            public const int IMAGE_AREA_HEIGHT = 16;
            public const int IMAGE_OFFSET_X = 15;
            public const int IMAGE_OFFSET_Y = 3;
        }

        protected override ColorSet ColorSet {
            get { return ColorSetProvider.Orange; }
        }

        /// <summary>
        /// For example, Location (100, 50) gives an icon box of (115, 53, 16, 16), compared with
        /// (103, 53, 16, 16) in the base designer.
        /// </summary>
        protected override Rectangle ImageRectangle {
            get { return new Rectangle(this.Location.X + Defaults.IMAGE_OFFSET_X, this.Location.Y + Defaults.IMAGE_OFFSET_Y, Defaults.IMAGE_AREA_WIDTH, Defaults.IMAGE_AREA_HEIGHT); }
        }

        protected override GraphicsPath GetBodyPath(Rectangle borders) {
            return ShapeProvider.Circle(borders);
        }

        /// <summary>
        /// Returning null makes DrawImage skip the icon. ProcessMessageActivityDesigner overrides
        /// this to supply one.
        /// </summary>
        public override Image Image {
            get { return null; }
            protected set { base.Image = value; }
        }
    }
}
