using System.Windows.Media;

namespace sriModernUI
{
    public static class ColorHelper
    {
        private static readonly Color[] mPalette =
        {
            Colors.Red, Colors.Lime, Colors.DeepSkyBlue, Colors.Orange, Colors.Magenta, Colors.Yellow,
            Colors.Cyan, Colors.White, Colors.HotPink, Colors.YellowGreen, Colors.Coral, Colors.MediumPurple,
        };

        /// <summary>A distinct line colour for each index, repeating after the palette's length.</summary>
        public static Color CreateColorByIndex(int index)
        {
            return mPalette[Math.Abs(index) % mPalette.Length];
        }
    }
}
