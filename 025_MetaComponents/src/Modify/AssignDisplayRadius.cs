/*
 * Sets or clears the Display.Size meta datum, the point symbol size override, on a single value.
 * Input 0 is the value and input 1 an optional number. An absent number removes the Size entry; a
 * present one is added as a double. The value is then output with the new meta data.
 */
using Grasshopper2.Components;
using Grasshopper2.Data.Meta;
using Grasshopper2.Display;

namespace MetaComponents.Modify;

[IoId("00000000-516f-4457-9985-182edf7c48eb")]
[Author("JaneQ")]
public sealed class AssignDisplayRadius : Component {
	public AssignDisplayRadius(GrasshopperIO.IReader reader) : base(reader) { }

	public AssignDisplayRadius() : base(
		new Grasshopper2.UI.Nomen(
			"Assign Display.Size",
			"Assign the `Display.Size` meta datum to a value, " +
			"thus overriding the size of point symbols when the shape is drawn in the viewports.",
			"Data", "Meta", 100, Grasshopper2.UI.Rank.Obscure) { }
	) { }

	/*** IO ***/
	protected override void AddInputs(InputAdder inputs) {
		inputs.AddGeneric("Value", "Vl",
			"Value to assign meta data to.",
			Grasshopper2.Parameters.Access.Item,
			Grasshopper2.Parameters.Requirement.MustExist);
		// Leaving this input empty is what triggers removal in Process.
		inputs.AddNumber("Size", "Sz",
			"Size to assign. Leave blank to remove existing point size meta data.",
			Grasshopper2.Parameters.Access.Item,
			Grasshopper2.Parameters.Requirement.MayBeMissing);
	}

	protected override void AddOutputs(OutputAdder outputs) {
		outputs.AddGeneric("Value", "Vl",
			"Value with assigned 'Display.Size' meta datum.",
			Grasshopper2.Parameters.Access.Item);
	}

	protected override void Process(IDataAccess access) {
		access.GetIPear(0, out var value);
		var meta = value?.Meta;

		// get radius
		if (!access.GetItem(1, out double size)) {
			// no input radius means remove existing radius
			if (meta is not null)
				meta -= StandardNames.Display.Size;
			access.SetPear(0, value.WithMeta(meta));
			return;
		}

		meta += (StandardNames.Display.Size, size);
		access.SetPear(0, value.WithMeta(meta));
	}
}
