/*
 * Draws an activity in the workflow designer as a filled, outlined shape, with an optional 16x16
 * icon near its top-left corner and its text centered to the right of the icon. OnPaint sets
 * smoothing and ClearType text first, then paints the body, the image and the text in that order,
 * so the icon and the text sit on top of the body. Subclasses change the look through virtual
 * hooks: ColorSet picks the gradient colors, GetBodyPath the outline, and the Image and
 * ImageRectangle overrides the icon. Visual resizing is on, so all geometry is derived from the
 * current Location and Size.
 */
using System.Drawing;
using System.Drawing.Design;
using System.Drawing.Drawing2D;
using System.Workflow.ComponentModel;
using System.Workflow.ComponentModel.Compiler;
using System.Workflow.ComponentModel.Design;
using System.Workflow.Runtime;
using System.Workflow.Activities;
using System.Workflow.Activities.Rules;
using Fensanix.Foundation.Drawing;

namespace Fensanix.Foundation.Wwf.Activities
{
    public class BaseActivityDesigner : ActivityDesigner
    {
        /// <summary>
        /// Bounds of the designer in the same coordinates as Location. The body path, both
        /// gradients and the text area are all computed from it on each paint.
        /// </summary>
        protected Rectangle Borders {
            get { return new Rectangle(this.Location.X, this.Location.Y, this.Size.Width, this.Size.Height); }
        }
        
        protected override void OnPaint(ActivityDesignerPaintEventArgs e)
        {
            Validate.IsNotNull(e, "e");

            // Rendering modes are set first because they only affect drawing calls made after them
            // on this Graphics.
            SetDrawingStyles(e.Graphics);
            DrawBody(e.Graphics);
            DrawImage(e.Graphics);
            DrawText(e.Graphics);
        }

        /// <summary>
        /// Fixed 16x16 icon box, inset 3 px from the top-left corner; for example, Location (100,
        /// 50) gives (103, 53, 16, 16).
        /// </summary>
        protected override Rectangle ImageRectangle {
            get { return new Rectangle(this.Location.X + Defaults.IMAGE_OFFSET_X, this.Location.Y + Defaults.IMAGE_OFFSET_Y, Defaults.IMAGE_AREA_WIDTH, Defaults.IMAGE_AREA_HEIGHT); }
        }

        protected override Rectangle TextRectangle
        {
            // The text area skips IMAGE_OFFSET_X + IMAGE_AREA_WIDTH = 19 px. For example, a
            // designer at X 100 with width 120 gives text from X 119 with width 101 and the full
            // height. It always uses this class's offsets, even when a subclass moves the icon.
            get { return new Rectangle(this.Borders.X + Defaults.IMAGE_OFFSET_X + Defaults.IMAGE_AREA_WIDTH, this.Borders.Y, this.Borders.Width - (Defaults.IMAGE_OFFSET_X + Defaults.IMAGE_AREA_WIDTH), this.Borders.Height); }
        }

        /// <summary>
        /// Hook for the body outline; the default is a plain rectangle over the borders. DrawBody
        /// disposes whatever path this returns.
        /// </summary>
        protected virtual GraphicsPath GetBodyPath(Rectangle borders)
        {
            return ShapeProvider.Rectangle(borders);
        }

        /// <summary>
        /// Single source of colors; the four color properties below all read from it, so one
        /// override recolors fill and border together.
        /// </summary>
        protected virtual ColorSet ColorSet {
            get { return ColorSetProvider.Blue; }
        }
        
        protected Color FillColorDark {
            get { return this.ColorSet.FillColorDark; }
        }

        protected Color FillColorLight {
            get { return this.ColorSet.FillColorLight; }
        }

        protected Color BorderColorDark {
            get { return this.ColorSet.BorderColorDark; }
        }

        protected Color BorderColorLight {
            get { return this.ColorSet.BorderColorLight; }
        }
        
        protected virtual void DrawBody(Graphics graphics)
        {
            Validate.IsNotNull(graphics, "graphics");

            // The fill runs from light to dark and the border pen from dark to light, both across
            // Borders. The path is filled first and then stroked, so the fill does not cover the
            // border line. All three GDI objects are disposed when their using blocks end.
            using (Brush fillBrush = BrushProvider.GradientBrush(this.FillColorLight, this.FillColorDark, Borders)) {
                using (Pen borderPen = PenProvider.GradientPen(this.BorderColorDark, this.BorderColorLight, Defaults.BORDER_WIDTH, Borders)) {
                    using (GraphicsPath path = this.GetBodyPath(this.Borders)) {
                        graphics.FillPath(fillBrush, path);
                        graphics.DrawPath(borderPen, path);
                    }
                }
            }
        }

        protected virtual void DrawText(Graphics graphics)
        {
            Validate.IsNotNull(graphics, "graphics");

            // Converted to RectangleF because the DrawString overload that takes a layout
            // rectangle and a StringFormat needs floats.
            RectangleF rect = new RectangleF(this.TextRectangle.X, this.TextRectangle.Y, this.TextRectangle.Width, this.TextRectangle.Height);
            
            StringFormat stringFormat = new StringFormat();
            stringFormat.Alignment = StringAlignment.Center;
            stringFormat.LineAlignment = StringAlignment.Center;
            // Text is centered both ways in the text rectangle and cut with an ellipsis when it
            // does not fit.
            stringFormat.Trimming = StringTrimming.EllipsisCharacter;

            using (Brush brush = new SolidBrush(Defaults.COLOR_BODY_TEXT)) {
                graphics.DrawString(this.Text, Defaults.FONT_BODY_TEXT, brush, rect, stringFormat);
            }

            stringFormat.Dispose();
        }

        protected virtual void DrawImage(Graphics graphics)
        {
            Validate.IsNotNull(graphics, "graphics");

            // When there is no image, nothing is drawn, but TextRectangle still leaves the icon
            // gap.
            Image img = this.Image;
            if (img == null) { return; }
            graphics.DrawImage(img, this.ImageRectangle);
        }

        protected static void SetDrawingStyles(Graphics graphics)
        {
            Validate.IsNotNull(graphics, "graphics");

            graphics.SmoothingMode = SmoothingMode.HighQuality;
            graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
        }

        protected override bool EnableVisualResizing {
            get { return true; }
        }
        
        /// <summary>
        /// Layout and text constants read by the geometry and drawing members. The color and font
        /// are static, so one instance of each is shared by all designers of this type.
        /// </summary>
        private static class Defaults
        {
            public static readonly Color COLOR_BODY_TEXT = Color.Black;
            public static readonly Font FONT_BODY_TEXT = new Font("Verdana", 8.0f);
            public const int IMAGE_AREA_WIDTH = 16;
            public const int IMAGE_AREA_HEIGHT = 16;
            public const int IMAGE_OFFSET_X = 3;
            public const int IMAGE_OFFSET_Y = 3;
            public const float BORDER_WIDTH = 2f;
        }
    }
}
