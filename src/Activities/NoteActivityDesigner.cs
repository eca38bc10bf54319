/*
 * Draws a note as a yellow rectangle with a message icon, showing the note's Message as its text,
 * with a minimum size of 150 by 75. When the designed activity is not a NoteActivity, the base
 * Text is shown instead. A null Message is shown as an empty string.
 */
using System;
using System.ComponentModel.Design;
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
using Fensanix.Foundation.Drawing.Resources;

namespace Fensanix.Foundation.Wwf.Activities
{
    public partial class NoteActivityDesigner : BaseActivityDesigner
    {
        protected override ColorSet ColorSet {
            get { return ColorSetProvider.Yellow; }
        }

        public override Image Image {
            get { return ImagePool.Message; }
            protected set { base.Image = value; }
        }

        public override string Text {
            get {
                NoteActivity activity = this.Activity as NoteActivity;
                if (activity == null) { return base.Text; }
                // Null is mapped to String.Empty, so DrawText always receives a string.
                return (activity.Message == null ? String.Empty : activity.Message);
            }
            protected set {
                base.Text = value;
            }
        }
        
        /// <summary>
        /// A fixed minimum of 150 by 75 px, which visual resizing cannot shrink below.
        /// </summary>
        public override Size MinimumSize {
            get {
                return new Size(150, 75);
            }
        }
    }
}
