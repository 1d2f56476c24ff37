using System;
using Grasshopper2.Types.Colour;

namespace Grasshopper2.UI.Skinning
{
	/// <summary>
	/// One operand of some colour <see cref="Modifier"/>s (Mix, CopyHue): either a literal colour or a
	/// reference to another skin property.
	/// </summary>
	/// <remarks>
	/// An operand that names a property directly is what lets a modifier be inherited and still move when
	/// its source moves.
	/// </remarks>
	public readonly struct ColourOperand
	{
		/// <summary>
		/// Exactly one of the two fields is meaningful. A reference has a null Literal, and a
		/// constant has PropertyId.None.
		/// </summary>
		private ColourOperand( PropertyId property, Colour literal )
		{
			Property = property;
			Literal  = literal;
		}

		/// <summary>
		/// PropertyId.None marks a constant, so None can never be used as a reference.
		/// </summary>
		public bool IsReference => Property != PropertyId.None;
		public PropertyId Property { get; }

		public Colour Literal { get; }

		public static ColourOperand Reference( PropertyId property )
		{
			// The checks run at construction, so a reference that exists always points at a valid
			// colour property.
			if ( !SkinProperties.IsValid( property ) )
				throw new ArgumentException( "Not a skin property.", nameof( property ) );
			if ( SkinProperties.KindOf( property ) != PropertyType.Colour )
				throw new ArgumentException( "Only colour properties can be mixed in.", nameof( property ) );
			return new ColourOperand( property, null );
		}

		public static ColourOperand Constant( Colour colour )
		{
			if ( colour is null ) throw new ArgumentNullException( nameof( colour ) );
			return new ColourOperand( PropertyId.None, colour );
		}

		public Colour Resolve( Func<PropertyId, SkinValue> resolve )
			=> IsReference ? resolve( Property ).Colour
			 : Literal;

		/// <summary>The round-trip token: the property's element name, or a colour literal.</summary>
		public string ToText()
			=> IsReference ? SkinProperties.ToToken( Property )
			 : SkinDefinitionText.WriteColour( Literal );

		/// <summary><c>false</c> if <paramref name="text"/> is neither a colour property name nor a colour.</summary>
		public static bool TryParse( string text, out ColourOperand operand )
		{
			operand = default;

			// Property names are tried before colour literals, so text that could be read as both
			// is taken as a property.
			if ( SkinProperties.TryParse( text, out var id ) )
			{
				// A valid property of another kind is rejected here rather than being parsed as a
				// colour.
				if ( SkinProperties.KindOf( id ) != PropertyType.Colour ) return false;
				operand = Reference( id );
				return true;
			}

			if ( SkinDefinitionText.TryParseColour( text, out var colour ) )
			{
				operand = Constant( colour );
				return true;
			}

			return false;
		}
	}
}
