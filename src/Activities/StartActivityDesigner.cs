using System.Drawing;
using System.Drawing.Drawing2D;

using Fensanix.Foundation.Drawing;
using Fensanix.Foundation.Drawing.Resources;
using Fensanix.Foundation.Wwf;

namespace Fensanix.Foundation.Wwf.Activities
{
    /// <summary>
    /// Based off of the TerminatorActivityDesigner.
    /// </summary>
    /// <remarks>
    /// The start designer uses a green arrow as its image to represent a start point.
    /// </remarks>
    public class StartActivityDesigner : TerminatorActivityDesigner
    {
        #region Properties
        /// <summary>
        /// Uses the Fensanix.Foundation.Drawing.Resources.ImagePool.MediaPlayGreen image.
        /// </summary>
        public override System.Drawing.Image Image
        {
            get
            {
                // The getter always returns the shared green play image, so any value assigned
                // through the setter is stored in the base but never shown by this designer.
                return ImagePool.MediaPlayGreen;
            }
            protected set
            {
                base.Image = value;
            }
        }
        #endregion
    }
}
