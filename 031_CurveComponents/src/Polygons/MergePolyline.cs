/*
 * Takes one polyline and an angle tolerance. It merges runs of adjacent segments whose directions
 * differ by less than that angle. It outputs the simplified polyline and the number of vertices
 * removed.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Doc;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types.Assistant;
using Grasshopper2.Types.Numeric;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino;
using Rhino.FileIO;
using Rhino.Geometry;
using Rhino.Render;

namespace CurveComponents.Polygons;

/// <summary>
/// Merge colinear segments into a single segment.
/// </summary>
[Author("ObleDor")]
[IoId("00000000-ff1f-40e1-b262-0182258d593a")]
public sealed class MergePolyline : Component
{
	/// <summary>
	/// Initializes a new instance of the <see cref="MergePolyline" /> class.
	/// </summary>
	public MergePolyline()
		: base(
			new Nomen(
				"Merge Colinears",
				"Merge all collinear segments in a polyline.",
				"Curve",
				"Line",
				50,
				Rank.Normal
			)
		) { }

	/// <summary>
	/// Initializes a new instance of the <see cref="MergePolyline" /> class.
	/// </summary>
	/// <param name="reader">
	/// A reader that can deserialise this object.
	/// </param>
	public MergePolyline(IReader reader)
		: base(reader) { }

	/// <inheritdoc />
	protected override void AddInputs(InputAdder inputs)
	{
		Parameter<Polyline> polyline = inputs.AddPolyline(
			"Polyline",
			"Pl",
			"Polyline in which to merge segments.",
			Access.Item
		);

		// The default is a closed loop whose vertex at (1, 1.1) deflects the path by only about
		// 11.4 degrees. At the default 15 degree tolerance that vertex is a candidate for merging,
		// while the right-angle corners stay.
		polyline.Set(
			new[]
			{
				new Polyline
				{
					new Point3d(0.0, 0.0, 0.0),
					new Point3d(2.0, 0.0, 0.0),
					new Point3d(2.0, 1.0, 0.0),
					new Point3d(1.0, 1.1, 0.0),
					new Point3d(0.0, 1.0, 0.0),
					new Point3d(0.0, 0.0, 0.0),
				},
			}
		);

		Parameter<Angle> tolerance = inputs.AddAngle(
			"Tolerance",
			"At",
			"Angle tolerance for merging adjacent segments.",
			Access.Item
		);

		tolerance.Set(new[] { Angle.FromDegrees(15.0) });
	}

	/// <inheritdoc />
	protected override void AddOutputs(OutputAdder outputs)
	{
		outputs.AddPolyline(
			"Polyline",
			"Pl",
			"Polyline with merged segments.",
			Access.Item
		);

		outputs.AddInteger(
			"Reduction Count",
			"Rn",
			"Number of removed vertices.",
			Access.Item
		);
	}

	/// <inheritdoc />
	protected override void Process(IDataAccess access)
	{
		access.GetItem(0, out Polyline polyline);
		access.GetItem(1, out Angle tolerance);

		// Polyline is a mutable list and the merge edits it in place, so working on a copy leaves
		// the incoming data unchanged for anything else that reads it.
		Polyline result = polyline.Duplicate();
		// The tolerance is passed in radians. The true argument also lets the start/end seam of a
		// closed polyline be merged. The returned count feeds the second output.
		int rc = result.MergeColinearSegments(tolerance.Radians, true);

		access.SetItem(0, result);
		access.SetItem(1, rc);
	}
}
