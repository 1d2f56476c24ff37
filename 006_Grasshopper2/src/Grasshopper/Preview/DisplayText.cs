/*
 * Packages either a 3D text or a text dot together with a preview colour read from metadata.
 * Exactly one of Text and Dot is set, depending on which constructor runs. The dot constructor
 * works on a duplicate of the dot and rewrites its font face and height from metadata before
 * reading the colour.
 */
using Eto.Drawing;
using Grasshopper.Data.Meta;
using Grasshopper.Extensions;
using Rhino;
using Rhino.Display;
using Rhino.Geometry;
using System;
using System.Drawing;
using static Grasshopper.Data.Meta.StandardNames;
using Color = System.Drawing.Color;

namespace Grasshopper.Preview
{
    public struct DisplayText
    {
        public readonly Text3d Text;
        public readonly TextDot Dot;

        public DisplayText(Text3d text, MetaData meta)
        {
            Text = text ?? throw new ArgumentNullException("text");
            Dot = null;

            HasColour = false;
            Colour = Color.Black;

            // Decorate settings from metadata.
            if (!meta.IsNullOrEmpty())
            {
                // Colour: Colour or Color
                if (meta.Get(Display.Colour, Display.Color, out Eto.Drawing.Color colour))
                  (HasColour, Colour) = (true, colour.ToGdi());
            }
        }

        public DisplayText(TextDot dot, MetaData meta)
        {
            Text = null;
            // Duplicating keeps the font changes off the caller's dot. A null dot fails at
            // Duplicate with a NullReferenceException rather than an ArgumentNullException.
            Dot = (TextDot)dot.Duplicate();

            // Make sure the typeface is sane.
            var font = StandardFonts.Mono(FontSize.Normal, Eto.Drawing.FontStyle.Bold).FamilyName;

            if (meta.TryGet(Display.Font, out string face))
            {
                // Generic family names, matched without regard to case, map to the standard bold
                // fonts. For example, "Sans Serif" becomes the sans family name, while any other
                // string, such as a specific face name, is passed through unchanged.
                font = face.ToLowerInvariant() switch
                {
                    "mono" or "monospace" or "fixed" or "fixedwidth" or "fixed width" => StandardFonts.Mono(FontSize.Normal, Eto.Drawing.FontStyle.Bold).FamilyName,
                    "sans" or "sansserif" or "sans-serif" or "sans serif" => StandardFonts.Sans(FontSize.Normal, Eto.Drawing.FontStyle.Bold).FamilyName,
                    "serif" => StandardFonts.Serif(FontSize.Normal, Eto.Drawing.FontStyle.Bold).FamilyName,
                    "script" => StandardFonts.Script(FontSize.Normal, Eto.Drawing.FontStyle.Bold).FamilyName,

                    // Fallback
                    _ => face
                };
            }

            Dot.FontFace = font;

            // Get preferred font size.
            var px = 12;

            // An integer size is clipped to 2..100. Failing that, a floating size is rounded first
            // and then clipped, so 7.6 becomes 8 and 250.0 becomes 100. With neither entry the dot
            // uses 12.
            if (meta.TryGet(Display.FontSize, out int size))
              px = size.Clip(2, 100);
            else
              if (meta.TryGet(Display.FontSize, out double value))
                px = ((int)Math.Round(value)).Clip(2, 100);

            Dot.FontHeight = px;

            HasColour = false;
            Colour = Color.Black;

            if (!meta.IsNullOrEmpty())
            {
                if (meta.Get(Display.Colour, Display.Color, out Eto.Drawing.Color colour))
                  (HasColour, Colour) = (true, colour.ToGdi());
            }
        }

        public bool HasColour { get; set; }
        public Color Colour { get; set; }
    }
}
