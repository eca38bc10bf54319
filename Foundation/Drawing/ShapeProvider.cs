/*
 * Builds outlines that fit a given rectangle; every method returns a new GraphicsPath, which the
 * caller owns and should dispose. Straight-sided shapes go through Polygon, which closes the
 * figure, while RoundedRect joins four corner arcs and Note adds a second, open figure for its
 * fold.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Fensanix.Foundation.Drawing
{
    /// <summary>
    /// Closed shapes that fit inside the given bounds.
    /// </summary>
    public static class ShapeProvider
    {
        public static GraphicsPath Rectangle(Rectangle bounds)
        {
            GraphicsPath path = new GraphicsPath();
            path.AddRectangle(bounds);
            return path;
        }

        public static GraphicsPath Circle(Rectangle bounds)
        {
            GraphicsPath path = new GraphicsPath();
            path.AddEllipse(bounds);
            return path;
        }

        public static GraphicsPath Diamond(Rectangle bounds)
        {
            // Integer division rounds the centre down: bounds (0, 0, 101, 51) give the centre (50,
            // 25).
            int centerX = bounds.Left + bounds.Width / 2;
            int centerY = bounds.Top + bounds.Height / 2;
            return Polygon(new Point(centerX, bounds.Top), new Point(bounds.Right, centerY),
                new Point(centerX, bounds.Bottom), new Point(bounds.Left, centerY));
        }

        /// <summary>
        /// Wide at the top, narrowed by a quarter of the height on each side at the bottom.
        /// </summary>
        public static GraphicsPath Trapezium(Rectangle bounds)
        {
            // Example: bounds 100 wide and 40 high give an inset of 10, so the bottom edge runs
            // from Left + 10 to Right - 10.
            int inset = bounds.Height / 4;
            return Polygon(new Point(bounds.Left, bounds.Top), new Point(bounds.Right, bounds.Top),
                new Point(bounds.Right - inset, bounds.Bottom), new Point(bounds.Left + inset, bounds.Bottom));
        }

        public static GraphicsPath RoundedRect(Rectangle bounds, int radius)
        {
            // The corner circle's diameter is twice the radius, clamped to the shorter side and to
            // at least 1: a 100x30 box with radius 20 gets 30, and radius 0 gets 1.
            int diameter = Math.Max(1, Math.Min(2 * radius, Math.Min(bounds.Width, bounds.Height)));
            GraphicsPath path = new GraphicsPath();
            // Arcs run clockwise from the top-left corner; within one figure each arc is joined to
            // the previous one by a straight line, which draws the straight sides.
            path.AddArc(bounds.Left, bounds.Top, diameter, diameter, 180, 90);
            path.AddArc(bounds.Right - diameter, bounds.Top, diameter, diameter, 270, 90);
            path.AddArc(bounds.Right - diameter, bounds.Bottom - diameter, diameter, diameter, 0, 90);
            path.AddArc(bounds.Left, bounds.Bottom - diameter, diameter, diameter, 90, 90);
            path.CloseFigure();
            return path;
        }

        /// <summary>
        /// A rectangle whose top right corner is folded over.
        /// </summary>
        public static GraphicsPath Note(Rectangle bounds)
        {
            // Example: an 80x60 box gives a fold of 15, cutting the corner from (Right - 15, Top)
            // to (Right, Top + 15).
            int fold = Math.Min(bounds.Width, bounds.Height) / 4;
            GraphicsPath path = Polygon(new Point(bounds.Left, bounds.Top), new Point(bounds.Right - fold, bounds.Top),
                new Point(bounds.Right, bounds.Top + fold), new Point(bounds.Right, bounds.Bottom), new Point(bounds.Left, bounds.Bottom));
            // StartFigure puts the fold lines in their own open figure, so they aren't joined to
            // the closed outline.
            path.StartFigure();
            path.AddLines(new Point[] { new Point(bounds.Right - fold, bounds.Top), new Point(bounds.Right - fold, bounds.Top + fold), new Point(bounds.Right, bounds.Top + fold) });
            return path;
        }

        private static GraphicsPath Polygon(params Point[] points)
        {
            GraphicsPath path = new GraphicsPath();
            path.AddPolygon(points);
            return path;
        }
    }
}
