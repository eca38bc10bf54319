using System.Drawing;

namespace Fensanix.Foundation.Drawing
{
    public static class PenProvider
    {
        /// <summary>
        /// A pen of the given width drawing with BrushProvider's gradient over the bounds.
        /// </summary>
        public static Pen GradientPen(Color from, Color to, float width, Rectangle bounds)
        {
            using (Brush brush = BrushProvider.GradientBrush(from, to, bounds))
            {
                return new Pen(brush, width);
            }
        }
    }
}
