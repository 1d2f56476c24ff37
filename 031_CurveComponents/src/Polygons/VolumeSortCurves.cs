/*
 * Sorts curves of any supported curve type into three groups by testing only their two end points
 * against a box. Curves come in as untyped pears, and a type assistant extracts the end points for
 * each pear's type. Each pear is placed unchanged in the inside, crossing or outside list, and
 * each list is then rebuilt into an output twig.
 */
using System.Collections.Generic;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types.Assistant;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.FileIO;
using Rhino.Geometry;
using Rhino.Render;

namespace CurveComponents.Polygons;

/// <summary>
/// Sorts curves based on their endpoint containment in a given box.
/// </summary>
[IoId("00000000-0edb-4573-81c9-b8f4b1746d4b")]
public sealed class VolumeSortCurves : Component
{
	/// <summary>
	/// Initializes a new instance of the <see cref="VolumeSortCurves" /> class.
	/// </summary>
	public VolumeSortCurves()
		: base(
			new Nomen(
				"Volume Sort Curves",
				"Sort curves based on their end-point containment in a box.",
				"Demo",
				"Demo",
				10,
				Rank.Hidden
			)
		) { }

	/// <summary>
	/// Initializes a new instance of the <see cref="VolumeSortCurves" /> class.
	/// </summary>
	/// <param name="reader">
	/// A reader that can deserialise this object.
	/// </param>
	public VolumeSortCurves(IReader reader)
		: base(reader) { }

	/// <inheritdoc />
	protected override void AddInputs(InputAdder inputs)
	{
		// The parameter is untyped so that any kind of curve can be supplied; the defaults are
		// plain lines.
		Parameter curves = inputs.AddCurve(
			"Curves",
			"Cr",
			"Curves to sort.",
			Access.Twig
		);

		Parameter<Box> box = inputs.AddBox(
			"Box",
			"Bx",
			"Box volume used for sorting.",
			Access.Item
		);

		// Against the default box, which spans -3 to 3 in X and -2 to 2 in Y, the first line lies
		// wholly outside. The second runs from (-2,0) inside to (-2,4) outside, so it crosses. The
		// third stays inside.
		object[] c =
		[
			new Line(-4.0, 0.0, 0.0, -4.0, 4.0, 0.0),
			new Line(-2.0, 0.0, 0.0, -2.0, 4.0, 0.0),
			new Line(2.0, -1.0, 0.0, 2.0, 1.0, 0.0),
		];

		curves.Set(c);

		Box b = new(
			Plane.WorldXY,
			new Interval(-3.0, 3.0),
			new Interval(-2.0, 2.0),
			new Interval(-1.0, 1.0)
		);

		box.Set(new[] { b });
	}

	/// <inheritdoc />
	protected override void AddOutputs(OutputAdder outputs)
	{
		outputs.AddCurve(
			"Inside",
			"In",
			"Curves whose end-points fall within the box.",
			Access.Twig
		);

		outputs.AddCurve(
			"Crossing",
			"Cx",
			"Curves whose end-points fall on both sides of the box.",
			Access.Twig
		);

		outputs.AddCurve(
			"Outside",
			"Ot",
			"Curves whose end-points fall outside the box.",
			Access.Twig
		);
	}

	/// <inheritdoc />
	protected override void Process(IDataAccess access)
	{
		access.GetITwig(0, out ITwig curves);
		access.GetItem(1, out Box box);

		List<IPear> inside = [];
		List<IPear> crossing = [];
		List<IPear> outside = [];

		Point3d a = default, b = default;

		foreach (IPear? pear in curves.NonNullPears)
		{
			access.Solution.Token.ThrowIfCancellationRequested();

			TypeAssistantServer.FindCurveAssistantByType(pear.Type)
				.GetEndPoints(pear.Item!, out a, out b);

			bool ca = box.Contains(a);
			bool cb = box.Contains(b);

			// Differing containment means exactly one end is inside; equal results are split by
			// whether both ends are inside. A curve with both ends outside counts as outside, even
			// if its middle passes through the box.
			if (ca != cb)
			{
				crossing.Add(pear);
			}
			else if (ca)
			{
				inside.Add(pear);
			}
			else
			{
				outside.Add(pear);
			}
		}

		// Pears are passed on as they came in, so each output keeps every curve's original type.
		access.SetTwig(0, Garden.ITwigFromPears(inside));
		access.SetTwig(1, Garden.ITwigFromPears(crossing));
		access.SetTwig(2, Garden.ITwigFromPears(outside));
	}
}
