/*
 * Parses, applies and writes back a fixed set of skin value modifiers. TryParse splits a line into
 * words and picks a modifier by its lowercased first word. It range-checks the amount, mostly
 * through Unary, and builds one of the nested sealed subclasses, whose constructors clamp again.
 * Most colour modifiers convert the colour to Oklab through Perceptual, change components and
 * convert back, while Scale and Offset work on numbers. Mix and CopyHue read another value through
 * the resolve callback, report it in Dependencies, can bake it into a constant with
 * WithoutReferences, and write it back out through ToText.
 */
using System;
using System.Globalization;
using Grasshopper2.Types.Colour;

namespace Grasshopper2.UI.Skinning
{
	/// <summary>
	/// A change made on top of a value that is inherited. Every modifier names what it changes, so a
	/// definition can always be explained back in words.
	/// </summary>
	/// <remarks>
	/// Modifiers are <b>closed</b>. Skinning is deliberately not a scripting language: the modifiers below
	/// are all there are, and each one round-trips through its own line of text.
	/// </remarks>
	public abstract class Modifier
	{
		/// <summary>
		/// A private constructor is reachable only from nested types, so the subclasses below are
		/// the only ones that can exist.
		/// </summary>
		private Modifier() { }

		/// <summary>What the modified value is.</summary>
		public abstract PropertyType Kind { get; }

		/// <summary>Properties whose value is read when the modifier is applied.</summary>
		public virtual PropertyId[] Dependencies => Array.Empty<PropertyId>();

		/// <summary>The same modifier with <paramref name="resolve"/> folded in. Only modifiers that read
		/// other properties have anything to fold.</summary>
		public virtual Modifier WithoutReferences( Func<PropertyId, SkinValue> resolve ) => this;

		/// <summary>
		/// The resolve callback is only read by Mix and CopyHue, to fetch the value their operand
		/// refers to; the others ignore it.
		/// </summary>
		public abstract SkinValue Apply( SkinValue value, Func<PropertyId, SkinValue> resolve );

		/// <summary>The round-trip form, exactly as it appears in a <c>.ghskin</c> line.</summary>
		public abstract string ToText();

		/// <summary>
		/// Delegating to ToText makes interpolation and debugger views show the same text a skin
		/// line would contain.
		/// </summary>
		public override string ToString() => ToText();

		/// <summary><c>false</c> with an explanation if <paramref name="text"/> is not a modifier.</summary>
		public static bool TryParse( string text, out Modifier modifier, out string error )
		{
			// Both outs are cleared up front because every return path, including the early
			// failures, must leave them assigned.
			modifier = null;
			error    = null;

			// A null line is treated as empty, and runs of spaces or tabs collapse, so " luminance
			// +20% " yields exactly two words.
			var words = ( text ?? string.Empty ).Trim().Split( new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries );
			if ( words.Length == 0 ) { error = "Empty modifier."; return false; }

			var name  = words[ 0 ];
			// Matching is on the lowercased name, so "LUMINANCE" and "Luminance" parse alike; the
			// original spelling is kept for the error text.
			var kind  = name.ToLowerInvariant();

			switch ( kind )
			{
				// Each unary case passes its accepted range: Luminance and Contrast -100..100,
				// Foreground and Opacity 0..100, Saturation from -100 up, Scale from 0 up, Hue any
				// integer.
				case "luminance":  return Unary( words, -100, 100, v => new Luminance( v ), out modifier, out error );
				case "saturation": return Unary( words, -100, int.MaxValue, v => new Saturation( v ), out modifier, out error );
				case "hue":        return Unary( words, int.MinValue, int.MaxValue, v => new Hue( v ), out modifier, out error );
				case "foreground": return Unary( words, 0, 100, v => new Foreground( v ), out modifier, out error );
				case "contrast":   return Unary( words, -100, 100, v => new Contrast( v ), out modifier, out error );
				case "opacity":    return Unary( words, 0, 100, v => new Opacity( v ), out modifier, out error );
				case "scale":      return Unary( words, 0, int.MaxValue, v => new Scale( v ), out modifier, out error );
				case "offset":
				{
					// Offset is the only modifier parsed with TryParseNumber, so its amount may be
					// fractional rather than a percentage.
					if ( words.Length != 2 || !SkinDefinitionText.TryParseNumber( words[ 1 ], out var d ) )
					{ error = "Offset takes exactly one number."; return false; }
					modifier = new Offset( d );
					return true;
				}
				case "mix":
				{
					// 'Mix <colour> <amount>': everything between the name and the last word is the colour.
					if ( words.Length < 3 )
					{ error = "Mix takes a colour or property followed by an amount, for example 'Mix #C0EB75 80%'."; return false; }

					// For "Mix Lit.Wires.Glow 80%" this joins one word starting at index 1; a
					// multi-word literal is rejoined with single spaces.
					var source = string.Join( " ", words, 1, words.Length - 2 );
					if ( !ColourOperand.TryParse( source, out var operand ) )
					{ error = $"'{source}' is neither a colour nor a colour property."; return false; }

					var amountText = words[ words.Length - 1 ];
					// The amount must parse as a percentage and also lie in 0..100, so "120%" is
					// rejected here even though the Mix constructor would clamp it.
					if ( !SkinDefinitionText.TryParsePercent( amountText, out var amount ) || amount < 0 || amount > 100 )
					{ error = $"'{amountText}' is not a mixing amount between 0% and 100%."; return false; }

					modifier = new Mix( operand, amount );
					return true;
				}
				case "copyhue":
				{
					if ( words.Length < 2 )
					{ error = "CopyHue takes a colour or property, for example 'CopyHue Lit.Wires.Glow'."; return false; }

					// Unlike Mix there is no trailing amount, so every word after the name forms
					// the operand.
					var source = string.Join( " ", words, 1, words.Length - 1 );
					if ( !ColourOperand.TryParse( source, out var operand ) )
					{ error = $"'{source}' is neither a colour nor a colour property."; return false; }

					modifier = new CopyHue( operand );
					return true;
				}
				default:
					error = $"'{name}' is not a modifier. Use Luminance, Saturation, Hue, Contrast, Foreground, Opacity, Mix, CopyHue, Scale or Offset.";
					return false;
			}
		}

		private static bool Unary( string[] words, int min, int max,
		                           Func<int, Modifier> create,
		                           out Modifier modifier, out string error )
		{
			modifier = null;
			error    = null;

			// Exactly one amount word is required; "Hue" alone or "Hue 10 20" fails here before
			// any parsing of the number.
			if ( words.Length != 2 ) { error = $"{words[ 0 ]} takes exactly one amount."; return false; }
			if ( !SkinDefinitionText.TryParsePercent( words[ 1 ], out var amount ) )
			{ error = $"'{words[ 1 ]}' is not a whole number."; return false; }
			// The range test runs on the parsed value, so the error can quote the text the user
			// wrote.
			if ( amount < min || amount > max )
			{ error = $"'{words[ 1 ]}' is out of range for {words[ 0 ]}."; return false; }

			modifier = create( amount );
			return true;
		}

		// ----------------------------------------------------------------------------------------

		private static string Signed( int amount, string unit )
		{
			// Invariant culture keeps the digits and minus sign independent of the machine's
			// locale.
			var text = amount.ToString( CultureInfo.InvariantCulture ) + unit;
			// Zero and positive amounts get an explicit "+", so 0 writes as "+0%" and -30 as
			// "-30%".
			return amount >= 0 ? "+" + text : text;
		}

		private static string Unsigned( int amount, string unit )
			=> amount.ToString( CultureInfo.InvariantCulture ) + unit;

		// ===========================================================================================

		/// <summary>Lightness in Oklab. <c>+100%</c> scales the remaining headroom rather than adding a fixed
		/// amount.</summary>
		public sealed class Luminance : Modifier
		{
			/// <summary>
			/// Clamped even though TryParse already limits the range, because code can call this
			/// constructor directly.
			/// </summary>
			public Luminance( int percent ) { Percent = Math.Max( -100, Math.Min( 100, percent ) ); }
			public int Percent { get; }

			public override PropertyType Kind => PropertyType.Colour;

			public override SkinValue Apply( SkinValue value, Func<PropertyId, SkinValue> resolve )
			{
				Perceptual.ToOklab( value.Colour, out var l, out var a, out var b, out var alpha );

				var amount = Percent / 100.0;
				// Negative amounts scale l towards black, positive ones move it into the headroom
				// above it: l=0.6 at +50% gives 0.8, at -50% gives 0.3.
				l = amount < 0 ? l * ( 1.0 + amount ) : l + ( 1.0 - l ) * amount;

				return SkinValue.From( Perceptual.FromOklab( l, a, b, alpha ) );
			}

			public override string ToText() => "Luminance " + Signed( Percent, "%" );
		}

		/// <summary>Chroma in Oklab. <c>-100%</c> is greyscale at the same lightness.</summary>
		public sealed class Saturation : Modifier
		{
			/// <summary>
			/// Only the lower bound is clamped, so large positive values are kept; -100 gives a
			/// scale of 0 in Apply.
			/// </summary>
			public Saturation( int percent ) { Percent = Math.Max( -100, percent ); }
			public int Percent { get; }

			public override PropertyType Kind => PropertyType.Colour;

			public override SkinValue Apply( SkinValue value, Func<PropertyId, SkinValue> resolve )
			{
				Perceptual.ToOklab( value.Colour, out var l, out var a, out var b, out var alpha );

				// Scaling a and b together changes chroma without turning the hue: +100% doubles
				// both, -100% zeroes them.
				var scale = 1.0 + Percent / 100.0;
				return SkinValue.From( Perceptual.FromOklab( l, a * scale, b * scale, alpha ) );
			}

			public override string ToText() => "Saturation " + Signed( Percent, "%" );
		}

		/// <summary>Hue in degrees, in Oklch. Lightness and chroma are untouched, so the colour stays the
		/// same shade and strength while it changes.</summary>
		public sealed class Hue : Modifier
		{
			public Hue( int degrees ) { Degrees = degrees; }
			public int Degrees { get; }

			public override PropertyType Kind => PropertyType.Colour;

			public override SkinValue Apply( SkinValue value, Func<PropertyId, SkinValue> resolve )
			{
				Perceptual.ToOklab( value.Colour, out var l, out var a, out var b, out var alpha );

				ColourConversions.Oklab_Oklch( a, b, out var lightness, out var chroma );
				// The a/b pair is taken to polar form, Degrees is added to the second component,
				// and the result is converted back; l and alpha are passed through untouched.
				ColourConversions.Oklch_Oklab( lightness, chroma + Degrees, out a, out b );

				return SkinValue.From( Perceptual.FromOklab( l, a, b, alpha ) );
			}

			public override string ToText() => "Hue " + Signed( Degrees, "°" );
		}

		/// <summary>Push a colour to the foreground — white on a dark colour, black on a light one — without
		/// picking a grey by hand.</summary>
		public sealed class Foreground : Modifier
		{
			public const double DarkThreshold = 0.68;   // Oklab lightness below which the foreground is white

			public Foreground( int percent ) { Percent = Math.Max( 0, Math.Min( 100, percent ) ); }
			public int Percent { get; }

			public override PropertyType Kind => PropertyType.Colour;

			public override SkinValue Apply( SkinValue value, Func<PropertyId, SkinValue> resolve )
			{
				Perceptual.ToOklab( value.Colour, out var l, out var a, out var b, out var alpha );

				var amount = Percent / 100.0;
				// The target is decided from the input lightness: l=0.4 is below the threshold, so
				// it heads to 1.0.
				var target = l < DarkThreshold ? 1.0 : 0.0;

				// At 50% that l=0.4 becomes 0.7, and a and b are halved, so full strength gives
				// pure white or black with no chroma.
				l += ( target - l ) * amount;
				a *= 1.0 - amount;
				b *= 1.0 - amount;

				return SkinValue.From( Perceptual.FromOklab( l, a, b, alpha ) );
			}

			public override string ToText() => "Foreground " + Unsigned( Percent, "%" );
		}

		/// <summary>Spread a colour's lightness away from the middle.</summary>
		public sealed class Contrast : Modifier
		{
			public const double Pivot = 0.5;

			public Contrast( int percent ) { Percent = Math.Max( -100, Math.Min( 100, percent ) ); }
			public int Percent { get; }

			public override PropertyType Kind => PropertyType.Colour;

			public override SkinValue Apply( SkinValue value, Func<PropertyId, SkinValue> resolve )
			{
				Perceptual.ToOklab( value.Colour, out var l, out var a, out var b, out var alpha );
				// Lightness is stretched about the pivot: l=0.8 at +50% gives 0.95, and -100%
				// flattens every colour to 0.5; FromOklab clamps any overshoot to 0..1.
				l = Pivot + ( l - Pivot ) * ( 1.0 + Percent / 100.0 );
				return SkinValue.From( Perceptual.FromOklab( l, a, b, alpha ) );
			}

			public override string ToText() => "Contrast " + Signed( Percent, "%" );
		}

		public sealed class Opacity : Modifier
		{
			public Opacity( int percent ) { Percent = Math.Max( 0, Math.Min( 100, percent ) ); }
			public int Percent { get; }

			public override PropertyType Kind => PropertyType.Colour;

			/// <summary>
			/// The value handed to WithAlpha is Percent/100, so 40% passes 0.4f whatever alpha the
			/// input carries.
			/// </summary>
			public override SkinValue Apply( SkinValue value, Func<PropertyId, SkinValue> resolve )
				=> SkinValue.From( value.Colour.WithAlpha( Percent / 100f ) );

			public override string ToText() => "Opacity " + Unsigned( Percent, "%" );
		}

		/// <summary>Blend towards another colour or another property, in Oklab.</summary>
		public sealed class Mix : Modifier
		{
			public Mix( ColourOperand operand, int percent )
			{
				Operand = operand;
				Percent = Math.Max( 0, Math.Min( 100, percent ) );
			}

			public ColourOperand Operand { get; }
			public int           Percent { get; }

			public override PropertyType Kind => PropertyType.Colour;

			/// <summary>
			/// A new array is built on each call; a literal operand has nothing to depend on.
			/// </summary>
			public override PropertyId[] Dependencies
				=> Operand.IsReference ? new[] { Operand.Property } : Array.Empty<PropertyId>();

			public override SkinValue Apply( SkinValue value, Func<PropertyId, SkinValue> resolve )
			{
				Perceptual.ToOklab( value.Colour, out var l, out var a, out var b, out var alpha );
				Perceptual.ToOklab( Operand.Resolve( resolve ), out var toL, out var toA, out var toB, out var toAlpha );

				var amount = Percent / 100.0;

				// Every component, alpha included, moves linearly towards the operand: at 80%, l
				// from 0.2 towards 0.7 ends at 0.6.
				return SkinValue.From( Perceptual.FromOklab(
					l + ( toL - l ) * amount,
					a + ( toA - a ) * amount,
					b + ( toB - b ) * amount,
					(float) ( alpha + ( toAlpha - alpha ) * amount ) ) );
			}

			/// <summary>
			/// The referenced colour is read once and stored as a literal, so the result no longer
			/// follows its source; a literal Mix is returned as is.
			/// </summary>
			public override Modifier WithoutReferences( Func<PropertyId, SkinValue> resolve )
				=> Operand.IsReference ? new Mix( ColourOperand.Constant( Operand.Resolve( resolve ) ), Percent ) : this;

			public override string ToText()
				=> "Mix " + Operand.ToText() + " " + Unsigned( Percent, "%" );
		}

		/// <summary>Replace the hue with another colour's, keeping lightness and chroma.</summary>
		public sealed class CopyHue : Modifier
		{
			public CopyHue( ColourOperand operand ) { Operand = operand; }
			public ColourOperand Operand { get; }

			public override PropertyType Kind => PropertyType.Colour;

			public override PropertyId[] Dependencies
				=> Operand.IsReference ? new[] { Operand.Property } : Array.Empty<PropertyId>();

			public override SkinValue Apply( SkinValue value, Func<PropertyId, SkinValue> resolve )
			{
				Perceptual.ToOklab( value.Colour, out var l, out var a, out var b, out var alpha );
				Perceptual.ToOklab( Operand.Resolve( resolve ), out _, out var otherA, out var otherB, out _ );

				// Only the chroma of the input is kept; its hue is discarded and replaced by the
				// operand's.
				ColourConversions.Oklab_Oklch( a, b, out var chroma, out _ );
				ColourConversions.Oklab_Oklch( otherA, otherB, out var otherChroma, out var otherHue );

				// A grey has no hue — copying from one must not invent a colour out of floating point noise.
				if ( otherChroma < 1e-6 ) return value;

				// Input lightness and alpha are reused, so only the direction of a and b changes.
				ColourConversions.Oklch_Oklab( chroma, otherHue, out a, out b );
				return SkinValue.From( Perceptual.FromOklab( l, a, b, alpha ) );
			}

			/// <summary>
			/// As with Mix, a reference is frozen into a constant colour, and a constant operand
			/// returns this instance.
			/// </summary>
			public override Modifier WithoutReferences( Func<PropertyId, SkinValue> resolve )
				=> Operand.IsReference ? new CopyHue( ColourOperand.Constant( Operand.Resolve( resolve ) ) ) : this;

			public override string ToText() => "CopyHue " + Operand.ToText();
		}

		// ===========================================================================================

		public sealed class Scale : Modifier
		{
			public Scale( int percent ) { Percent = Math.Max( 0, percent ); }
			public int Percent { get; }

			/// <summary>
			/// Scale and Offset report Number, so they apply to numeric properties rather than
			/// colours.
			/// </summary>
			public override PropertyType Kind => PropertyType.Number;

			/// <summary>
			/// Percent multiplies the number: 4 at 150% gives 6, and 0% gives 0.
			/// </summary>
			public override SkinValue Apply( SkinValue value, Func<PropertyId, SkinValue> resolve )
				=> SkinValue.From( value.Number * Percent / 100.0 );

			public override string ToText() => "Scale " + Unsigned( Percent, "%" );
		}

		public sealed class Offset : Modifier
		{
			public Offset( double delta ) { Delta = delta; }
			public double Delta { get; }

			public override PropertyType Kind => PropertyType.Number;

			public override SkinValue Apply( SkinValue value, Func<PropertyId, SkinValue> resolve )
				=> SkinValue.From( Math.Max( 0.0, value.Number + Delta ) );  // never negative

			public override string ToText()
				=> "Offset " + ( Delta >= 0 ? "+" : string.Empty ) + Math.Round( Delta, 3 ).ToString( "0.###", CultureInfo.InvariantCulture );
		}
	}
}
