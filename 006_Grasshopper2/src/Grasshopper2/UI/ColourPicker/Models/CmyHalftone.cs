using Eto.Drawing;
using Grasshopper2.Extensions;
using System;

namespace Grasshopper2.UI.ColourPicker.Models
{
	/// <summary>
	/// Represents a simple raster matrix of a certain density and orientation.
	/// </summary>
	internal struct HalftoneRaster
	{
		public HalftoneRaster(float size, float angle)
		{
			// Represent the dimension as a density:
			size = 1.0f / size;

			// Convert angle to radians and precompute the frequency
			// and offset vectors:
			angle = (float)Math.PI * (angle / 180.0f);
			_ax = size * (float)Math.Cos(angle);
			_ay = size * (float)Math.Sin(angle);
			// The second axis is the first rotated by 90 degrees, making the grid square.
			_bx = -_ay;
			_by = _ax;

			// Choose a hardness factor:
			_factor = 3.0f;
		}
		private readonly float _ax, _ay, _bx, _by, _factor;

		public float ValueAt(float x, float y)
		{
			// Project the coordinates onto the space defined by the 1D frequency and offset vectors:
			float projectorX = (_ax * x) + (_bx * y);
			float projectorY = (_ay * x) + (_by * y);

			// Snap this location to the nearest cell center:
			float cellX = (float)Math.Round(projectorX, MidpointRounding.AwayFromZero);
			float cellY = (float)Math.Round(projectorY, MidpointRounding.AwayFromZero);

			// Compute the distance between the location and the nearest cell:
			float del1 = projectorX - cellX, del2 = projectorY - cellY;
			float distanceSquared = (del1 * del1) + (del2 * del2);

			// Normalise the value, modify it by the hardness
			// factor, then invert the result:
			return 1.0f - (distanceSquared * _factor).Clip(0.0f, 1.0f);
		}

		public float ValueAt(float x, float y, float threshold)
		{
			// Compute the raw value first:
			float raw = ValueAt(x, y);

			// Compute the maximum value for the threshold:
			float threshMax = (threshold * 2.0f).Clip(0.0f, 1.0f);

			// Recompute the raw value:
			return ((raw - threshold) / (threshMax - threshold)).Clip(0.0f, 1.0f);
		}
	}
	/// <summary>
	/// Represents a CMYK halftone colour shader.
	/// </summary>
	internal sealed class CmyHalftone
	{
		public CmyHalftone(float size, float cyanAngle, float magentaAngle, float yellowAngle)
		{
			// Generate new half-tone grids:
			_c = new HalftoneRaster(size, cyanAngle);
			_m = new HalftoneRaster(size, magentaAngle);
			_y = new HalftoneRaster(size, yellowAngle);
		}
		private readonly HalftoneRaster _c, _m, _y;

		public Color ColourAt(float x, float y, float hintC, float hintM, float hintY)
		{
			// Compute the raw raster values:
			float cyan = _c.ValueAt(x, y, hintC);
			float magenta = _m.ValueAt(x, y, hintM);
			float yellow = _y.ValueAt(x, y, hintY);
			return new ColorCMYK(cyan, magenta, yellow, 0.0f, 1.0f);
		}

		internal float MagentaNorm { get; set; }
		internal Color ShaderDelegate(int x, int y, double uNorm, double vNorm)
		{
			// Cyan follows the inverse of u, yellow follows v and magenta the inverse of the fixed
			// key, so each channel's dot coverage shrinks as its hint threshold rises.
			return ColourAt(x, y, 1.0f - (float)uNorm, 1.0f - MagentaNorm, (float)vNorm);
		}
	}
}
