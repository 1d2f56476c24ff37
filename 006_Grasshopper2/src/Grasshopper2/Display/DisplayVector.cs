/*
 * Reads arrow style, colour and stroke width for a line vector from meta data, and draws vectors
 * in one of several arrow styles. The static Draw checks width and transparency, then sends the
 * axis to a routine per style. Those routines rescale or move the axis into world, camera or
 * screen terms, offset it sideways into a pointer, or draw a two-segment marker through its
 * middle.
 */
using System;
using System.Drawing;
using Eto.Drawing;

using Grasshopper2.Data.Meta;
using Grasshopper2.Extensions;

using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;

using SD = System.Drawing;

using StandardNames = Grasshopper2.Data.Meta.StandardNames.Display;

namespace Grasshopper2.Display
{
	public struct DisplayVector
	{
		public readonly Line Axis;
		public readonly ArrowStyle Style;

		public DisplayVector(Line axis, MetaData meta)
		{
			Width = 1.0f;
			
			Axis = axis;
			Colour = System.Drawing.Color.Black;
			Style = ArrowStyle.World;
			HasWidth = false;
			HasColour = false;

			if (!meta.IsNullOrEmpty())
			{
				// The arrow value may be stored as an int, a double (rounded) or a string; a value
				// that can't be parsed leaves the style as World.
				if (meta.Get(StandardNames.Arrow, out int mi))
				{
					if (StandardNames.ParseArrowStyleMetaValue(mi, out ArrowStyle xs))
						Style = xs;
				}
				else if (meta.Get(StandardNames.Arrow, out double dd))
				{
					var xi = (int)Math.Round(dd);
					if (StandardNames.ParseArrowStyleMetaValue(xi, out ArrowStyle xs))
						Style = xs;
				}
				else if (meta.Get(StandardNames.Arrow, out string ms))
				{
					if (StandardNames.ParseArrowStyleMetaValue(ms, out ArrowStyle xs))
						Style = xs;
				}

				if (meta.Get(StandardNames.Colour, StandardNames.Color, out global::Eto.Drawing.Color c))
				{
					Colour = c.ToGdi();
					HasColour = true;
				}

				// Stroke is tried as a double, then as an int; Width keeps its default of 1 when
				// neither is present, and HasWidth records whether one was found.
				if (meta.Get(StandardNames.Stroke, out double d))
				{
					Width = (float)d;
					HasWidth = true;
				}
				else if (meta.Get(StandardNames.Stroke, out int i))
				{
					Width = i;
					HasWidth = true;
				}
			}
		}


		public bool HasColour { get; set; }
		public SD.Color Colour { get; set; }

		public bool HasWidth { get; set; }
		public float Width { get; set; }

		/// <summary>
		/// Draws a simple vector in one of the options handled by the <see cref="ArrowStyle"/> enum.
		/// </summary>
		public static void Draw(DisplayPipeline pipeline, Line axis, SD.Color colour, float width, ArrowStyle style)
		{
			// A fresh ArrowContext is built for each call; the internal overload lets a caller
			// share one context across many arrows.
			var context = new ArrowContext(pipeline);
			Draw(pipeline, axis, colour, width, style, ref context);
		}

		internal static void Draw(DisplayPipeline pipeline, Line axis, SD.Color colour, float width, ArrowStyle style, ref ArrowContext context)
		{
			// Zero or negative widths, fully transparent colours and unknown styles draw nothing.
			if (width <= 0.0f) return;
			if (colour.A == 0) return;
			switch (style)
			{
				default: return;
				case ArrowStyle.World: DrawInWorldSpace(pipeline, axis, colour, width, ref context); break;
				case ArrowStyle.Screen: DrawInScreenSpace(pipeline, axis, colour, width, ref context); break;
				case ArrowStyle.Camera: DrawInCameraSpace(pipeline, axis, colour, width, ref context); break;
				case ArrowStyle.Pointer: DrawPerpendicular(pipeline, axis, colour, width, ref context); break;
				case ArrowStyle.Marker: DrawMarker(pipeline, axis, colour, width); break;
			}
		}

		static void DrawInWorldSpace(DisplayPipeline pipeline, Line axis, SD.Color colour, float width, ref ArrowContext context)
		{
			pipeline.DrawVectorArrow(axis, 0.1, colour, width, ref context);
		}

		static void DrawInCameraSpace(DisplayPipeline pipeline, Line axis, SD.Color colour, float width, ref ArrowContext context)
		{
			// The direction is multiplied by the context's DPI scale and its units-per-pixel
			// factor at From, so the drawn tip no longer uses the original To.
			var v = axis.Direction * context.DpiScale;
			if (v.Length >= 1e-32)
			{
				v *= context.UnitsPerPixelAt(pipeline, axis.From);
				axis.To = axis.From + v;
			}
			pipeline.DrawVectorArrow(axis, 0.1, colour, width, ref context);
		}

		static void DrawInScreenSpace(DisplayPipeline pipeline, Line axis, SD.Color colour, float width, ref ArrowContext context)
		{
			// The length is taken from the model direction times the DPI scale. The screen
			// direction comes from the projected endpoints and is unitized, then scaled back to
			// that length, so a zero projected direction aborts.
			var cam = axis.Direction * context.DpiScale;
			var len = cam.Length;
			if (len < 1e-32) return;

			var xs = pipeline.Viewport.GetTransform(CoordinateSystem.World, CoordinateSystem.Screen);
			var from = axis.From;
			var to = axis.To;
			from.Transform(xs);
			to.Transform(xs);
			cam = to - from;
			if (!cam.Unitize()) return;
			cam *= len;
			to = from + cam;
			if (!pipeline.Viewport.GetFrustumLine(from.X, from.Y, out var a)) return;
			if (!pipeline.Viewport.GetFrustumLine(to.X, to.Y, out var b)) return;

			// Both screen points are mapped back to frustum lines and cut with the near plane
			// moved through From, putting the arrow in a view-parallel plane at the depth of From.
			pipeline.Viewport.GetFrustumNearPlane(out var near);
			near.Origin = axis.From;
			_ = Rhino.Geometry.Intersect.Intersection.LinePlane(a, near, out double ta);
			_ = Rhino.Geometry.Intersect.Intersection.LinePlane(b, near, out double tb);

			from = a.PointAt(ta);
			to = b.PointAt(tb);
			pipeline.DrawVectorArrow(new Line(from, to), 0.1, colour, width, ref context);
		}

		static void DrawPerpendicular(DisplayPipeline pipeline, Line axis, SD.Color colour, float width, ref ArrowContext context)
		{
			var dir = axis.Direction;

			var upp = context.DpiScale * dir.Length;
			if (upp < 1e-32) return;

			var ups = context.UnitsPerPixelAt(pipeline, axis.From);
			if (ups <= 0.0) return;

			var cam = context.CameraDirection;
			// The offset is perpendicular to both the vector and the camera, so a vector along the
			// view direction fails Unitize and draws nothing. The arrow runs from the offset point
			// back to From.
			var offset = Vector3d.CrossProduct(dir, cam);
			if (!offset.Unitize()) return;
			offset *= upp * ups;

			axis = new(axis.From + offset, axis.From);
			pipeline.DrawVectorArrow(axis, 0.2, colour, width, ref context);
		}

		// This is a working implementation of the 'marker' arrow style, that
		// is like the pointer, but instead of being a wonky arrow, it's just a
		// wonky three-element line.
		static readonly Point3d[] _arms = new Point3d[3];
		/// <summary>
		/// These static buffers are overwritten on every marker draw.
		/// </summary>
		static readonly Line[] _armLines = new Line[2];
		static readonly DisplayPen _armPen = new() { CapStyle = LineCapStyle.Round, JoinStyle = LineJoinStyle.Round };
		static void DrawMarker(DisplayPipeline pipeline, Line axis, SD.Color colour, float width)
		{
			Point3d Project(Point2d xy)
			{
				var wl = pipeline.Viewport.ClientToWorld(xy);
				return wl.ClosestPoint(_arms[1], false);
			}

			var a = pipeline.Viewport.WorldToClient(axis.From);
			var b = pipeline.Viewport.WorldToClient(axis.To);

			var dis = a.DistanceTo(b);
			// The segment must be at least four widths long on screen; with width 2 that means 8
			// pixels.
			if (dis < 4.0f * width) return;

			var dir = (b - a) / dis; // pixel normal of line segment
			// Because we're going to use forced-to-plane ray points with the
			// pipeline's line drawing routine, we have to go defensive here.
			double maxlen = width * 8.0;
			double minlen = dis * 0.2;
			// The arm length is the smaller of 8 widths and a fifth of the screen length; for
			// width 2 and 100 pixels that is min(16, 20) = 16. The arms are rotated by plus and
			// minus 30 degrees from the reversed direction.
			double len = Math.Min(maxlen, minlen);
			var cross = dir * len;
			var left = -cross;
			left.Rotate(Math.PI / 6.0);
			var right = -cross;
			right.Rotate(-Math.PI / 6.0);

			var mid = 0.5 * a + 0.5 * b;
			var wrl = pipeline.Viewport.ClientToWorld(mid);
			// The middle vertex is the point on the axis nearest the view ray through the screen
			// midpoint. Project then places each arm tip on its own view ray, at the point closest
			// to that vertex.
			_ = Rhino.Geometry.Intersect.Intersection.LineLine(axis, wrl, out double ta, out _);

			_arms[1] = axis.PointAt(ta);
			_arms[0] = Project(mid + left);
			_arms[2] = Project(mid + right);
			_armLines[0] = new(_arms[0], _arms[1]);
			_armLines[1] = new(_arms[1], _arms[2]);

			_armPen.Color = colour;
			_armPen.Thickness = width;
			pipeline.DrawLines(_armLines, _armPen);
		}
	}
}
