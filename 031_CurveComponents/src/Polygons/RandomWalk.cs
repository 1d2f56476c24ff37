using System;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Types.Fields;
using Grasshopper2.Types.Numeric;
using Grasshopper2.Types.Random;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.FileIO;
using Rhino.Geometry;
using Rhino.Render;

namespace CurveComponents.Polygons;

/// <summary>
/// Creates a random walk starting at a sphere.
/// </summary>
[IoId("00000000-324c-4e3b-b873-aa95628e3cd8")]
public sealed class RandomWalk : Component
{
	/// <summary>
	/// Initializes a new instance of the <see cref="RandomWalk" /> class.
	/// </summary>
	public RandomWalk()
		: base(
			new Nomen(
				"Random Walk",
				"An example component from the migration wiki.",
				"Demo",
				"Demo",
				10,
				Rank.Hidden
			)
		) { }

	/// <summary>
	/// Initializes a new instance of the <see cref="RandomWalk" /> class.
	/// </summary>
	/// <param name="reader">
	/// A reader that can deserialise this object.
	/// </param>
	public RandomWalk(IReader reader)
		: base(reader) { }

	/// <inheritdoc />
	protected override void AddInputs(InputAdder inputs)
	{
		Parameter<Sphere> sphere = inputs.AddSphere(
			"Sphere",
			"Sf",
			"Sphere.",
			Access.Item
		);

		sphere.Set(new[] { new Sphere(Point3d.Origin, 10.0) });

		inputs.AddField(
			"Step Size",
			"Ss",
			"Step size.",
			new UiNumber(2, 1m, 0.1m, 100m),
			Access.Item
		);

		Parameter<RandomEngine> random = inputs.AddRandom(
			"Random",
			"Rd",
			"Random engine to use for generating steps.",
			Access.Item
		);

		random.Set(new[] { RandomEngine.Default });
	}

	/// <inheritdoc />
	protected override void AddOutputs(OutputAdder outputs)
	{
		outputs.AddPolyline(
			"Polyline",
			"Pl",
			"Polyline representing random walk.",
			Access.Item
		);
	}

	/// <inheritdoc />
	protected override void Process(IDataAccess access)
	{
		access.GetItem(0, out Sphere sphere);
		access.GetItem(1, out Field field);
		access.GetItem(2, out RandomEngine engine);

		Point3d point = sphere.Center;

		Polyline walk =
		[
			point,
		];

		System.Random random = engine.CreateInstance();

		// The body always runs once, so even a zero radius sphere yields a two-point polyline; the
		// loop ends on the first point at or beyond the radius.
		do
		{
			// The walk has no step limit, so cancellation is the only way out of a walk that keeps
			// returning toward the centre.
			access.Solution.Token.ThrowIfCancellationRequested();

			// The step is clamped to at least 1e-8 so a zero or negative field value cannot stall
			// the walk at one point forever.
			double step = Math.Max(1e-8, field.ScalarAt(point));
			point += step * random.NextUnitVector3D();
			walk.Add(point);
		}
		while (point.DistanceTo(sphere.Center) < sphere.Radius);

		access.SetItem(0, walk);
	}
}
