/*
 * Sets or clears the Display.Anchor meta entry on a value, pairing it with a point. A supplied
 * point is stored as the anchor entry. A missing point removes any existing anchor. The value
 * itself passes through unchanged and is not checked to be a vector.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;

namespace MetaComponents.Modify;

/// <summary>Component for adjusting the `Display.Anchor` meta datum.</summary>
[IoId("00000000-7055-4a46-a2c6-4cb9b75cfc3a")]
[Author("ObleDor")]
public sealed class AssignDisplayAnchor : Component
{
	/// <summary>Initializes a new instance.</summary>
	public AssignDisplayAnchor()
		: base(
			new Nomen("Assign Display.Anchor",
				"Assign the `Display.Anchor` meta datum to a value, allowing " +
				"vectors to be drawn as pointed line segments in the viewports.",
				"Data", "Meta", 100, Rank.Normal)) { }

	/// <summary>Initializes a new instance from IO reader.</summary>
	public AssignDisplayAnchor(IReader reader)
		: base(reader) { }

	/// <inheritdoc />
	protected override void AddInputs(InputAdder inputs)
	{
		inputs.AddGeneric("Value", "Vl", "Value to assign meta data to, only makes sense for vectors.");
		// May be missing, so leaving it empty selects removal in Process.
		inputs.AddPoint("Anchor", "An",
			"Anchor position to assign. Leave blank to remove existing anchor meta data.",
			Access.Item, Requirement.MayBeMissing);
	}

	/// <inheritdoc />
	protected override void AddOutputs(OutputAdder outputs)
	{
		outputs.AddGeneric("Value", "Vl", "Value with assigned 'Display.Anchor' meta datum.");
	}

	/// <inheritdoc />
	protected override void Process(IDataAccess access)
	{
		access.GetIPear(0, out IPear? value);
		// Null if the value is null or carries no meta data.
		MetaData? md = value?.Meta;
		// A failed read of the point means the anchor entry should be removed.
		if (false == access.GetItem(1, out Point3d pos))
		{
			if (md is not null)
				md -= StandardNames.Display.Anchor;

			// The value is re-emitted in the removal branch as well, so output count matches input
			// count.
			access.SetPear(0, Pear.WithMeta(value, md));
		}
		else
		{
			// The point is stored as given, with no relation to the vector's own coordinates
			// checked.
			md += (StandardNames.Display.Anchor, pos);
			access.SetPear(0, Pear.WithMeta(value, md));
		}
	}
}
