/*
 * Holds the geometric style values for drawn objects: corner radii, an edge thickness and a bar
 * size, plus fonts fetched from StandardFonts. Negative or NaN thickness and bar become zero, and
 * so does a negative or NaN single corner radius. Instances are immutable: the With methods and
 * Interpolate build new ones.
 */
using System;

using Eto.Drawing;

using Grasshopper2.Eto.Drawing;

using GrasshopperIO;

namespace Grasshopper2.UI.Skinning
{

	public sealed class Shape : IStorable
	{

		/// <summary>
		/// Corners 3, thickness 2, bar 3, whereas the float constructor's parameter defaults give
		/// 3, 3, 3.
		/// </summary>
		public static Shape Default { get; } = new Shape(3F, 2, 3);


		/// <summary>
		/// The single radius is clamped before CornerRadii is built. A CornerRadii passed straight
		/// to the other constructor is stored unchecked.
		/// </summary>
		public Shape(float corners = 3, float thickness = 3, float bar = 3) : this(new CornerRadii(float.IsNaN(corners) ? 0F : Math.Max(0F, corners)), thickness, bar) { }

		public Shape(CornerRadii corners, float thickness, float bar)
		{
			if (float.IsNaN(bar) || bar < 0) bar = 0F;
			if (float.IsNaN(thickness) || thickness < 0F) thickness = 0F;
			Bar = bar;
			Corners = corners;
			Thickness = thickness;
		}

		public float Bar { get; }

		public float Thickness { get; }

		public CornerRadii Corners { get; }

		/// <summary>
		/// The fonts are fetched on every access and take no part in storage or interpolation.
		/// </summary>
		public Font FontLoud { get { return StandardFonts.Sans(FontSize.Normal, FontStyle.Bold); } }

		public Font FontWord { get { return StandardFonts.Sans(FontSize.Normal); } }

		public Font FontCode { get { return StandardFonts.Mono(FontSize.Normal); } }


		/// <summary>
		/// Interpolates between two coordinate schemes.
		/// </summary>
		public Shape Interpolate(Shape other, float factor)
		{
			// The same instance, or an exact factor of 0 or 1, returns an existing shape.
			// Otherwise each value blends linearly; for example thickness 2 to 4 at factor 0.25
			// gives 0.75 × 2 + 0.25 × 4 = 2.5.
			if (ReferenceEquals(this, other)) return this;
			if (factor.Equals(0F)) return this;
			if (factor.Equals(1F)) return other;
			float remainder = 1F - factor;
			float pixel = remainder * Thickness + factor * other.Thickness;
			var radius = Corners * remainder + other.Corners * factor;
			float rail = remainder * Bar + factor * other.Bar;
			return new Shape(radius, pixel, rail);
		}


		public Shape WithThickness(float thickness)
		{
			return new Shape(Corners, thickness, Bar);
		}
		public Shape WithCorners(float corners)
		{
			return new Shape(corners, Thickness, Bar);
		}
		public Shape WithCorners(CornerRadii corners)
		{
			return new Shape(corners, Thickness, Bar);
		}
		public Shape WithBar(float bar)
		{
			return new Shape(Corners, Thickness, bar);
		}



		/// <inheritdoc/>
		public Shape(IReader reader) : this(reader.Storable<CornerRadii>("Corners"), reader.Number32("Thickness"), reader.Number32("Bar")) { }

		/// <inheritdoc />
		public void Store(IWriter writer)
		{
			writer.Number32("Bar", Bar);
			writer.Storable("Corners", Corners);
			writer.Number32("Thickness", Thickness);
		}

	}
}
