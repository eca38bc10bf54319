/*
 * Holds four colours fixed at construction, the two ends of a fill gradient and the two ends of a
 * border gradient, behind read-only properties.
 */
using System.Drawing;

namespace Fensanix.Foundation.Drawing
{
    /// <summary>
    /// The dark and light ends of a shape's fill and border gradients.
    /// </summary>
    public class ColorSet
    {
        private readonly Color m_fillColorDark;
        private readonly Color m_fillColorLight;
        private readonly Color m_borderColorDark;
        private readonly Color m_borderColorLight;

        /// <summary>
        /// Arguments go in the order fill dark, fill light, border dark, border light; nothing
        /// checks that the dark one is darker.
        /// </summary>
        public ColorSet(Color fillColorDark, Color fillColorLight, Color borderColorDark, Color borderColorLight)
        {
            m_fillColorDark = fillColorDark;
            m_fillColorLight = fillColorLight;
            m_borderColorDark = borderColorDark;
            m_borderColorLight = borderColorLight;
        }

        public Color FillColorDark { get { return m_fillColorDark; } }
        public Color FillColorLight { get { return m_fillColorLight; } }
        public Color BorderColorDark { get { return m_borderColorDark; } }
        public Color BorderColorLight { get { return m_borderColorLight; } }
    }
}
