using System;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.FileIO;
using Rhino.Geometry;
using Rhino.Render;

namespace CurveComponents.Polygons;

/// <summary>
/// A component that computes the minimum bounding rectangle for a collection of points
/// given an origin plane.
/// </summary>
[Author("ObleDor")]
[IoId("00000000-31ce-4d50-bef4-b7930b01925f")]
public sealed class MinimumRectangle : Component
{
	/// <summary>
	/// Initializes a new instance of the <see cref="MinimumRectangle" /> class.
	/// </summary>
	public MinimumRectangle()
		: base(
			new Nomen(
				"Minimum Rectangle",
				"Create the minimum bounding rectangle for a collection of points.",
				"Curve",
				"Polygon",
				0,
				Rank.Important
			)
		) { }

	/// <summary>
	/// Initializes a new instance of the <see cref="MinimumRectangle" /> class.
	/// </summary>
	/// <param name="reader">
	/// A reader that can deserialise this object.
	/// </param>
	public MinimumRectangle(IReader reader)
		: base(reader) { }

	/// <inheritdoc />
	protected override void AddInputs(InputAdder inputs)
	{
		Parameter<Plane> plane = inputs.AddPlane(
			"Base Plane",
			"Pl",
			"Rectangle base plane.",
			Access.Item
		);

		inputs.AddPoint(
			"Points",
			"Pt",
			"Points to encompass.",
			Access.Twig
		);

		plane.Set(new[] { Plane.WorldXY });
	}

	/// <inheritdoc />
	protected override void AddOutputs(OutputAdder outputs)
	{
		outputs.AddRectangle(
			"Rectangle",
			"Rc",
			"Rectangle around points.",
			Access.Item
		);
	}

	/// <inheritdoc />
	protected override void Process(IDataAccess access)
	{
		access.GetItem(0, out Plane plane);
		access.GetTwig(1, out Twig<Point3d> points);
		// Fewer than one point is reported through this check before any bounds are computed.
		access.VerifyTwigItemCount(
			points,
			1,
			int.MaxValue,
			"points",
			"At least a single point is required for a bounding rectangle."
		);

		// Extremes start at opposite limits so the first projected point sets both bounds.
		double xmin = double.MaxValue;
		double xmax = double.MinValue;
		double ymin = double.MaxValue;
		double ymax = double.MinValue;

		foreach (Point3d p in points.NonNullItems)
		{
			// Points are projected into plane coordinates, so the rectangle is aligned to the
			// plane axes; points whose projection fails are ignored.
			if (plane.ClosestParameter(p, out double u, out double v))
			{
				xmin = Math.Min(xmin, u);
				xmax = Math.Max(xmax, u);

				ymin = Math.Min(ymin, v);
				ymax = Math.Max(ymax, v);
			}
		}

		// A single point gives zero-width intervals, a degenerate rectangle; if no point projects,
		// the intervals keep their starting extremes.
		Interval xdom = new(xmin, xmax);
		Interval ydom = new(ymin, ymax);

		access.SetItem(0, new Rectangle3d(plane, xdom, ydom));
	}
}
