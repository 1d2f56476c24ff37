using Eto.Drawing;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.Imaging;
using Grasshopper2.Types.Colour;
using Rhino.Geometry;
using System;
using System.Threading;

namespace Grasshopper2.UI.ColourPicker.Models
{
	public sealed class HspSphereCache : LazyTextureCache<SphereRotation>
	{
		public HspSphereCache(int lowQuality, int highQuality, int padding) 
			: base(new Size(lowQuality, lowQuality), new Size(highQuality, highQuality), padding) 
		{
			// Only two rotations are kept, since each new rotation replaces the previous texture.
			CacheLimit = 2;
		}

		protected override Bitmap CreateTexture(Size size, int padding, SphereRotation rotation, CancellationToken token)
		{
			// The bitmap is enlarged by the padding on every side, while the sphere is drawn
			// inside the padded area.
			Bitmap bitmap = new(size.Width + 2 * padding, size.Height + 2 * padding, PixelFormat.Format32bppRgba);

			// To create a hue-saturation bitmap based on a viewing direction, we first create
			// a sphere that has been rotated accordingly. Then we cast points as rays from infinity
			// onto this sphere, and return the texture mapped colour of the hit coordinates.
			// We need the unit circle residing on the perpendicular plane as a reference for
			// computing hues, though.

			// Create a rotated sphere first:
			Sphere sphere = rotation.Sphere(new CircleF(0.0f, 0.0f, 1.0f));
			Plane hueRef = sphere.EquatorialPlane;

			NumberMap mapX = new(0.0, size.Width, -1.0, 1.0);
			NumberMap mapY = new(0.0, size.Height, -1.0, 1.0);
			using BitmapData data = bitmap.Lock();
			for (int x = 0; x < size.Width; x++)
			{
				// Stop generating after a cancellation request:
				if (token.IsCancellationRequested)
					return bitmap;

				for (int y = 0; y < size.Height; y++)
				{
					// Map the integer address to a normalised
					// circle address, with the origin at the
					// center:
					double normX = mapX.Map(x + 0.5), 
						normY = mapY.Map(y + 0.5);

					double distance = (normX * normX) + (normY * normY);
					// Pixels outside the disk are pulled back onto its rim, so corners repeat the
					// edge colour and never read a negative z.
					if (distance > 1.0)
					{
						// Limit the coordinate to the unit circle:
						distance = 1.0 / Math.Sqrt(distance);
						normX *= distance;
						normY *= distance;
					}

					// Compute the z coordinate:
					double normZ = 1 - (normX * normX) - (normY * normY);
					// Rounding can leave a tiny negative value at the rim, which is treated as
					// zero.
					if (normZ > 0)
						normZ = Math.Sqrt(normZ);
					else
						normZ = 0.0;

					// Project the point onto the sphere:
					Vector3d normal = new(normX, normY, normZ);
					// Hue is the angle around the rotated equator's normal; saturation is the
					// angle away from it, with 0 to π mapped to 0..1.
					double clipHue = Math.Atan2(hueRef.YAxis * normal, hueRef.XAxis * normal);
					double clipSat = Math.Acos(hueRef.ZAxis * normal);

					// Map the spherical coordinates to the HSP colour space:
					float hue = (float)Maths.Wrap((clipHue * 180.0) / Math.PI, 0.0, 360.0);
					// Every pixel shares the luminance of the view's perpendicular, so the disk is
					// a constant-luminance slice.
					float spec = (float)rotation.Perpendicular;
					float sat = (float)(clipSat / Math.PI).Clip(0.0, 1.0);

					// Sample the texture, inverting the saturation axis:
					ColourConversions.Hsp_Rgb(hue, spec, 1.0f - sat, out float r, out float g, out float b);
					Color circleColor = new(r, g, b, 1.0f);

					// Draw the colour to the output bitmap:
					data.SetPixel(x + padding, y + padding, circleColor);
				}
			}

			if (padding > 0)
				data.FrameEdges(padding);
			return bitmap;
		}

		private class NumberMap
		{
			/// <summary>
			/// A degenerate source or target span leaves both factors at zero, so Map then always
			/// returns target0.
			/// </summary>
			public NumberMap(double source0, double source1, double target0, double target1)
			{
				_parameter0 = source0;
				_parameter1 = target0;
				_factor0 = 0;
				_factor1 = 0;

				// Ensure that parameter span is not degenerate:
				double span = source1 - source0;
				double span2 = target1 - target0;
				if (Math.Abs(span2) < 1e-64) return;
				if (Math.Abs(span) < 1e-64) return;

				// Cache factors:
				_factor0 = 1 / span;
				_factor1 = span2;
			}
			private readonly double _parameter0;
			private readonly double _factor0;
			private readonly double _parameter1;
			private readonly double _factor1;

			public double Map(double number)
			{
				number = (number - _parameter0) * _factor0;
				return _parameter1 + (number * _factor1);
			}
		}
	}
}
