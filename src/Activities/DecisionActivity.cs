/*
 * Two-way decision node whose Result picks between a true path and a false path. It also describes
 * how its connections are laid out: input at the top edge, true leaving from the bottom with the
 * label "YES", and false leaving from the right with the label "NO". All of these are virtual and
 * may be overridden by subclasses. Result is hidden from the property grid and from serialization,
 * and only this class or its subclasses can set it.
 */
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Diagnostics;
using System.Workflow.ComponentModel;
using System.Workflow.ComponentModel.Design;

namespace Fensanix.Foundation.Wwf.Activities
{
    [Designer(typeof(DecisionActivityDesigner), typeof(IDesigner))]
    public class DecisionActivity : Activity
    {
        private bool m_result;

        private static class Defaults
        {
            public const string TEXT_TRUE = "YES";
            public const string TEXT_FALSE = "NO";
        }

        [DebuggerNonUserCode]
        private void InitializeComponent()
        {
            this.Name = "DecisionActivity";
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        protected internal bool Result
        {
            get { return this.m_result; }
            protected set { this.m_result = value; }
        }

        public DecisionActivity()
            : base()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The edge values are DesignerEdges flags, so each one names a side of the designer's
        /// bounds.
        /// </summary>
        protected internal virtual DesignerEdges IncomingEdge {
            get { return DesignerEdges.Top; }
        }

        protected internal virtual DesignerEdges TrueEdge {
            get { return DesignerEdges.Bottom; }
        }

        protected internal virtual DesignerEdges FalseEdge {
            get { return DesignerEdges.Right; }
        }

        protected internal virtual string TrueText {
            get { return Defaults.TEXT_TRUE; }
        }

        protected internal virtual string FalseText {
            get { return Defaults.TEXT_FALSE; }
        }
    }
}
