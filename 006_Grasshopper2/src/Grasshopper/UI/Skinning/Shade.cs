/*
 * Describes how one drawn object is coloured: apex and slab fills, an edge, three text colours, a
 * glint and an overlay fill. It derives changed copies instead of editing in place. The apex-only
 * constructor derives edge and text, then hands off to the three-colour constructor, which derives
 * slab and glint and reuses text for TextY and TextZ. Eto pens and brushes for edge, apex and slab
 * are made on first use and kept. Because every colour is get-only, a cached object always matches
 * its colour.
 */
using System;
using Eto.Drawing;
using GrasshopperIO;
using Grasshopper.Doc;
using Grasshopper.Extensions;

namespace Grasshopper.UI.Skinning
{
	public sealed class Shade : IStorable
	{
		/// <summary>
		/// Each cache is null until its property is first read, and each new Shade starts with all
		/// caches empty.
		/// </summary>
		private Pen _edgePenCache;
		private SolidBrush _apexBrushCache;
		private SolidBrush _slabBrushCache;

		private const string IoFillKey = "fill";
		private const string IoEdgeKey = "edge";
		private const string IoTextKey = "text";
		private const string IoTextYKey = "texty";
		private const string IoTextZKey = "textz";
		private const string IoSlabKey = "slab";
		private const string IoGlintKey = "glint";
		private const string IoOverlayKey = "filter";

		/// <summary>
		/// Creates an object skin based on just an apex colour.
		/// Will autogenerate edge and text colour.
		/// </summary>
		public Shade(Color apex)
			: this(apex, apex.Darken(0.7f), apex.Contrast(0.8f))
		{
		}

		/// <summary>
		/// Creates an object skin based on an apex colour, an edge colour
		/// and a text colour.
		/// </summary>
		public Shade(Color apex, Color edge, Color text)
			: this(apex, apex.Darken(0.2f), edge, text, text, text, apex.Lighten(0.65f), default)
		{
		}

		/// <summary>
		/// Creates a fully-configurable object skin.
		/// </summary>
		public Shade(Color apex,
			Color slab,
			Color edge,
			Color text,
			Color textY,
			Color textZ,
			Color glint,
			FillDescription overlay)
		{
			this.Apex = apex;
			this.Slab = slab;
			this.Edge = edge;
			this.Text = text;
			this.TextY = textY;
			this.TextZ = textZ;
			this.Glint = glint;
			this.Overlay = overlay;
		}

		public Color Apex { get; }

		public Color Slab { get; }

		public Color Edge { get; }

		public Color Text { get; }

		public Color TextY { get; }

		public Color TextZ { get; }

		public Color Glint { get; }

		public FillDescription Overlay { get; }

		/// <summary>
		/// Gets the edge pen (when first accessed, this property caches an ETO pen).
		/// </summary>
		internal Pen EdgePen => this._edgePenCache ?? (this._edgePenCache = new Pen(this.Edge));

		/// <summary>
		/// Gets the apex brush (when first accessed, this property caches an ETO brush).
		/// </summary>
		internal SolidBrush ApexBrush => this._apexBrushCache ?? (this._apexBrushCache = new SolidBrush(this.Apex));

		/// <summary>
		/// Gets the slab brush (when first accessed, this property caches an ETO brush).
		/// </summary>
		internal SolidBrush SlabBrush => this._slabBrushCache ?? (this._slabBrushCache = new SolidBrush(this.Slab));

		/// <summary>
		/// Each With method builds a new instance even when the value is unchanged, so the caches
		/// of the result are rebuilt on demand.
		/// </summary>
		public Shade WithApex(Color apex) => new Shade(apex, this.Slab, this.Edge, this.Text, this.TextY, this.TextZ, this.Glint, this.Overlay);

		public Shade WithSlab(Color slab) => new Shade(this.Apex, slab, this.Edge, this.Text, this.TextY, this.TextZ, this.Glint, this.Overlay);

		public Shade WithEdge(Color edge) => new Shade(this.Apex, this.Slab, edge, this.Text, this.TextY, this.TextZ, this.Glint, this.Overlay);

		/// <summary>
		/// A null textY or textZ falls back to text, so WithText(t, null, z) gives TextY t and
		/// TextZ z.
		/// </summary>
		public Shade WithText(Color text, Color? textY, Color? textZ) => new Shade(this.Apex, this.Slab, this.Edge, text, textY ?? text, textZ ?? text, this.Glint, this.Overlay);

		public Shade WithGlint(Color glint) => new Shade(this.Apex, this.Slab, this.Edge, this.Text, this.TextY, this.TextZ, glint, this.Overlay);

		/// <summary>
		/// Clears only the glint alpha and keeps its colour channels. A glint that is already fully
		/// transparent returns this.
		/// </summary>
		public Shade WithoutGlint() => this.Glint.A.Equals(0)
			? this
			: new Shade(this.Apex, this.Slab, this.Edge, this.Text, this.TextY, this.TextZ, this.Glint.WithA(0), this.Overlay);

		public Shade WithOverlay(FillDescription fill) => new Shade(this.Apex, this.Slab, this.Edge, this.Text, this.TextY, this.TextZ, this.Glint, fill);

		public Shade WithoutOverlay() => new Shade(this.Apex, this.Slab, this.Edge, this.Text, this.TextY, this.TextZ, this.Glint, default);

		/// <summary>
		/// Every colour is multiplied by filter through MultiplyLinear, while the overlay is
		/// carried over unchanged.
		/// </summary>
		public Shade Combine(Color filter) => new Shade(
			this.Apex.MultiplyLinear(filter),
			this.Slab.MultiplyLinear(filter),
			this.Edge.MultiplyLinear(filter),
			this.Text.MultiplyLinear(filter),
			this.TextY.MultiplyLinear(filter),
			this.TextZ.MultiplyLinear(filter),
			this.Glint.MultiplyLinear(filter),
			this.Overlay);

		/// <summary>
		/// Any factor other than exactly 1 scales every alpha, the overlay's included, e.g. 0.5
		/// turns an apex alpha of 1 into 0.5.
		/// </summary>
		public Shade Fade(float factor)
		{
			if (factor.Equals(1F)) return this;

			return new Shade(
				this.Apex.WithA(this.Apex.A * factor),
				this.Slab.WithA(this.Slab.A * factor),
				this.Edge.WithA(this.Edge.A * factor),
				this.Text.WithA(this.Text.A * factor),
				this.TextY.WithA(this.TextY.A * factor),
				this.TextZ.WithA(this.TextZ.A * factor),
				this.Glint.WithA(this.Glint.A * factor),
				this.Overlay.WithAlpha(this.Overlay.Alpha * factor));
		}

		public Shade Interpolate(Shade other, float factor)
		{
			// Exactly 0 and 1 return the existing instances. In between, each colour and the
			// overlay are blended toward other by the same factor.
			if (factor.Equals(0F)) return this;
			if (factor.Equals(1F)) return other;

			return new Shade(
				this.Apex.MoveTo(other.Apex, factor),
				this.Slab.MoveTo(other.Slab, factor),
				this.Edge.MoveTo(other.Edge, factor),
				this.Text.MoveTo(other.Text, factor),
				this.TextY.MoveTo(other.TextY, factor),
				this.TextZ.MoveTo(other.TextZ, factor),
				this.Glint.MoveTo(other.Glint, factor),
				this.Overlay.Interpolate(other.Overlay, factor));
		}

		/// <summary>
		/// Apex is stored under fill and Overlay under filter, so stored keys don't follow property
		/// names. Changing any key stops older data from reading back.
		/// </summary>
		public void Store(IWriter writer)
		{
			// Fill is compulsory:
			writer.EtoColor(IoFillKey, this.Apex);
			writer.EtoColor(IoSlabKey, this.Slab);
			writer.EtoColor(IoEdgeKey, this.Edge);
			writer.EtoColor(IoTextKey, this.Text);
			// TextY and TextZ are written only when they differ from Text. The reader falls back
			// to Text when a key is absent, so a round trip restores both.
			if (!this.TextY.Equals(this.Text)) writer.EtoColor(IoTextYKey, this.TextY);
			if (!this.TextZ.Equals(this.Text)) writer.EtoColor(IoTextZKey, this.TextZ);
			writer.EtoColor(IoGlintKey, this.Glint);
			writer.Storable(IoOverlayKey, this.Overlay);
		}

		public Shade(IReader reader)
		{
			// Every key except texty and textz is read unconditionally; only those two are probed
			// with HasItem first.
			this.Apex = reader.EtoColor(IoFillKey);
			this.Slab = reader.EtoColor(IoSlabKey);
			this.Edge = reader.EtoColor(IoEdgeKey);
			this.Text = reader.EtoColor(IoTextKey);
			this.TextY = reader.HasItem(IoTextYKey) ? reader.EtoColor(IoTextYKey) : this.Text;
			this.TextZ = reader.HasItem(IoTextZKey) ? reader.EtoColor(IoTextZKey) : this.Text;
			this.Glint = reader.EtoColor(IoGlintKey);
			this.Overlay = reader.Storable<FillDescription>(IoOverlayKey);
		}
	}
}
