/*
 * Reads mesh preview settings (glow, colour and face hatching) out of optional metadata. It keeps
 * defaults of zero glow, black and flat hatching, and sets a Has flag for each setting the
 * metadata supplies. It holds no drawing code.
 */
using Grasshopper.Data.Meta;
using Grasshopper.Extensions;
using Rhino;
using Rhino.DocObjects;
using System;
using System.Drawing;
using static Grasshopper.Data.Meta.StandardNames;

namespace Grasshopper.Preview
{
    public struct DisplayMesh
    {
        public readonly Rhino.Geometry.Mesh Mesh;
        public readonly FaceKind Kind;

        public DisplayMesh(Rhino.Geometry.Mesh mesh, FaceKind kind, MetaData meta)
        {
            Mesh = mesh ?? throw new ArgumentNullException("mesh");
            Kind = kind;

            // Set defaults
            Glow = 0;
            Colour = Color.Black;
            Style = FaceHatching.Flat;

            HasGlow = false;
            HasStyle = false;
            HasColour = false;

            // Deserialize metadata
            if (!meta.IsNullOrEmpty())
            {
                // Glow: Numeric
                if (meta.Get(Display.Glow, out double g))
                {
                    // Glow is clipped to 0..100, so a metadata value of 150 stores 100 and -5
                    // stores 0.
                    Glow = (float)g.Clip(0, 100);
                    HasGlow = true;
                }

                // Colour: Diffuse or Colour or Color
                if (meta.Get(Display.Diffuse, out Eto.Drawing.Color colour))
                  (HasColour, Colour) = (true, colour.ToGdi());
                else
                  if (meta.Get(Display.Colour, Display.Color, out colour))
                    (HasColour, Colour) = (true, colour.ToGdi());

                // Style
                if (meta.Get(Display.Style, out object style)
                    && Display.ParseFaceStyle(style, out FaceHatching fs))
                  (HasStyle, Style) = (true, fs);
            }
        }

        public bool HasColour { get; set; }
        public Color Colour { get; set; }

        public readonly bool HasGlow;
        public readonly bool HasStyle;
        public readonly float Glow;

        public readonly FaceHatching Style;
    }
}
