/*
 * Fixed palette for splash backgrounds, borders, tabs, hover states and the updates-available
 * background, defined once as static readonly colors.
 */
using System.Drawing;

namespace RhinoSplash
{
    internal static class UiColors
    {
        public static readonly Color Background = Color.WhiteSmoke;
        public static readonly Color Border = Color.DarkGray;
        public static readonly Color Foreground = Color.White;
        public static readonly Color ActiveTabColor = Color.White;
        public static readonly Color InactiveTabColor = Color.WhiteSmoke;
        /// <summary>
        /// Slightly darker than WhiteSmoke (245) so a hovered tab stands out.
        /// </summary>
        public static readonly Color TabHoverColor = Color.FromArgb(235, 235, 235);
        public static readonly Color UpdatesAvailableBackground = Color.FromArgb(255, 253, 235);
        public static readonly Color ThumbnailHoverBackground = Color.LightBlue;
    }
}
