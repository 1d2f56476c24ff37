/*
 * Builds a box around points supplied through a user-adjustable number of input parameters, each
 * holding one point at most. Parameters can be added or removed only on the input side, and at
 * least one input is always kept. The maintenance pass renames every input by its position and
 * marks it as optional. Process collects whichever inputs actually hold a point, reports an error
 * when none do, and otherwise outputs the axis-aligned box around them.
 */
using System.Collections.Generic;
using Grasshopper2.Components;
using Grasshopper2.Doc;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.UI;
using Grasshopper2.Undo;
using GrasshopperIO;
using Rhino.FileIO;
using Rhino.Geometry;
using Rhino.Render;

namespace CurveComponents.Polygons;

/// <summary>
/// Create a bounding box from a variable number of points.
/// </summary>
[IoId("00000000-a437-410a-b5ed-d9a16d5738a1")]
public sealed class MultiPointBoundingBox : Component
{
	/// <summary>
	/// Initializes a new instance of the <see cref="MultiPointBoundingBox" /> class.
	/// </summary>
	public MultiPointBoundingBox()
		: base(
			new Nomen(
				"Bounding Box Multiple",
				"Create a bounding box from points in multiple inputs.",
				"Demo",
				"Demo",
				10,
				Rank.Hidden
			)
		) { }

	/// <summary>
	/// Initializes a new instance of the <see cref="MultiPointBoundingBox" /> class.
	/// </summary>
	/// <param name="reader">
	/// A reader that can deserialise this object.
	/// </param>
	public MultiPointBoundingBox(IReader reader)
		: base(reader) { }

	/// <inheritdoc />
	protected override void AddInputs(InputAdder inputs)
	{
		// Left unnamed; the maintenance pass fills in "Point 1", "Point 2" and so on from each
		// input's position.
		inputs.AddPoint(
			"",
			"",
			"",
			Access.Item,
			requirement: Requirement.MayBeMissing
		);

		inputs.AddPoint(
			"",
			"",
			"",
			Access.Item,
			requirement: Requirement.MayBeMissing
		);
	}

	/// <inheritdoc />
	protected override void AddOutputs(OutputAdder outputs)
	{
		outputs.AddBox(
			"Bounding Box",
			"Bx",
			"Box containing all paired up points.",
			Access.Item
		);
	}

	/// <inheritdoc />
	public override bool CanCreateParameter(Side side, int index)
	{
		return side == Side.Input;
	}

	/// <inheritdoc />
	public override void DoCreateParameter(Side side, int index, ActionList undo)
	{
		// The empty name is deliberate, because names depend on position and
		// VariableParameterMaintenance reassigns them for every input.
		Point3Parameter parameter = new(Nomen.Empty, Access.Item);
		Parameters.AddInput(parameter, index, undo);
	}

	/// <inheritdoc />
	public override bool CanRemoveParameter(Side side, int index)
	{
		// Refusing removal when only one input remains keeps the component from ending up with
		// nothing to read.
		return side == Side.Input && Parameters.InputCount > 1;
	}

	/// <inheritdoc />
	public override void VariableParameterMaintenance()
	{
		for (int i = 0; i < Parameters.InputCount; i++)
		{
			IParameter parameter = Parameters.Input(i);
			parameter.Requirement = Requirement.MayBeMissing;

			parameter.ModifyNameAndInfo(
				$"Point {i + 1}",
				"Point to include in bounding box."
			);

			parameter.FallbackName = $"P{i + 1}";
		}
	}

	/// <inheritdoc />
	protected override void Process(IDataAccess access)
	{
		List<Point3d> points = [];

		for (int i = 0; i < access.CountIn; i++)
		{
			// An empty or missing input simply yields no point. For example, with inputs 1 and 3
			// filled and input 2 empty, the box spans the two supplied points.
			if (access.GetItem(i, out Point3d candidate))
			{
				points.Add(candidate);
			}
		}

		if (points.Count == 0)
		{
			access.AddError(
				"Insufficient Points",
				"At least a single point is required for a valid bounding box."
			);
			return;
		}

		access.SetItem(0, new Box(new BoundingBox(points)));
	}
}
