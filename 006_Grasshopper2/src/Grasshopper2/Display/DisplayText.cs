/*
 * Wraps either a Text3d or a TextDot together with an optional colour read from the meta data. The
 * dot constructor also turns font aliases and a font size from meta data into dot settings. Each
 * constructor sets only one of Text and Dot and leaves the other null.
 */
using System;
using System.Drawing;

using Eto.Drawing;

using Grasshopper2.Data.Meta;
using Grasshopper2.Extensions;

using Rhino.Display;
using Rhino.Geometry;

using StandardFonts = Grasshopper2.Eto.Drawing.StandardFonts;

namespace Grasshopper2.Display
{
	public struct DisplayText
	{
		public DisplayText(Text3d text, MetaData meta)
        {
			// A null text throws here, before any meta data is read.
			this.Text = text ?? throw new ArgumentNullException(nameof(text));
			this.Dot = null;
			this.HasColour = false;
			this.Colour = System.Drawing.Color.Black;

			// The colour is looked up under either of the two spelling keys; if neither is found,
			// HasColour stays false and Colour stays black.
			if (!meta.IsNullOrEmpty() &&
				meta.Get(StandardNames.Display.Colour,
				StandardNames.Display.Color, out global::Eto.Drawing.Color c))
            {
				this.Colour = c.ToGdi();
				HasColour = true;
            }
        }

		public DisplayText(TextDot dot, MetaData meta)
		{
			Text = null;
			// The dot is duplicated so that the font face and height set below change the copy and
			// not the caller's dot.
			Dot = (TextDot)dot.Duplicate();

			string fam = StandardFonts.Mono().FamilyName;
			// Font names are matched case-insensitively against generic aliases; any other name is
			// used unchanged as the family name.
			if (meta.TryGet(StandardNames.Display.Font, out string? alt))
				fam = alt!.ToLowerInvariant() switch
				{
					"mono" or
					"monospace" or
					"fixed" or
					"fixedwidth" or
					"fixed width" => StandardFonts.Mono().FamilyName,

					"sans" or
					"sansserif" or
					"sans-serif" or
					"sans serif" => StandardFonts.Sans().FamilyName,

					"serif" => StandardFonts.Serif().FamilyName,
					"script" => StandardFonts.Script().FamilyName,

					_ => alt!,
				};
			Dot.FontFace = fam;

			int fht = 12;
			// An integer size is tried first, then a double rounded to the nearest integer, and
			// both are clipped to 2..100. For example, 150.6 becomes 151 and then 100; with no
			// size the height stays 12.
			if (meta.TryGet(StandardNames.Display.FontSize, out int fz))
				fht = fz.Clip(2, 100);
			else if (meta.TryGet(StandardNames.Display.FontSize, out double ff))
				fht = ((int)Math.Round(ff)).Clip(2, 100);
			Dot.FontHeight = fht;

			this.HasColour = false;
			this.Colour = System.Drawing.Color.Black;

			if (!meta.IsNullOrEmpty() &&
				meta.Get(StandardNames.Display.Colour,
				StandardNames.Display.Color, out global::Eto.Drawing.Color c))
			{
				this.Colour = c.ToGdi();
				HasColour = true;
			}
		}

		public readonly Text3d Text;
		public readonly TextDot Dot;
		public bool HasColour { get; set; }
		public System.Drawing.Color Colour { get; set; }
	}
}
