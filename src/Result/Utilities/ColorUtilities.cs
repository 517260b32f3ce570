/*
 * Converts packed ARGB integers to System.Drawing colors and to the text form of a matching WPF
 * brush, and builds by reflection a cached list of the colors exposed as static properties of
 * Color. GetColors fills the cache on its first call and hands back that same list afterwards.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;

namespace Brimerel.MIP.UI.SessionModule.Result.Utilities
{
    public static class ColorUtilities
    {
        private static List<Color> _colors;
        public static Color GetColor(int argb)
        {
            return Color.FromArgb(argb);
        }

        public static string GetBrushName(int argb)
        {
            var c = GetColor(argb);
            // The WPF brush's ToString gives the color as hex text, so 0xFF0000FF comes out as
            // "#FF0000FF".
            return new System.Windows.Media.SolidColorBrush(){Color = System.Windows.Media.Color.FromArgb(c.A,c.R,c.G,c.B)}.ToString();
        }

        public static IList<Color> GetColors()
        {
            InitColors();
            return _colors;
        }

        private static void InitColors()
        {
            // A list that has already been built is kept, so reflection runs at most once while
            // the field stays set.
            if (_colors != null) return;
            _colors = new List<Color>();
            BindingFlags bindingFlags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static;
            PropertyInfo[] props = typeof(Color).GetProperties(bindingFlags);
            foreach (PropertyInfo prop in props)
            {
                // Static properties need no instance, hence the null target.
                Color c = (Color)prop.GetValue(null,null);
                _colors.Add(c);
            }
        }
    }
}
