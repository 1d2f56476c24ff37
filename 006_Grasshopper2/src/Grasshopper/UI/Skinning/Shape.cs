using System;
using Eto.Drawing;
using GrasshopperIO;
using Grasshopper.Extensions;

namespace Grasshopper.UI.Skinning
{
	/// <summary>
	/// Immutable geometry and fonts for objects: corner radii, edge thickness, bar size and two
	/// fonts.
	/// </summary>
	public sealed class Shape : IStorable
	{
		public static Shape Default { get; } = new Shape(3, 2, 3);

		/// <summary>
		/// Initializes a new instance of the Shape class.
		/// </summary>
		/// <param name="corners">Corner roundings.</param>
		public Shape(float corners = 3, float thickness = 2, float bar = 3) : this(corners, thickness, bar, null, null)
		{
		}

		/// <summary>
		/// Initializes a fully configured instance of the Shape class.
		/// </summary>
		/// <param name="corners">Corner roundings.</param>
		/// <param name="thickness">Edge thickness.</param>
		public Shape(float corners, float thickness, float bar, FontDescription fontWord = null, FontDescription fontCode = null)
			: this(new CornerRadii(float.IsNaN(corners) ? 0 : Math.Max(0F, corners)), thickness, bar, fontWord, fontCode)
		{
		}

		/// <summary>
		/// Initializes a fully configured instance of the Shape class.
		/// </summary>
		/// <param name="corners">Corner roundings.</param>
		/// <param name="thickness">Edge thickness.</param>
		public Shape(CornerRadii corners, float thickness, float bar, FontDescription fontWord, FontDescription fontCode)
		{
			// NaN bar and thickness become 0 so that later clamping and drawing never see NaN.
			if (float.IsNaN(bar)) bar = 0;
			if (float.IsNaN(thickness)) thickness = 0;

			this.Bar = bar.Clip(0, bar);
			this.Corners = corners;
			this.Thickness = Math.Max(0, thickness);
			// Null fonts fall back to the default sans font for words and the default mono font
			// for code.
			this.FontWord = fontWord ?? FontDescription.DefaultSans;
			this.FontCode = fontCode ?? FontDescription.DefaultMono;
		}

		public float Bar { get; }

		/// <summary>
		/// Gets a value indicating the thickness of edges.
		/// </summary>
		public float Thickness { get; }

		/// <summary>
		/// Gets the corner roundings used by this style.
		/// </summary>
		public CornerRadii Corners { get; }

		public FontDescription FontWord { get; }
		public FontDescription FontCode { get; }

		/// <summary>
		/// Interpolates between two skins and produces a third.
		/// </summary>
		public Shape Interpolate(Shape other, float factor)
		{
			// The same instance or an end factor returns an existing Shape, so nothing is blended.
			if (ReferenceEquals(this, other)) return this;
			if (factor.Equals(0)) return this;
			if (factor.Equals(1)) return other;

			// Linear blend. For example, thickness 2 and 4 at factor 0.25 give 0.75*2 + 0.25*4 =
			// 2.5.
			float i = 1F - factor;
			float n_thickness = i * this.Thickness + factor * other.Thickness;
			var n_round = this.Corners * i + other.Corners * factor;
			float n_bar = i * this.Bar + factor * other.Bar;

			var n_fontWord = this.FontWord.Interpolate(other.FontWord, factor);
			var n_fontCode = this.FontCode.Interpolate(other.FontCode, factor);

			return new Shape(n_round, n_thickness, n_bar, n_fontWord, n_fontCode);
		}

		public Shape WithThickness(float thickness) => new Shape(this.Corners, thickness, this.Bar, this.FontWord, this.FontCode);

		public Shape WithCorners(float corners) => new Shape(corners, this.Thickness, this.Bar, this.FontWord, this.FontCode);

		public Shape WithCorners(CornerRadii corners) => new Shape(corners, this.Thickness, this.Bar, this.FontWord, this.FontCode);

		public Shape WithBar(float bar) => new Shape(this.Corners, this.Thickness, bar, this.FontWord, this.FontCode);

		/// <summary>
		/// A null argument keeps the current font, so a single font can be changed on its own.
		/// </summary>
		public Shape WithFont(FontDescription fontWord = null, FontDescription fontCode = null) => new Shape(this.Corners, this.Thickness, this.Bar, fontWord ?? this.FontWord, fontCode ?? this.FontCode);

		public Shape(IReader reader)
			: this(
				reader.Storable<CornerRadii>(nameof(Corners)),
				reader.Number32(nameof(Thickness)),
				reader.Number32(nameof(Bar)),
				reader.Storable<FontDescription>("Font"),
				reader.Storable<FontDescription>("Code"))
		{
		}

		/// <summary>
		/// Keys must match those read by the reader constructor. The fonts are stored as "Font" and
		/// "Code", not by property name.
		/// </summary>
		public void Store(IWriter writer)
		{
			writer.Number32(nameof(this.Bar), this.Bar);
			writer.Storable("Font", this.FontWord);
			writer.Storable("Code", this.FontCode);
			writer.Storable(nameof(this.Corners), this.Corners);
			writer.Number32(nameof(this.Thickness), this.Thickness);
		}
	}
}
