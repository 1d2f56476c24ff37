/*
 * Represents a colour as a point inside the CMY cube. Colours are converted to CMY channels stored
 * in X, Y and Z, with alpha in W, and turned back into colours through Colour.FromCmy. The picture
 * of the current slice comes from a texture cache keyed on the Y (magenta) coordinate, and that
 * cache is emptied whenever the palette filter really changes. The channel methods show each
 * coordinate from 0..1 as a percentage from 0 to 100.
 */
using Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.Imaging;
using Grasshopper2.Types.Colour;
using Grasshopper2.UI.Icon;
using Rhino.Geometry;
using System;

namespace Grasshopper2.UI.ColourPicker.Models
{
	public sealed class CmyCube : AbstractColourCube
	{
		public CmyCube(Colour colour) : base(_nomen, ColourToPointStatic(colour), colour) { }

		/// <summary>
		/// The cache builds textures at 128 pixels for low quality and 360 pixels for high quality,
		/// with no padding.
		/// </summary>
		private readonly CmyCubeCache _cache = new(128, 360, 0);

		private static readonly Nomen _nomen = "Colour.Models.CMY" +
			"//Subtractive Cyan, Magenta, and Yellow ink model." + Environment.NewLine +
			Environment.NewLine +
			"This colour space is the inverse of the sRGB space and does not accurately approximate the " +
			"behaviour of physical colour reproduction. For a decent simulation of colour printing, detailed " +
			"information regarding both the inks and the substrate is required.";
		private static readonly IIcon _icon = StandardIcons.ColourModelCmy();

		/// <summary>
		/// This method is static so that the base constructor call can use it before the instance
		/// exists.
		/// </summary>
		private static Point4d ColourToPointStatic(Colour colour)
		{
			colour = colour.WithSpace(Space.Cmy);

			double x = colour[0], y = colour[1], z = colour[2];
			// Only alpha is clipped here. The three CMY channels are passed through as WithSpace
			// returns them.
			float alpha = colour.Alpha.Clip(0.0f, 1.0f);
			return new Point4d(x, y, z, alpha);
		}
		protected override Point4d ToPoint(Colour colour) => ColourToPointStatic(colour);
		protected override Colour ToColour(Point4d point) => 
			Colour.FromCmy(point.X, point.Y, point.Z, (float)point.W);

		public override string Format => string.Format("CMY: {0:0}%, {1:0}%, {2:0}%",
			Coordinate.X * 100.0, Coordinate.Y * 100.0, Coordinate.Z * 100.0);
		public override IIcon Icon => _icon;

		/// <summary>
		/// The Y coordinate becomes the cache key. The cache rounds it to 255 levels, so nearby
		/// magenta values share a single texture.
		/// </summary>
		protected override IMultiResolutionTexture GetTexture() => _cache[(decimal)Coordinate.Y, TextureCacheAccess.PrettyNow];

		public override NamedPalette Filter
		{
			get => _cache.Filter;
			set
			{
				// The cache is cleared only on a real change, so assigning the same palette again
				// keeps the textures already built.
				if (_cache.Filter != value)
				{
					_cache.Filter = value;
					_cache.Clear();
				}
			}
		}

		public override void GetChannels(out UiNumber channel1, out UiNumber channel2, out UiNumber channel3)
		{
			// Each 0..1 coordinate is shown as a percentage, for example X 0.25 becomes 25.
			channel1 = new UiNumber(0, (decimal)Coordinate.X * 100.0m, 0.0m, 100.0m);
			channel2 = new UiNumber(0, (decimal)Coordinate.Y * 100.0m, 0.0m, 100.0m);
			channel3 = new UiNumber(0, (decimal)Coordinate.Z * 100.0m, 0.0m, 100.0m);
		}

		public override void SetChannels(UiNumber channel1, UiNumber channel2, UiNumber channel3)
		{
			// This undoes GetChannels, so 25 becomes 0.25. Values are not clipped here, and W is
			// copied from the current coordinate so alpha is left unchanged.
			double x = 0.01 * (double)channel1.Value;
			double y = 0.01 * (double)channel2.Value;
			double z = 0.01 * (double)channel3.Value;
			Point4d newCoordinate = new(x, y, z, Coordinate.W);

			// If the colour changed, assign the new one:
			if (newCoordinate != Coordinate)
				AssignCubeState(newCoordinate, ToColour(newCoordinate));
		}
	}
}
