using System.ComponentModel.Design;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Design;
using System.Workflow.ComponentModel.Design;

namespace Fensanix.Foundation.Wwf.Activities
{
    /// <summary>
    /// Draws the note step with the note shape; everything else comes from BaseActivityDesigner.
    /// </summary>
    public partial class NoteActivityDesigner : BaseActivityDesigner
    {
        /// <summary>
        /// Function inherited by BaseActivityDesigner. This function is mostly to create a Body shape.
        /// </summary>
        /// <param name="borders"></param>
        /// <returns></returns>
        protected override GraphicsPath GetBodyPath(Rectangle borders)
        {
            return Fensanix.Foundation.Drawing.ShapeProvider.Note(borders);
        }
    }
}
