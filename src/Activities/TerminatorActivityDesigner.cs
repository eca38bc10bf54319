using System.Drawing;
using System.Drawing.Drawing2D;

using Fensanix.Foundation.Drawing;
using Fensanix.Foundation.Wwf;

namespace Fensanix.Foundation.Wwf.Activities
{
    /// <summary>
    /// The base class for terminator ( either start/endpoint ) activity designers.
    /// </summary>
    /// <remarks>
    /// Purpose: The terminator activity has a different visual shape. 
    ///         -It is round, hence the rounded rectangle shape.
    ///         -The start point activity has a green arrow play symbol as its image. The end point has a red stop sign image.
    /// </remarks>
    public class TerminatorActivityDesigner : BaseActivityDesigner
    {
        /// <summary>
        /// Layout constants in pixels for the terminator icon: a 16x16 image placed 12 pixels right
        /// and 12 pixels down from the shape's top-left corner.
        /// </summary>
        private static class Defaults
        {
            public const int IMAGE_OFFSET_X = 12;
            public const int IMAGE_OFFSET_Y = 12;
            public const int IMAGE_WIDTH = 16;
            public const int IMAGE_HEIGHT = 16;
        }
        #region Protected methods
        /// <summary>
        /// Returns a shape path for the designers. It differs from the base class by being an rounded rectangle.
        /// </summary>
        protected override GraphicsPath GetBodyPath(Rectangle borders)
        {
            // A corner radius of half the height makes the short sides fully round. For example, a
            // 40-pixel-high border gives a radius of 20, producing a pill shape.
            return ShapeProvider.RoundedRect(borders, borders.Height / 2);
        }
        #endregion

        #region Properties
        /// <summary>
        /// Returns a ColorSetProvider.Gray.
        /// </summary>
        protected override ColorSet ColorSet
        {
            get
            {
                return ColorSetProvider.Gray;
            }
        }

        protected override System.Drawing.Rectangle ImageRectangle
        {
            get
            {
                // The image position follows Borders, so it moves with the shape. For example,
                // borders at (100, 50) put the image at (112, 62), 16x16.
                return new Rectangle(Borders.Left + Defaults.IMAGE_OFFSET_X, Borders.Top + Defaults.IMAGE_OFFSET_Y, Defaults.IMAGE_WIDTH, Defaults.IMAGE_HEIGHT);
            }
        }
        #endregion
    }
}
