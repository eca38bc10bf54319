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
    /// The end activity designer uses a red stop sign image to represent an endpoint.
    /// </remarks>
    public class FinishActivityDesigner : TerminatorActivityDesigner
    {
        #region Properties
        /// <summary>
        /// Uses the Fensanix.Foundation.Drawing.Resources.ImagePool.MediaStop image.
        /// </summary>
        public override System.Drawing.Image Image
        {
            get
            {
                // The getter always returns the shared stop image, so any value assigned through
                // the setter is stored in the base but never shown by this designer.
                return ImagePool.MediaStop;
            }
            protected set
            {
                base.Image = value;
            }
        }
        #endregion
    }
}
