using System.Drawing;
using System.Drawing.Drawing2D;

namespace Fensanix.Foundation.Drawing
{
    public static class BrushProvider
    {
        /// <summary>
        /// A vertical linear gradient over the bounds, from the top colour to the bottom one.
        /// </summary>
        public static Brush GradientBrush(Color from, Color to, Rectangle bounds)
        {
            return new LinearGradientBrush(bounds, from, to, LinearGradientMode.Vertical);
        }
    }
}
