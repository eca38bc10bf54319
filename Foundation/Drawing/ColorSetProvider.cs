/*
 * Five shared colour sets, built once when the class is first used, so every caller gets the same
 * immutable instances.
 */
using System.Drawing;

namespace Fensanix.Foundation.Drawing
{
    /// <summary>
    /// The colour sets the designers paint with.
    /// </summary>
    public static class ColorSetProvider
    {
        /// <summary>
        /// Example: Blue fills from SteelBlue to AliceBlue and borders from Navy to CornflowerBlue.
        /// </summary>
        public static readonly ColorSet Blue = new ColorSet(Color.SteelBlue, Color.AliceBlue, Color.Navy, Color.CornflowerBlue);
        public static readonly ColorSet Orange = new ColorSet(Color.DarkOrange, Color.Moccasin, Color.Chocolate, Color.SandyBrown);
        public static readonly ColorSet Yellow = new ColorSet(Color.Gold, Color.LightYellow, Color.DarkGoldenrod, Color.Khaki);
        public static readonly ColorSet Gray = new ColorSet(Color.DarkGray, Color.WhiteSmoke, Color.DimGray, Color.Silver);
        public static readonly ColorSet Green = new ColorSet(Color.MediumSeaGreen, Color.Honeydew, Color.DarkGreen, Color.LightGreen);
    }
}
