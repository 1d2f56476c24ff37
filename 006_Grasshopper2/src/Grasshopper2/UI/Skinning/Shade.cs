/*
 * Shade bundles the values used to paint one object state: apex and slab fills, an edge colour, a
 * text colour and an overlay fill. It is immutable, so the With methods, Combine, Fade and
 * Interpolate each build a new instance, and the pen and brushes it creates lazily stay valid for
 * its lifetime. Shades keeps exactly seven Shade instances in a fixed order. It picks one for a
 * document object from the founding object's activity and display state and the selection flag.
 * Both classes write themselves through IStorable under fixed keys and rebuild from an IReader.
 */
using System;

using Eto.Drawing;

using Grasshopper2.Doc;
using Grasshopper2.Extensions;

using GrasshopperIO;

namespace Grasshopper2.UI.Skinning
{

	public sealed class Shade : IStorable
	{

		/// <summary>
		/// Drawing objects created on first use by the internal properties below and then reused;
		/// since every colour is read-only, a cached pen or brush cannot go out of date.
		/// </summary>
		private Pen _edgePenCache;
		private SolidBrush _apexBrushCache;
		private SolidBrush _slabBrushCache;

		/// <summary>
		/// Apex is stored under the fill key and Overlay under the filter key. The reader
		/// constructor looks up the same strings, so both sides must change together.
		/// </summary>
		private const string IoFillKey = "fill";
		private const string IoEdgeKey = "edge";
		private const string IoTextKey = "text";
		private const string IoSlabKey = "slab";
		private const string IoOverlayKey = "filter";

		/// <summary>
		/// Derives edge and text from apex with Darken(0.7) and Contrast(0.8), then passes through
		/// the next overload, which adds a slab of apex.Darken(0.2) and an empty overlay.
		/// </summary>
		public Shade(Color apex) : this(apex, apex.Darken(0.7F), apex.Contrast(0.8F)) { }

		public Shade(Color apex, Color edge, Color text) : this(apex, apex.Darken(0.2F), edge, text, new FillDescription()) { }

		/// <summary>
		/// Stores all five values as given, without validation.
		/// </summary>
		public Shade(Color apex, Color slab, Color edge, Color text, FillDescription overlay)
		{
			Apex = apex;
			Slab = slab;
			Edge = edge;
			Text = text;
			Overlay = overlay;
		}


		public Color Apex { get; }

		public Color Slab { get; }

		public Color Edge { get; }

		public Color Text { get; }

		public FillDescription Overlay { get; }


		internal Pen EdgePen
		{
			// The edge pen is one unit wide.
			get { _edgePenCache = _edgePenCache ?? new Pen(Edge, 1); return _edgePenCache; }
		}
		internal SolidBrush ApexBrush
		{
			get { _apexBrushCache = _apexBrushCache ?? new SolidBrush(Apex); return _apexBrushCache; }
		}
		internal SolidBrush SlabBrush
		{
			get { _slabBrushCache = _slabBrushCache ?? new SolidBrush(Slab); return _slabBrushCache; }
		}


		public Shade WithApex(Color apex)
		{
			return new Shade(apex, Slab, Edge, Text, Overlay);
		}

		public Shade WithSlab(Color slab)
		{
			return new Shade(Apex, slab, Edge, Text, Overlay);
		}

		public Shade WithEdge(Color edge)
		{
			return new Shade(Apex, Slab, edge, Text, Overlay);
		}

		public Shade WithText(Color text)
		{
			return new Shade(Apex, Slab, Edge, text, Overlay);
		}

		public Shade WithOverlay(FillDescription fill)
		{
			return new Shade(Apex, Slab, Edge, Text, fill);
		}

		public Shade WithoutOverlay()
		{
			return new Shade(Apex, Slab, Edge, Text, new FillDescription());
		}

		/// <summary>
		/// Every colour is multiplied by filter through MultiplyLinear; Overlay is carried over
		/// unchanged.
		/// </summary>
		public Shade Combine(Color filter)
		{
			return new Shade(Apex.MultiplyLinear(filter), Slab.MultiplyLinear(filter), Edge.MultiplyLinear(filter), Text.MultiplyLinear(filter), Overlay);
		}

		public Shade Fade(float factor)
		{
			// A factor of exactly 1 returns this instance. Otherwise every alpha, the overlay's
			// included, is multiplied by factor; for example 0.5 turns alpha 0.8 into 0.4.
			if (factor.Equals(1F)) return this;
			return new Shade(Apex.WithA(Apex.A * factor), Slab.WithA(Slab.A * factor), Edge.WithA(Edge.A * factor), Text.WithA(Text.A * factor), Overlay.WithAlpha(Overlay.Alpha * factor));
		}

		public Shade Interpolate(Shade other, float factor)
		{
			// Exact 0 and 1 return an existing instance without blending. In between, each colour
			// uses MoveTo and the overlay uses its own Interpolate.
			if (factor.Equals(0F)) return this;
			if (factor.Equals(1F)) return other;
			return new Shade(Apex.MoveTo(other.Apex, factor), Slab.MoveTo(other.Slab, factor), Edge.MoveTo(other.Edge, factor), Text.MoveTo(other.Text, factor), Overlay.Interpolate(other.Overlay, factor));
		}


		/// <inheritdoc />
		public void Store(IWriter writer)
		{
			writer.EtoColor(IoFillKey, Apex);
			writer.EtoColor(IoSlabKey, Slab);
			writer.EtoColor(IoEdgeKey, Edge);
			writer.EtoColor(IoTextKey, Text);
			writer.Storable(IoOverlayKey, Overlay);
		}

		/// <inheritdoc />
		public Shade(IReader reader)
		{
			// Reads the same keys Store writes.
			Apex = reader.EtoColor(IoFillKey);
			Slab = reader.EtoColor(IoSlabKey);
			Edge = reader.EtoColor(IoEdgeKey);
			Text = reader.EtoColor(IoTextKey);
			Overlay = reader.Storable<FillDescription>(IoOverlayKey);
		}
	}

	/// <summary>
	/// Represents a complete set of <see cref="Shade"/>s, one for each
	/// of the creatures in the bestiary defined by
	/// <see cref="ShadeKind"/>.
	/// </summary>
	public sealed class Shades : IStorable
	{

		/// <summary>
		/// Always seven non-null shades, enforced by the private constructor; slot i holds the
		/// shade for the ShadeKind whose integer value is i.
		/// </summary>
		private readonly Shade[] _array;

		private const string IoPaletteKey = "palette";


		/// <summary>
		/// Parameter order fixes the slots: normal 0, hidden 1, disabled 2, normalSelected 3,
		/// hiddenSelected 4, disabledSelected 5, tentative 6. The ShadeKind indexer relies on the
		/// enum values matching these positions.
		/// </summary>
		public Shades(Shade normal, Shade hidden, Shade disabled, Shade normalSelected, Shade hiddenSelected, Shade disabledSelected, Shade tentative) : this(new[] { normal, hidden, disabled, normalSelected, hiddenSelected, disabledSelected, tentative }) { }

		/// <summary>
		/// Every way of making an instance ends here, including the reader constructor, With, Fade
		/// and Interpolate, so the seven-element, no-null rule always holds.
		/// </summary>
		private Shades(Shade[] array)
		{
			_array = array ?? throw new ArgumentNullException(nameof(array));
			if (_array.Length != 7) throw new ArgumentException("Shade array must contain seven elements.");
			for (int i = 0; i < _array.Length; i++) if (_array[i] == null) throw new ArgumentException("Shade array may not contain null elements.");
		}


		/// <summary>
		/// The normal and disabled entries share apex, slab and text colours and differ in edge
		/// colour and the overlay; the two selected entries repeat that pattern.
		/// </summary>
		private static Shades CreateDefaultLit()
		{
			// One overlay value is used for both disabled entries; WithA(0.75F) makes it partly
			// transparent.
			var overlay = FillDescription.Solid(Color.FromRgb(0xD9D9D9).WithA(0.75F));

			return new Shades
			(
				new Shade(Color.FromRgb(0xE6E6E6), Color.FromRgb(0xABABAB), Color.FromRgb(0x404040), Color.FromRgb(0x131313), new FillDescription()),
				new Shade(Color.FromRgb(0xB9B9B9), Color.FromRgb(0x898989), Color.FromRgb(0x313131), Color.FromRgb(0x0D0D0D), new FillDescription()),
				new Shade(Color.FromRgb(0xE6E6E6), Color.FromRgb(0xABABAB), Color.FromRgb(0x8E8E8E), Color.FromRgb(0x131313), overlay),
				new Shade(Color.FromRgb(0xC8E98B), Color.FromRgb(0x91AF53), Color.FromRgb(0x324300), Color.FromRgb(0x0F1307), new FillDescription()),
				new Shade(Color.FromRgb(0x9EBD61), Color.FromRgb(0x718E30), Color.FromRgb(0x263400), Color.FromRgb(0x090D03), new FillDescription()),
				new Shade(Color.FromRgb(0xC8E98B), Color.FromRgb(0x91AF53), Color.FromRgb(0x7B9054), Color.FromRgb(0x0F1307), overlay),
				new Shade(Color.FromRgb(0x96C8FF), Color.FromRgb(0x70A1D6), Color.FromRgb(0x4C7BAE), Color.FromRgb(0x496380), new FillDescription())
			);
		}

		/// <summary>
		/// Here each disabled entry repeats its normal counterpart's four colours exactly and
		/// differs only by the overlay.
		/// </summary>
		private static Shades CreateDefaultDim()
		{
			var overlay = FillDescription.Solid(Color.FromRgb(0xBDBDBD).WithA(0.7F));

			return new Shades
			(
				new Shade(Color.FromRgb(0x3E3E3E), Color.FromRgb(0x2B2B2B), Color.FromRgb(0x0A0A0A), Color.FromRgb(0xD5D5D5), new FillDescription()),
				new Shade(Color.FromRgb(0x616161), Color.FromRgb(0x464646), Color.FromRgb(0x151515), Color.FromRgb(0xDDDDDD), new FillDescription()),
				new Shade(Color.FromRgb(0x3E3E3E), Color.FromRgb(0x2B2B2B), Color.FromRgb(0x0A0A0A), Color.FromRgb(0xD5D5D5), overlay),
				new Shade(Color.FromRgb(0x59772E), Color.FromRgb(0x3C5808), Color.FromRgb(0x111D00), Color.FromRgb(0xDCE3D4), new FillDescription()),
				new Shade(Color.FromRgb(0x74934A), Color.FromRgb(0x516E24), Color.FromRgb(0x182700), Color.FromRgb(0xE2E9DA), new FillDescription()),
				new Shade(Color.FromRgb(0x59772E), Color.FromRgb(0x3C5808), Color.FromRgb(0x111D00), Color.FromRgb(0xDCE3D4), overlay),
				new Shade(Color.FromRgb(0x1F73D1), Color.FromRgb(0x0052A3), Color.FromRgb(0x001A3D), Color.FromRgb(0xD4E3F8), new FillDescription())
			);
		}


		/// <summary>
		/// Gets a <see cref="Shade"/> from the palette.
		/// </summary>
		public Shade this[ShadeKind kind] { get { return _array[(int)kind]; } }

		/// <summary>
		/// Takes the selection state from the object itself.
		/// </summary>
		public Shade this[IDocumentObject documentObject] { get { return this[documentObject, documentObject.Selected]; } }

		public Shade this[IDocumentObject documentObject, bool selected]
		{
			get
			{
				// The activity and display tests use the founding object, but selected still comes
				// from the argument.
				if (documentObject == null) throw new ArgumentNullException(nameof(documentObject));
				documentObject = documentObject.FoundingObject;
				switch (documentObject.Activity)
				{
					// Disabled takes precedence: a disabled object gets a disabled shade whatever
					// its display state.
					case ObjectActivity.Disabled:
						return selected ?
							this[ShadeKind.DisabledSelected] :
							this[ShadeKind.Disabled];
					default:
						switch (documentObject.Display)
						{
							case ObjectDisplay.Visible:
								return selected ?
									this[ShadeKind.NormalSelected] :
									this[ShadeKind.Normal];
							// Any display value other than Visible maps to the hidden shades; this
							// indexer never returns the tentative shade.
							default:
								return selected ?
									this[ShadeKind.HiddenSelected] :
									this[ShadeKind.Hidden];

						}
				}
			}
		}


		/// <summary>
		/// Get a new datastructure with the given element replaced with
		/// the given shade.
		/// </summary>
		public Shades With(ShadeKind kind, Shade shade)
		{
			// A kind outside the seven slots throws at the array access. Passing the shade already
			// in that slot returns this instance.
			int index = (int)kind;
			if (ReferenceEquals(_array[index], shade)) return this;
			var array = _array.Duplicate();
			array[index] = shade;
			// A null shade is rejected here by the private constructor's checks.
			return new Shades(array);
		}



		public Shades Fade(float factor)
		{
			if (factor.Equals(1F)) return this;
			var array = new Shade[_array.Length];
			// Fades each of the seven shades by the same factor.
			for (int i = 0; i < _array.Length; i++)
				array[i] = _array[i].Fade(factor);
			return new Shades(array);
		}

		public Shades Interpolate(Shades other, float factor)
		{
			if (factor.Equals(0F)) return this;
			if (factor.Equals(1F)) return other;
			var array = new Shade[_array.Length];
			// Pairs shades by index, so each shade blends only with the other palette's shade of
			// the same kind.
			for (int i = 0; i < array.Length; i++)
				array[i] = _array[i].Interpolate(other._array[i], factor);
			return new Shades(array);
		}


		/// <inheritdoc />
		// Changes to this binary format are breaking changes.
		public void Store(IWriter writer)
		{
			// Writes the seven shades in array order. The reader constructor passes what it reads
			// through the private constructor, which rejects anything but seven non-null shades.
			writer.StorableArray(IoPaletteKey, _array);
		}

		/// <inheritdoc />
		public Shades(IReader reader) : this(reader.StorableArray<Shade>(IoPaletteKey)) { }


		/// <summary>
		/// "Dark on light," associated with
		/// <see cref="Eto.Forms.ColorScheme.Light"/>.
		/// </summary>
		public static readonly Shades DefaultLit = CreateDefaultLit();

		/// <summary>
		/// "Light on dark," associated with
		/// <see cref="Eto.Forms.ColorScheme.Dark"/>.
		/// </summary>
		public static readonly Shades DefaultDim = CreateDefaultDim();

	}
}
