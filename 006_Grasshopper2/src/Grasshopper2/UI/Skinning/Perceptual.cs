using System;
using Eto.Drawing;
using Grasshopper2.Types.Colour;

namespace Grasshopper2.UI.Skinning
{
	/// <summary>
	/// The one place a skin's colour math is defined: lightness, hue and chroma movements are made in
	/// Oklab, the same way, by every <see cref="Skinning.Modifier"/>.
	/// </summary>
	/// <remarks>
	/// Why Oklab and not HSV: saturated primaries have very different perceived lightness, so the same
	/// lightness change means different things depending on the colour it is applied to. An L axis defined
	/// by perceived lightness lets that axis be held constant while the hue moves.
	/// </remarks>
	internal static class Perceptual
	{
		public static void ToOklab( Colour colour, out double l, out double a, out double b, out float alpha )
		{
			var lab = colour.WithSpace( Space.Oklab );

			l     = lab[ 0 ];
			a     = lab[ 1 ];
			b     = lab[ 2 ];
			alpha = lab.Alpha;
		}

		/// <summary>
		/// Lightness is clamped to 0..1 first. Out-of-gamut colours then lose chroma but keep their
		/// lightness and hue.
		/// </summary>
		public static Colour FromOklab( double l, double a, double b, float alpha )
		{
			l = Math.Max( 0, Math.Min( 1, l ) );

			// Shrink towards the lightness axis until the colour is reachable — losing saturation is the
			// least visible way to fail.
			if ( InGamut( l, a, b ) ) return Colour.FromOklab( l, a, b, alpha );

			// 24 halvings find the largest usable chroma fraction to within about 1/16,000,000 of
			// the original.
			const int steps = 24;
			// Zero chroma is a grey at lightness l, which is always reachable once l lies in 0..1.
			// That makes low a safe starting answer.
			var       low   = 0.0;    // known reachable, because l alone is
			var       high  = 1.0;

			for ( var i = 0; i < steps; i++ )
			{
				var mid = 0.5 * ( low + high );
				// Only in-gamut results raise low, so the colour returned always passes InGamut.
				if ( InGamut( l, a * mid, b * mid ) ) low  = mid;
				else                                  high = mid;
			}

			return Colour.FromOklab( l, a * low, b * low, alpha );
		}

		private static bool InGamut( double l, double a, double b )
		{
			ColourConversions.Oklab_RgbLinear( l, a, b, out var r, out var g, out var bb );
			// The small tolerance stops rounding noise from pushing exact edge colours, such as
			// pure white, out of gamut.
			return r >= -0.0001 && r <= 1.0001
			    && g >= -0.0001 && g <= 1.0001
			    && bb >= -0.0001 && bb <= 1.0001;
		}
	}
}
