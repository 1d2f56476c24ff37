/*
 * Extension helpers that set a Font's Style, either to the resolution-independent style string or
 * to another font's style; null fonts are skipped, and each returns its input for chaining.
 */
using Eto.Drawing;
using Grasshopper2.Extensions;

namespace Grasshopper2.Eto.Drawing
{
    internal static class TextRendering
    {
        public const string ResolutionIndependentStyle = "rhino-resolution-independent-text";

        public static Font WithResolutionIndependentText(this Font font)
        {
            if (font is not null)
                font.Style = ResolutionIndependentStyle;
            return font;
        }

        public static Font WithStyleOf(this Font font, Font source)
        {
            if (font is not null && source is not null)
                font.Style = source.Style;
            return font;
        }
    }
}
