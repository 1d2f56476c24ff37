using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using GrasshopperIO;
using Grasshopper2.Diagnostics;
using Grasshopper2.Types.Colour;
using Eto.Drawing;

namespace Grasshopper2.UI.Skinning
{
	/// <summary>
	/// A whole skin as data: one <see cref="Binding"/> per property, which is how an exported design
	/// overrides whichever built-in skin is selected without needing code of its own.
	/// </summary>
	/// <remarks>
	/// The compiled skins are the <i>defaults</i> of this table: a property that is not bound resolves to
	/// its compiled default value, so a definition can change one number and leave everything else alone.
	/// <see cref="FromSkins"/> goes the other way and captures a complete one.
	/// </remarks>
	public sealed class SkinDefinition : IStorable
	{
		private readonly Dictionary<PropertyId, Binding> _bindings = new Dictionary<PropertyId, Binding>();
		private string _author      = string.Empty;
		private string _description = string.Empty;

		public SkinDefinition() { }

		/// <summary>
		/// A definition that binds every property captured from <paramref name="lit"/> and
		/// <paramref name="dim"/> to its literal value.
		/// </summary>
		public static SkinDefinition FromSkins( Skin lit, Skin dim )
		{
			if ( lit is null ) throw new ArgumentNullException( nameof( lit ) );
			if ( dim is null ) throw new ArgumentNullException( nameof( dim ) );

			var values = new Dictionary<PropertyId, SkinValue>();
			// Lit and Dim properties are captured separately, so each mode's ids are distinct keys
			// in one table.
			SkinMapping.Capture( lit, PropertyId.Lit, values );
			SkinMapping.Capture( dim, PropertyId.Dim, values );

			var definition = new SkinDefinition();
			foreach ( var pair in values )
				definition._bindings[ pair.Key ] = Binding.Literal( pair.Value );

			return definition;
		}

		/// <summary>An independent copy.</summary>
		public SkinDefinition Duplicate()
		{
			var copy = new SkinDefinition { Author = Author, Description = Description };
			foreach ( var pair in _bindings )
				copy._bindings[ pair.Key ] = pair.Value;
			return copy;
		}

		public string Author
		{
			get => _author;
			// The author is always kept on one line, with line breaks turned into spaces.
			set => _author = SingleLine( value );
		}

		public string Description
		{
			get => _description;
			// Line endings are normalised to \n, and a blank or null value becomes an empty
			// string.
			set => _description = string.IsNullOrWhiteSpace( value ) ? string.Empty : value.Replace( "\r\n", "\n" ).Replace( '\r', '\n' ).Trim();
		}

		private static string SingleLine( string text )
			=> string.IsNullOrWhiteSpace( text )
				   ? string.Empty
				   : text.Replace( "\r\n", " " ).Replace( '\r', ' ' ).Replace( '\n', ' ' ).Trim();

		// ----------------------------------------------------------------------------------------

		/// <summary>The binding for one property, or <c>null</c> if it uses its compiled default.</summary>
		public Binding this[ PropertyId id ]
			=> _bindings.TryGetValue( id, out var binding ) ? binding : null;

		public int Count => _bindings.Count;

		public PropertyId[] BoundProperties
		{
			get
			{
				var ids = new List<PropertyId>( _bindings.Count );
				// Results follow the order of SkinProperties.All rather than the order bindings
				// were added.
				foreach ( var id in SkinProperties.All )
					if ( _bindings.ContainsKey( id ) ) ids.Add( id );
				return ids.ToArray();
			}
		}

		public void Bind( PropertyId id, Binding binding )
		{
			if ( binding is null ) throw new ArgumentNullException( nameof( binding ) );
			if ( !SkinProperties.IsValid( id ) ) throw new ArgumentException( $"'{id}' is not a skin property.", nameof( id ) );

			// The binding's kind must agree with the property's, so a colour property can never hold a number.
			var expected = SkinProperties.KindOf( id );
			// Kind is checked before cycles, so a wrongly typed binding is rejected even when it
			// would also cycle.
			if ( binding.Kind != expected )
				throw new ArgumentException( $"{SkinProperties.ToToken( id )} holds a {expected}, not a {binding.Kind}.", nameof( binding ) );

			if ( binding.IsInherited )
			{
				foreach ( var dependency in binding.Dependencies )
					if ( dependency == id )
						throw new ArgumentException( $"{SkinProperties.ToToken( id )} cannot inherit from itself.", nameof( binding ) );

				// Checks the whole chain through existing bindings. The self-reference check above
				// only sees direct dependencies.
				if ( WouldCycle( id, binding ) )
					throw new ArgumentException( $"Binding {SkinProperties.ToToken( id )} to {SkinProperties.ToToken( binding.Source )} would create a cycle.", nameof( binding ) );
			}

			// Replaces any existing binding for this property.
			_bindings[ id ] = binding;
		}

		public void Set( PropertyId id, Colour colour )  => Bind( id, Binding.Literal( SkinValue.From( colour ) ) );
		public void Set( PropertyId id, global::Eto.Drawing.Color colour ) => Bind( id, Binding.Literal( SkinValue.From( colour ) ) );
		public void Set( PropertyId id, double length )  => Bind( id, Binding.Literal( SkinValue.From( length ) ) );
		public void Set( PropertyId id, Modifier[] filter ) => Bind( id, Binding.Literal( SkinValue.From( filter ) ) );
		public void Set( PropertyId id, float[] dash )   => Bind( id, Binding.Literal( SkinValue.From( dash ) ) );

		public void Inherit( PropertyId id, PropertyId source, params Modifier[] modifiers )
			=> Bind( id, Binding.Inherit( source, modifiers ) );

		/// <summary>Remove a binding so the property falls back to its compiled default.</summary>
		public bool Unbind( PropertyId id ) => _bindings.Remove( id );

		/// <summary>Replace a binding with a literal of its current value, so its sources can move without
		/// it.</summary>
		public void Freeze( PropertyId id )
			=> _bindings[ id ] = Binding.Literal( Resolve( id ) );

		public void Clear() => _bindings.Clear();

		// ----------------------------------------------------------------------------------------

		/// <summary>
		/// Whether giving <paramref name="id"/> this binding would create a cycle, so it can be rejected
		/// before it is stored rather than found when the skin is resolved.
		/// </summary>
		public bool WouldCycle( PropertyId id, Binding binding )
		{
			// Literal bindings read nothing, so they can never close a cycle.
			if ( binding is null || !binding.IsInherited ) return false;

			var stack   = new Stack<PropertyId>( binding.Dependencies );
			var visited = new HashSet<PropertyId>();

			while ( stack.Count > 0 )
			{
				var current = stack.Pop();
				// Reaching id again means the new binding would eventually read itself.
				if ( current == id ) return true;
				// A shared source is expanded only once, which keeps the search linear in the
				// number of bindings.
				if ( !visited.Add( current ) ) continue;

				// Unbound properties terminate at their compiled default, so there is nothing past them.
				if ( _bindings.TryGetValue( current, out var bound ) )
				{
					foreach ( var dependency in bound.Dependencies )
						stack.Push( dependency );
				}
			}

			return false;
		}

		/// <summary>Properties of the same kind that <paramref name="id"/> could validly inherit from.</summary>
		public PropertyId[] CandidateSources( PropertyId id )
		{
			var kind    = SkinProperties.KindOf( id );
			var sources = new List<PropertyId>();

			foreach ( var candidate in SkinProperties.All )
			{
				if ( candidate == id || SkinProperties.KindOf( candidate ) != kind ) continue;
				// Tested as a plain inherit with no modifiers, so a Mix or CopyHue reference added
				// later still goes through its own check in Bind.
				if ( WouldCycle( id, Binding.Inherit( candidate ) ) ) continue;
				sources.Add( candidate );
			}

			return sources.ToArray();
		}

		/// <summary>Properties whose binding reads <paramref name="id"/> — what a change will ripple to.</summary>
		public PropertyId[] DependentsOf( PropertyId id )
		{
			var dependents = new List<PropertyId>();
			foreach ( var candidate in SkinProperties.All )
				if ( _bindings.TryGetValue( candidate, out var binding ) && Array.IndexOf( binding.Dependencies, id ) >= 0 )
					dependents.Add( candidate );
			return dependents.ToArray();
		}

		/// <summary>
		/// The chain of properties <paramref name="id"/> reads from, nearest first — the list the editor
		/// shows so that you can see where a colour actually comes from.
		/// </summary>
		public PropertyId[] ChainOf( PropertyId id )
		{
			var chain   = new List<PropertyId>();
			var visited = new HashSet<PropertyId> { id };

			// Follows only each binding's Source. Mix and CopyHue operands are not part of the
			// chain.
			while ( _bindings.TryGetValue( id, out var binding ) && binding.IsInherited )
			{
				id = binding.Source;
				// The start id is seeded into visited, so a loop ends the walk instead of
				// repeating.
				if ( !visited.Add( id ) ) break;
				chain.Add( id );
			}

			return chain.ToArray();
		}

		// ----------------------------------------------------------------------------------------

		/// <summary>
		/// Every property's compiled default, captured once. Exposed so a theme editor can show the value a
		/// property falls back to without mutating the selected skin to find out.
		/// </summary>
		private static Dictionary<PropertyId, SkinValue> _fallbacks;

		private static Dictionary<PropertyId, SkinValue> Fallbacks
		{
			get
			{
				// Filled on first use from the default skins. This is not guarded against two
				// threads building it at once.
				if ( _fallbacks is null )
				{
					var values = new Dictionary<PropertyId, SkinValue>();
					SkinMapping.Capture( Skin.DefaultLit, PropertyId.Lit, values );
					SkinMapping.Capture( Skin.DefaultDim, PropertyId.Dim, values );
					_fallbacks = values;
				}

				return _fallbacks;
			}
		}

		public static SkinValue Fallback( PropertyId id )
			=> Fallbacks.TryGetValue( id, out var value ) ? value : throw new ArgumentException( $"'{id}' is not a skin property.", nameof( id ) );

		/// <summary>
		/// The value of one property, following its bindings down to the compiled defaults.
		/// </summary>
		public SkinValue Resolve( PropertyId id ) => new Evaluation( this ).Resolve( id );

		/// <summary>Every property of a mode, resolved once and sharing a memo.</summary>
		public Dictionary<PropertyId, SkinValue> Evaluate( PropertyId mode )
		{
			// A single Evaluation shares its cache, so a source read by many properties is
			// resolved only once.
			var evaluation = new Evaluation( this );
			var values     = new Dictionary<PropertyId, SkinValue>();
			foreach ( var id in SkinProperties.InMode( mode ) )
				values[ id ] = evaluation.Resolve( id );
			return values;
		}

		/// <summary>
		/// A full <see cref="Skin"/> for <paramref name="mode"/>: every property is resolved and written
		/// onto the fields it has always mapped to, so the rest of the application is untouched.
		/// </summary>
		/// <remarks>
		/// Each mode starts from its own compiled skin, so properties without a binding keep that skin's
		/// values.
		/// </remarks>
		public Skin ToSkin( PropertyId mode )
		{
			// Only the two mode ids are valid here.
			if ( mode != PropertyId.Lit && mode != PropertyId.Dim )
				throw new ArgumentException( "Mode must be Lit or Dim.", nameof( mode ) );

			var @base     = mode == PropertyId.Dim ? Skin.DefaultDim : Skin.DefaultLit;
			var evaluation = new Evaluation( this );

			// Properties are resolved lazily through the shared cache as the mapping asks for
			// them.
			return SkinMapping.Build( @base, mode, evaluation.Resolve );
		}

		/// <summary>The skin this definition describes with nothing changed.</summary>
		public static SkinDefinition Default
		{
			get
			{
				if ( _default is null )
					_default = LoadDefault();

				// The parsed default is cached once and handed out as a copy, so callers cannot
				// change the shared instance.
				return _default.Duplicate();
			}
		}

		private static SkinDefinition _default;

		private const string DefaultResource = "Default.ghskin";

		/// <summary>
		/// Reads the embedded default definition, or captures the compiled skins if the resource is missing.
		/// </summary>
		private static SkinDefinition LoadDefault()
		{
			var assembly = typeof( SkinDefinition ).Assembly;
			var uri      = Folders.TryFindResourceUri( assembly, DefaultResource );
			var text     = uri is null ? null : Folders.GetResourceAsString( assembly, uri );

			if ( string.IsNullOrEmpty( text ) )
			{
				// Falling back to a flat capture gives the right values, but without any
				// inheritance.
				Logger.Add( Level.Error, $"The '{DefaultResource}' resource is missing; the default skin definition is a flat copy of the compiled skins." );
				return FromSkins( Skin.DefaultLit, Skin.DefaultDim );
			}

			// Parse errors are logged but do not stop loading. Whatever lines did parse are kept.
			var definition = Parse( text, out var errors );
			foreach ( var error in errors )
				Logger.Add( Level.Error, $"{DefaultResource}: {error}" );

			return definition;
		}

		/// <summary>The exported form — header plus one line per binding.</summary>
		public string ToText() => SkinDefinitionText.Write( this );

		public static SkinDefinition Parse( string text, out string[] errors )
		{
			var definition = new SkinDefinition();
			var problems   = new List<string>();
			// Lines that fail are reported in problems, and the rest are still bound.
			SkinDefinitionText.Parse( text, definition, problems );
			errors = problems.ToArray();
			return definition;
		}

		public static SkinDefinition LoadFromFile( string path, out string[] errors )
			=> Parse( File.ReadAllText( path ), out errors );

		public void SaveToFile( string path ) => File.WriteAllText( path, ToText() );

		// ----------------------------------------------------------------------------------------

		/// <summary>Key under which the exported text is stored.</summary>
		private const string IoTextKey = "Text";

		public SkinDefinition( IReader reader )
		{
			// Errors are discarded here, so a document with bad skin lines still loads what it
			// can.
			SkinDefinitionText.Parse( reader.String( IoTextKey ), this, new List<string>() );
		}

		public void Store( IWriter writer )
		{
			writer.String( IoTextKey, ToText() );
		}

		// ----------------------------------------------------------------------------------------

		/// <summary>One <see cref="Resolve"/>'s memo and recursion guard.</summary>
		/// <remarks>
		/// <see cref="WouldCycle"/> only allows a graph that terminates at defaults, so any exception thrown
		/// here is a bug rather than a problem with a theme — hence these always throw.
		/// </remarks>
		private sealed class Evaluation
		{
			private readonly SkinDefinition _definition;
			private readonly Dictionary<PropertyId, SkinValue> _cache = new Dictionary<PropertyId, SkinValue>();
			private readonly HashSet<PropertyId> _visiting = new HashSet<PropertyId>();

			public Evaluation( SkinDefinition definition )
			{
				_definition = definition;
			}

			public SkinValue Resolve( PropertyId id )
			{
				// Cached values include fallbacks, so unbound properties are only looked up once
				// too.
				if ( _cache.TryGetValue( id, out var cached ) ) return cached;

				SkinValue value;
				if ( !_definition._bindings.TryGetValue( id, out var binding ) )
				{
					value = Unbound( id );
				}
				else
				{
					// Seeing a binding already on the stack means a cycle that Bind should have
					// refused.
					if ( !_visiting.Add( id ) )
						throw new InvalidOperationException( $"Cyclic inheritance at {SkinProperties.ToToken( id )}." );

					value = binding.Evaluate( Resolve );
					_visiting.Remove( id );

					// A final kind check, so a modifier or binding that produced the wrong type
					// cannot reach a skin.
					if ( value.Kind != SkinProperties.KindOf( id ) )
						throw new InvalidOperationException( $"{SkinProperties.ToToken( id )} resolved to a {value.Kind}." );
				}

				_cache[ id ] = value;
				return value;
			}

			/// <summary>
			/// What an unbound property means. An unbound <c>Icons</c> property follows its twin in the other
			/// mode if that twin is bound; everything else falls back to its compiled default.
			/// </summary>
			private SkinValue Unbound( PropertyId id )
			{
				// Only the Icons family follows its twin, and only when the twin is bound.
				// Otherwise the compiled default applies, as it does for every other property.
				if ( SkinProperties.Family( id ) == PropertyId.Icons )
				{
					var twin = Twin( id );

					// The cycle test stops two unbound-to-bound twin reads from looping back
					// through each other's chains.
					if ( _definition._bindings.ContainsKey( twin ) && !_definition.WouldCycle( id, Binding.Inherit( twin ) ) )
						return Resolve( twin );
				}

				return Fallback( id );
			}

			/// <summary>The same property in the other mode.</summary>
			private static PropertyId Twin( PropertyId id )
			{
				// Flips Lit and Dim, keeping the rest of the id.
				var mode = SkinProperties.Mode( id ) == PropertyId.Lit ? PropertyId.Dim : PropertyId.Lit;
				return SkinProperties.WithMode( id, mode );
			}
		}
	}
}
