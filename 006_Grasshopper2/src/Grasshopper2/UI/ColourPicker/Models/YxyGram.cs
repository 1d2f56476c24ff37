using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.Imaging;
using Grasshopper2.Types.Colour;
using Grasshopper2.UI.Icon;
using Rhino.Geometry;
using System;

namespace Grasshopper2.UI.ColourPicker.Models
{
	public sealed class YxyGram : IColourSpace
	{
		/// <summary>
		/// Colour is reassigned after the point constructor so the exact input colour is kept, not
		/// the one rebuilt from the clipped coordinate.
		/// </summary>
		public YxyGram(Colour colour) : this(ToPoint(colour))
		{
			Colour = colour;
		}
		public YxyGram(Point4d point)
		{
			// Coordinates are clipped before conversion: x, y and alpha to 0..1, luminance to
			// 0..100 percent.
			point.X = point.X.Clip(0.0, 1.0);
			point.Y = point.Y.Clip(0.0, 1.0);
			point.Z = point.Z.Clip(0.0, 100.0);
			point.W = point.W.Clip(0.0, 1.0);
			Colour colour = ToColour(point);

			Coordinate = point;
			Colour = colour;
		}
		private readonly YxyDiagramCache _cache = new(64, 256, 0);
		private class MouseRecord
		{
			public PointF Down { get; set; }
			public Point4d Coordinate { get; set; }
		}
		
		private YxyDiagramGeometry _geometry = new(new RectangleF(0, 0, 250, 250));

		private static readonly Nomen _nomen = "Colour.Models.CIE Chromaticity" +
			"//Chromatic x, y and Luminance(Y) spectral model." + Environment.NewLine +
			Environment.NewLine +
			"The CIE Yxy colour model, also sometimes called the \"Chromaticity Diagram\" is one of the important models to come out of the" +
			" the late 1920's Wright and Guild experiments on human colour vision. It provides a device-indepedent link between the physics" +
			" of chromatically pure colours and the colour receptors in the average human eye." + Environment.NewLine +
			Environment.NewLine +
			"Because of this solid grounding, the Yxy model often serves as the basis for the formulation of colour standards, such as " +
			"traffic lights or warning symbols." + Environment.NewLine +
			Environment.NewLine +
			"The shaded triangle in the middle of the space represents the sRGB gamut, meaning any Yxy coordinate outside " +
			"of this triangle cannot be represented correctly on most digital screens.";
		private static readonly IIcon _icon = StandardIcons.ColourModelYxy();

		public Colour Colour { get; private set; }
		public Point4d Coordinate { get; private set; }
		public PointF Pivot { get; private set; }
		public PointF ProjectedPivot { get; private set; }
		public float Zoom { get; private set; }

		public string Format => string.Format("xyY: ({0:0.00}, {1:0.00}) {2:0}%",
			Coordinate.X, Coordinate.Y, Coordinate.Z);
		public Nomen Nomen => _nomen;
		public IIcon Icon => _icon;

		public void SetColour(Colour colour)
		{
			Coordinate = ToPoint(colour);
			Colour = colour;
		}
		#region Mouse behaviours

		object IColourSpace.RespondToMouseDown(PointF mouse, MouseButtons buttons)
		{
			// Check if the mouse landed close to the pivot point. This will activate dragging.
			float distance = Pivot.Distance(mouse);
			// Either the plain or the zoom-scaled distance may be within 8, so the pivot stays
			// grabbable at any zoom level.
			if (distance <= 8 || distance * Zoom <= 8)
				return new MouseRecord { Down = mouse, Coordinate = Coordinate };
			else
				return null;
		}
		void IColourSpace.RespondToMouseMove(object mouseRecord, PointF mouse, MouseButtons buttons, Keys keys)
		{
			if (mouseRecord is MouseRecord record)
			{
				// We're dragging. Compute the new coordinates:
				double x = 0.8 * (mouse.X - record.Down.X) / _geometry.Grid.Width;
				double y = 0.9 * (mouse.Y - record.Down.Y) / _geometry.Grid.Height;

				// If Shift is pressed, we're not allowed to move diagonally. Figure out
				// which of the two directions was more dominant, and cancel the other:
				if (keys == Keys.Shift)
				{
					if (Math.Abs(x) > Math.Abs(y))
						y = 0;
					else
						x = 0;
				}

				// Build a new coordinate accordingly:
				Point4d newCoordinate = record.Coordinate;
				newCoordinate.X = (newCoordinate.X + x).Clip(0.0, 0.8);
				// Screen y grows downward while chromaticity y grows upward, hence the
				// subtraction.
				newCoordinate.Y = (newCoordinate.Y - y).Clip(0.0, 0.9);

				// Assign it, if it differs from the current one:
				if (newCoordinate != Coordinate)
				{
					Coordinate = newCoordinate;
					Colour = ToColour(newCoordinate);
				}
			}
		}
		void IColourSpace.RespondToMouseUp(object motionData, PointF mouse, MouseButtons buttons, Keys keys) { }

		#endregion
		#region Channel handling

		void IColourSpace.GetChannels(out UiNumber channel1, out UiNumber channel2, out UiNumber channel3)
		{
			// Channel ranges match the drag limits (x up to 0.8, y up to 0.9), not the 0..1 clip
			// used in the constructor.
			channel1 = new UiNumber(3, (decimal)Coordinate.X, 0.0m, 0.8m);
			channel2 = new UiNumber(3, (decimal)Coordinate.Y, 0.0m, 0.9m);
			channel3 = new UiNumber(0, (decimal)Coordinate.Z, 0.0m, 100.0m);
		}

		void IColourSpace.SetChannels(UiNumber channel1, UiNumber channel2, UiNumber channel3)
		{
			double x = (double)channel1.Value, y = (double)channel2.Value, lum = (double)channel3.Value;

			// If the user sets 0% luminance, changing the x and y chromaticity will
			// have no effect on the set colour. To prevent this, reset to current
			// chromaticity in this case:
			if (lum <= 0)
			{
				x = Coordinate.X;
				y = Coordinate.Y;
			}

			// Apply a standard gamut limit:
			x = x.Clip(0.0, 0.8);
			y = y.Clip(0.0, 0.9);
			lum = lum.Clip(0.0, 100.0);

			// Replace the current coordinate with this one:
			Coordinate = new Point4d(x, y, lum, Coordinate.W);
			Colour = ToColour(Coordinate);
		}

		#endregion
		#region Conversions

		private static Point4d ToPoint(Colour colour)
		{
			// Convert to the appropriate luminance space:
			colour = colour.WithSpace(Space.Yxy);

			// The Yxy space stores luminance at index 0 and chromaticity x and y at 1 and 2.
			double x = colour[1], y = colour[2], lum = colour[0];
			float alpha = colour.Alpha;
			return new Point4d(x, y, lum, alpha);
		}
		private static Colour ToColour(Point4d point) =>
			Colour.FromYxy(point.Z, point.X, point.Y, (float)point.W);

		#endregion
		#region Filter handling

		public NamedPalette Filter
		{
			get => _cache.Filter;
			set
			{
				if (_cache.Filter != value)
				{
					_cache.Filter = value;
					// Textures rendered with the old filter are stale, so the whole cache is
					// dropped.
					_cache.Clear();
				}
			}
		}

		#endregion
		#region Drawing

		public void Draw(Context context, RectangleF bounds, ColourModelVisuals visuals)
		{
			if (context is null)
				throw new ArgumentNullException(nameof(context));
			if (visuals is null)
				throw new ArgumentNullException(nameof(visuals));

			// Remember the current zoom level:
			Zoom = context.Zoom;

			// Prepare a font if rendering labels:
			float labelSize = 3.0f * (float)Maths.SmoothStep((double)Zoom, 1.1, 3.0);
			Font labelFont = null;
			if (labelSize > 0.1f) labelFont = StandardFonts.Sans(FontSize.Normal).Resize(labelSize);

			// Ensure the geometry is up to date:
			if (_geometry.Frame != bounds)
				_geometry = new YxyDiagramGeometry(bounds);

			// Draw the primary grid:
			if (visuals.PrimaryGrid)
			{
				Pen lineColour = new(new Color(0.0f, 0.0f, 0.0f, 0.65f));
				Pen primaryColour = new(new Color(0.0f, 0.0f, 0.0f, 0.25f));
				Pen secondaryColour = new(new Color(0.0f, 0.0f, 0.0f, 0.1f));
				_geometry.DrawGrid(context, lineColour, primaryColour, secondaryColour);
				lineColour.Dispose();
				primaryColour.Dispose();
				secondaryColour.Dispose();
				_geometry.DrawGridLabels(context, StandardFonts.Sans(FontSize.Small),
					new Color(0.0f, 0.0f, 0.0f, 0.65f));
			}

			// Draw the drop-shadow beneath the diagram:
			if (visuals.DirectIllumination)
				_geometry.DrawPurpleShadow(context, 0.08f);

			// Draw the diagram itself, on request:
			if (visuals.Texture)
			{
				// The cache is keyed on whole luminance percent, so luminance 42.7 uses the
				// texture for 42.
				IMultiResolutionTexture diagram = _cache[(int)Coordinate.Z, TextureCacheAccess.QuickNowPrettyLater];
				_geometry.DrawDiagramFill(context, diagram.Texture);
				// A quick low-resolution texture was drawn, so a further redraw is requested to
				// pick up the finished one.
				if (diagram.Quality != MultiResolutionQuality.Pretty)
					visuals.RedrawRequired = true;
			}

			// Draw gamut exceeders, if applicable:
			if (visuals.Gamut)
			{
				_geometry.DrawGamutExcession(context, 0.1f);
				using Pen outline = new(new Color(0.0f, 0.0f, 0.0f, 0.3f), 1.0f)
				{ LineJoin = PenLineJoin.Round };
				_geometry.DrawGamutBoundary(context, outline, new Color(0.0f, 0.0f, 0.0f, 0.3f), labelFont);
			}

			// Draw the primary boundary:
			if (visuals.PrimaryEdges)
			{
				_geometry.DrawSpectralLocus(context, 2.0f, visuals.PrimaryEdgeColour);
				if (labelFont is not null)
					_geometry.DrawSpectralLoci(context, labelFont, new Color(0.0f, 0.0f, 0.0f, 0.3f));
			}

			// Draw the secondary boundary:
			if (visuals.SecondaryEdges)
				_geometry.DrawPlanckianLocus(context, labelFont, 0.5f,
					new Color(0.0f, 0.0f, 0.0f, 0.05f),
					new Color(0.0f, 0.0f, 0.0f, 0.15f));

			// Draw the pivot point:
			if (visuals.Pivot)
			{
				RectangleF unit = _geometry.YxyUnit;
				float x0 = (float)Coordinate.X, y0 = (float)Coordinate.Y;
				// Pivot is where the coordinate lies; ProjectedPivot is that point limited to the
				// spectrum, and the two only differ when the coordinate lies outside it.
				YxyDiagramGeometry.LimitChromaticityToSpectrum(x0, y0, out float x1, out float y1);
				// Chromaticity y is flipped because unit rectangle y runs downward.
				Pivot = unit.PointAt(x0, 1.0f - y0);
				ProjectedPivot = unit.PointAt(x1, 1.0f - y1);

				// If required, draw cross-lines through pivot:
				if (Pivot != ProjectedPivot)
				{
					context.Graphics.FillCircle(Colors.Black, new CircleF(ProjectedPivot, 3.0f));
					context.Graphics.DrawLine(Colors.Black, ProjectedPivot, Pivot);
				}

				Color pivotColour = Colour.ToEto().ToUiColour(true);
				context.Graphics.DrawColourPivot(pivotColour, Pivot, 8.0f);
			}
		}

		#endregion
	}
}
