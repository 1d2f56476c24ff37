/*
 * Represents a colour as a point on the H*SP ball. X holds hue divided by 360, Y holds perceived
 * luminance, Z holds saturation and W holds alpha. ToPoint keeps the previous hue and saturation
 * whenever the conversion leaves them undefined, so dragging through black, white or grey does not
 * make the pivot jump. Channels are shown as hue in degrees, saturation from 0 to 1 and luminance
 * as a percentage. Textures come from an HspSphereCache keyed on the ball's Rotation, and that
 * cache is cleared when the filter changes.
 */
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Imaging;
using Grasshopper2.Types.Colour;
using Grasshopper2.UI.Icon;
using Rhino.Geometry;
using System;

namespace Grasshopper2.UI.ColourPicker.Models
{
	public sealed class HspBall : AbstractColourBall
	{
		public HspBall(Colour colour) : base(_nomen, ColourToPointStatic(colour), colour, null) 
		{ 
			_cache.AutoCancelRendering = true;
		}

		/// <summary>
		/// Low quality is 48 pixels, high quality is 256 pixels, and padding is 2. The cache itself
		/// keeps at most two textures.
		/// </summary>
		private readonly HspSphereCache _cache = new(48, 256, 2);
		private static readonly Nomen _nomen = "Colour.Models.H*SP" +
			"//Chromatic Hue*, Saturation, and Perceived luminance model." + Environment.NewLine +
			Environment.NewLine +
			"The luminance axis of the `H*SP` colour space is based on the " +
			"`YCbCr(γ)` equations, yielding a luminance metric which closely tracks human " +
			"perception. That is, changing the hue of a colour should not affect the perceived " +
			"brightness of that colour." + Environment.NewLine +
			Environment.NewLine +
			"The H*SP space also relies on a slightly modified hue angle mapping (hence the asterisk) " +
			"to widen otherwise very narrow hue categories such as yellow.";
		private static readonly IIcon _icon = StandardIcons.ColourModelHsp();

		private static Point4d ColourToPointStatic(Colour colour)
		{
			// Convert to the appropriate hue space:
			colour = colour.WithSpace(Space.Hsp);

			// Components 1 and 2 are stored in swapped order, so saturation goes to Z and
			// luminance to Y. A hue of 180 degrees becomes X 0.5. Unlike the CMY cube, alpha is
			// not clipped here.
			return new Point4d(colour[0] / 360.0, colour[2], colour[1], colour.Alpha);
		}
		protected override Point4d ToPoint(Colour colour)
		{
			Point4d point = ColourToPointStatic(colour);
			// This reads the current Coordinate, so the result depends on the ball's previous
			// state as well as on the colour passed in.
			if (point.Y <= 0.0 || point.Y >= 1.0)
			{
				// Luminance is 100% or 0%, meaning the radial axis is destroyed.
				// Hue and luminance cannot be interpreted by the existing coordinate.
				point.X = Coordinate.X;
				point.Z = Coordinate.Z;
			}
			else if (point.Z <= 0.0)
			{
				// Luminance is greater than 0, but saturation is. Snap the hue to the existing
				// coordinate.
				point.X = Coordinate.X;
			}

			return point;
		}
		/// <summary>
		/// This reverses the layout used by ColourToPointStatic: X times 360 is the hue, Z is the
		/// saturation and Y is the luminance.
		/// </summary>
		protected override Colour ToColour(Point4d point) => Colour.FromHsp(point.X * 360.0, point.Z, point.Y, (float)point.W);

		public override void GetChannels(out UiNumber channel1, out UiNumber channel2, out UiNumber channel3)
		{
			// For example, X 0.5 shows as 180 and Y 0.42 shows as 42, while Z is shown as it is,
			// with three decimals.
			channel1 = new UiNumber(1, (decimal)Coordinate.X * 360.0m, 0.0m, 360.0m);
			channel2 = new UiNumber(3, (decimal)Coordinate.Z, 0.0m, 1.0m);
			channel3 = new UiNumber(1, (decimal)Coordinate.Y * 100.0m, 0.0m, 100.0m);
		}
		public override void SetChannels(UiNumber channel1, UiNumber channel2, UiNumber channel3)
		{
			// Normalise incoming values before applying them:
			double hue = (double)channel1.Value / 360.0;
			double sat = (double)channel2.Value;
			double lum = (double)channel3.Value / 100.0;

			// Hue is wrapped rather than clipped, so that hue can pass through 360 degrees.
			// Saturation and luminance are clipped to 0..1.
			hue = Maths.Wrap(hue, 0.0, 1.0);
			Maths.Clip(0.0, 1.0, ref sat, ref lum);
			// The arguments are ordered hue, luminance, saturation to match the point layout used
			// in ColourToPointStatic.
			Point4d point = new(hue, lum, sat, Coordinate.W);

			// If the colour changed, assign the new one:
			if (Coordinate != point)
				AssignSphereState(point, ToColour(point), Rotation);
		}

		public override string Format => string.Format("h*sp: {0:0}°, {1:0.00}, {2:0}%",
			Coordinate.X * 360.0, Coordinate.Z, Coordinate.Y * 100.0);
		public override IIcon Icon => _icon;

		/// <summary>
		/// Each Rotation key gets its own texture.
		/// </summary>
		protected override IMultiResolutionTexture GetTexture() => _cache[Rotation, TextureCacheAccess.QuickNowPrettyLater];
		public override NamedPalette Filter
		{
			get => _cache.Filter;
			set
			{
				// As in the CMY cube, the cache is cleared only when the palette really changes.
				if (_cache.Filter != value)
				{
					_cache.Filter = value;
					_cache.Clear();
				}
			}
		}
	}
}
