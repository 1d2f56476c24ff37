/*
 * Builds a single PolyCurve through a list of points, where each segment is either a straight line
 * or an arc that continues the tangent of the segment before it. Process first turns the integer
 * type list into one type per segment: it pads short lists, ignores extra values and forces the
 * first segment to be a line. It then walks the points, carrying the current end tangent from
 * segment to segment. Where an arc cannot bend because the chord runs along the tangent, a line is
 * used instead.
 */
using System.Collections.Generic;
using System.Linq;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino;
using Rhino.FileIO;
using Rhino.Geometry;
using Rhino.Render;

namespace CurveComponents.Polygons;

/// <summary>
/// Create a polyarc (composite arc) through a sequence of points.
/// </summary>
[Author("ObleDor")]
[IoId("00000000-adb4-44ca-97f3-e4a9349d2283")]
public sealed class PolyarcNPoints : Component
{
	/// <summary>
	/// Initializes a new instance of the <see cref="PolyarcNPoints" /> class.
	/// </summary>
	public PolyarcNPoints()
		: base(
			new Nomen(
				"Polyarc From Points",
				"Create a polyarc through a sequence of points.",
				"Curve",
				"Line",
				30,
				Rank.Normal
			)
		) { }

	/// <summary>
	/// Initializes a new instance of the <see cref="PolyarcNPoints" /> class.
	/// </summary>
	/// <param name="reader">
	/// A reader that can deserialise this object.
	/// </param>
	public PolyarcNPoints(IReader reader)
		: base(reader) { }

	/// <inheritdoc />
	protected override void AddInputs(InputAdder inputs)
	{
		Parameter<Point3d> pts = inputs.AddPoint(
			"Points",
			"Pt",
			"Points to connect.",
			Access.Twig
		);

		Parameter<int> type = inputs.AddInteger(
			"Types",
			"Ty",
			"Type for each segment. This input can contain up to one fewer values than the number of points.",
			Access.Twig
		);

		Point3d[] points =
		[
			new(0.0, 0.0, 0.0),
			new(1.0, 0.0, 0.0),
			new(2.0, 1.0, 0.0),
			new(2.0, 2.0, 0.0),
			new(2.0, 3.0, 1.0),
		];

		int[] types =
		[
			(int)PolyarcType.Line,
			(int)PolyarcType.Arc,
			(int)PolyarcType.Line,
			(int)PolyarcType.Arc,
		];

		pts.Set(points);
		type.Set(types).Presets.AddEnum<PolyarcType>();
	}

	/// <inheritdoc />
	protected override void AddOutputs(OutputAdder outputs)
	{
		outputs.AddCurve(
			"Polyarc",
			"Pa",
			"Polyarc through all the points.",
			Access.Item
		);
	}

	/// <inheritdoc />
	protected override void Process(IDataAccess access)
	{
		access.GetTwig(0, out Twig<Point3d> points);
		access.GetTwig(1, out Twig<int> utypes);

		access.VerifyTwigItemCount(
			points,
			2,
			int.MaxValue,
			"Points",
			"At least two points are required for a polyarc."
		);

		List<Point3d> pts = [..points.NonNullItems];
		List<PolyarcType> types = new(pts.Count - 1);

		foreach (int utype in utypes.NonNullItems)
		{
			int value = utype;
			access.RectifyEnum(
				ref value,
				PolyarcType.Line,
				"type",
				"polyarc segment shape."
			);

			if (value == 0)
			{
				types.Add(PolyarcType.Line);
			}
			else if (value == 1)
			{
				types.Add(PolyarcType.Arc);
			}
		}

		if (types.Count == 0)
		{
			types.Add(PolyarcType.Line);
		}

		if (types.Count < pts.Count - 1)
		{
			// Short lists repeat their last value. For instance, five points with types [Arc]
			// become Arc, Arc, Arc, Arc, and the first one is then reset to a line below.
			while (types.Count < pts.Count - 1)
			{
				types.Add(types.Last());
			}
		}

		// Extra values only raise a warning; the segment loop never reads a type past index
		// pts.Count − 2.
		if (types.Count >= pts.Count)
		{
			access.AddWarning(
				"Superfluous Segments",
				"The number of segment type values may not exceed the number of points minus one."
			);
		}

		if (types[0] != PolyarcType.Line)
		{
			access.AddWarning(
				"Invalid Segment Type",
				"The first segment of a polyarc lacks an incoming tangent and therefore cannot be an arc segment."
			);

			types[0] = PolyarcType.Line;
		}

		PolyCurve curve = new();
		// The first segment sets the starting tangent. If the first two points coincide, no
		// segment is added and the world X axis is used as the tangent.
		Vector3d tangent = pts[1] - pts[0];

		if (tangent.IsZero)
		{
			tangent = Vector3d.XAxis;
		}
		else
		{
			curve.Append(new Line(pts[0], pts[1]));
		}

		for (int i = 2; i < pts.Count; i++)
		{
			// When the first segment was skipped, the curve is still empty and has no end point,
			// so the segment starts from the first input point.
			Point3d p0 = curve.SegmentCount == 0 ? pts[0] : curve.PointAtEnd, p1 = pts[i];

			// Points within SqrtEpsilon of the current end are skipped, which avoids zero-length
			// segments and leaves the carried tangent unchanged.
			if (p1.EpsilonEquals(p0, RhinoMath.SqrtEpsilon))
			{
				continue;
			}

			// Segment i − 1 is the one that ends at point i, which is why the type index lags the
			// point index by one.
			if (types[i - 1] == PolyarcType.Line)
			{
				tangent = p1 - p0;
				curve.Append(new Line(p0, p1));
			}
			else if (tangent.IsParallelTo(p1 - p0, 0.001) == 0)
			{
				// IsParallelTo returned 0, meaning the tangent and chord are not parallel within
				// 0.001 radians. Only then can an arc start at p0 along the tangent and pass
				// through p1. Its end tangent becomes the incoming tangent for the next segment.
				Arc arc = new(p0, tangent, p1);
				tangent = arc.TangentAt(arc.EndAngle);
				curve.Append(arc);
			}
			else
			{
				// Just append a line as there's no curvature possible.
				tangent = p1 - p0;
				curve.Append(new Line(p0, p1));
			}
		}

		access.SetItem(0, curve);
	}
}
