/*
 * Sets or clears the Physics.Density meta datum on a single value. Input 0 is the value and input
 * 1 an optional density in grams/cm³. A missing density removes the entry; otherwise the number is
 * added and the value is output with the new meta data.
 */
using Grasshopper2.Components;
using Grasshopper2.Data.Meta;
using Grasshopper2.UI;

namespace MetaComponents.Modify;

[IoId("00000000-48c2-49eb-b831-bb29f15c5362")]
[Author("JaneQ")]
public sealed class AssignPhysicalDensity : Component {
	public AssignPhysicalDensity(GrasshopperIO.IReader reader) : base(reader) { }

	public AssignPhysicalDensity() : base(
		new Grasshopper2.UI.Nomen(
			"Assign Physics.Density",
			"Assign the `Physics.Density` meta datum to a value.",
			"Data", "Meta", 115, Grasshopper2.UI.Rank.Obscure, "ph2") { }
	) { }

	/*** IO ***/
	protected override void AddInputs(InputAdder inputs) {
		inputs.AddGeneric("Value", "Vl",
			"Value to assign meta data to.",
			Grasshopper2.Parameters.Access.Item,
			Grasshopper2.Parameters.Requirement.MustExist);
		// Process reads this as index 1 and treats an empty input as a request to remove the
		// density entry.
		inputs.AddNumber("Density", "Ds",
			"Density to assign, specified in grams/cm³.",
			new UiNumber(2, 1, 0, 25),
			Grasshopper2.Parameters.Access.Item,
			Grasshopper2.Parameters.Requirement.MayBeMissing);
	}

	protected override void AddOutputs(OutputAdder outputs) {
		outputs.AddGeneric("Value", "Vl",
			"Value with assigned 'Physics.Density' meta datum.",
			Grasshopper2.Parameters.Access.Item);
	}

	protected override void Process(IDataAccess access) {
		access.GetIPear(0, out var value);
		var meta = value?.Meta;

		// get density
		if (!access.GetItem(1, out double density)) {
			// no input density means remove existing density
			if (meta is not null)
				meta -= StandardNames.Physics.Density;
			access.SetPear(0, value.WithMeta(meta));
			return;
		}

		// Negative values only raise a warning and are still stored. For example, -1.5 is assigned
		// alongside the warning, while zero passes without any message.
		if (density < 0)
			access.AddWarning("Negative Density", "Negative densities are weird, are you sure about this?");

		meta += (StandardNames.Physics.Density, density);
		access.SetPear(0, value.WithMeta(meta));
	}
}
