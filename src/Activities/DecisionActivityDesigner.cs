/*
 * Draws a decision activity in the workflow designer as a diamond with a true label and a false
 * label beside it. OnPaint sets the drawing styles and draws the body. It then draws both edge
 * labels, the true one in dark green and the false one in dark red, and finally the main text.
 * Each label sits on the edge the activity names for it, at a point GetEdgeTextAnchor works out
 * from the current Borders, so the labels follow the shape when it is resized.
 */
using System.ComponentModel.Design;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Workflow.ComponentModel.Design;
using Fensanix.Foundation.Drawing;

namespace Fensanix.Foundation.Wwf.Activities
{
    public class DecisionActivityDesigner : BaseActivityDesigner
    {
        /// <summary>
        /// Defaults
        /// </summary>
        private static class Defaults
        {
            /// <summary>
            /// These insets keep text clear of the diamond's slanted sides. The main text rectangle
            /// loses 26 px of width and 8 px of height, and edge labels sit this far in from their
            /// edge.
            /// </summary>
            public const int TEXT_OFFSET_HEIGHT = 8;
            public const int TEXT_OFFSET_WIDTH = 26;

            public static readonly Color COLOR_EDGE_TEXT_TRUE = Color.DarkGreen;
            public static readonly Color COLOR_EDGE_TEXT_FALSE = Color.DarkRed;
            public static readonly Font FONT_EDGE_TEXT = new Font("Verdana", 6.0f);
        }

        public override Size MinimumSize
        {
            get
            {
                return new Size(150, 50);
            }
        }
        protected override GraphicsPath GetBodyPath(Rectangle borders)
        {
            return ShapeProvider.Diamond(borders);
        }
        protected override Rectangle TextRectangle
        {
            get
            {
                // Keeps the top-left corner of Borders and only shrinks width and height, so at
                // the 150 by 50 minimum size the text area is 124 by 42.
                return new
                    Rectangle(Borders.Left, Borders.Top, Borders.Width - Defaults.TEXT_OFFSET_WIDTH,
                        Borders.Height - Defaults.TEXT_OFFSET_HEIGHT);
            }
        }
        protected override void OnPaint(ActivityDesignerPaintEventArgs e)
        {
            BaseActivityDesigner.SetDrawingStyles(e.Graphics);
            DrawBody(e.Graphics);

            DecisionActivity decisionActivity = this.Activity as DecisionActivity;
            // The cast yields null for any other activity type, and that null is passed to
            // Validate.IsNotNull before either edge is read.
            Validate.IsNotNull(decisionActivity, "decisionActivity");

            this.DrawEdgeText(e.Graphics, decisionActivity.TrueEdge, decisionActivity.TrueText, 
                Defaults.COLOR_EDGE_TEXT_TRUE);
            this.DrawEdgeText(e.Graphics, decisionActivity.FalseEdge, decisionActivity.FalseText, 
                Defaults.COLOR_EDGE_TEXT_FALSE);
            // The main text is drawn last, on top of the body and both edge labels.
            this.DrawText(e.Graphics);
        }

        private void DrawEdgeText(Graphics graphics, DesignerEdges edge, string text, Color color)
        {
            PointF textAnchor = this.GetEdgeTextAnchor(edge);

            // The anchor is a single point, so centering both ways puts the middle of the label on
            // that point.
            StringFormat format = new StringFormat();
            format.Alignment = StringAlignment.Center;
            format.LineAlignment = StringAlignment.Center;
            format.Trimming = StringTrimming.EllipsisCharacter;

            using (Brush brush = new SolidBrush(color))
            {
                graphics.DrawString(text, Defaults.FONT_EDGE_TEXT, brush, textAnchor, format);
            }

            format.Dispose();
        }

        /// <summary>
        /// Tests the flags in the order Top, Right, Bottom and otherwise falls back to Left. A
        /// combined value such as Top|Right is therefore labelled at the top, and None lands on the
        /// left. With Borders at (0,0) and size 150 by 50, Top gives (75, 8), Right (124, 25),
        /// Bottom (75, 42) and Left (26, 25).
        /// </summary>
        private PointF GetEdgeTextAnchor(DesignerEdges edge)
        {
            // Top
            if ((edge & DesignerEdges.Top) == DesignerEdges.Top)
            {
                return new PointF(Borders.Left + (Borders.Width / 2), Borders.Top + Defaults.TEXT_OFFSET_HEIGHT);
            }
            // Right
            if ((edge & DesignerEdges.Right) == DesignerEdges.Right)
            {
                return new PointF(Borders.Right - Defaults.TEXT_OFFSET_WIDTH, Borders.Top + 
                    (Borders.Height / 2));
            }
            // Bottom
            if ((edge & DesignerEdges.Bottom) == DesignerEdges.Bottom)
            {
                return new PointF(Borders.Left + (Borders.Width / 2), Borders.Bottom - Defaults.TEXT_OFFSET_HEIGHT);
            }
            // Left
            return new PointF(Borders.Left + Defaults.TEXT_OFFSET_WIDTH, Borders.Top + 
                (Borders.Height / 2));
        }
    }
}
