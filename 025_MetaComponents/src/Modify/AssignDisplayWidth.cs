/*
 * Sets or clears the Display.Stroke meta datum, the curve thickness override, on a single value.
 * Input 0 is the value and input 1 an optional number. With no number the Stroke entry is removed;
 * otherwise the number is added as a double. The value is then output with the resulting meta
 * data.
 */
using Grasshopper2.Components;
using Grasshopper2.Data.Meta;

namespace MetaComponents.Modify;

[IoId("00000000-3c02-49dd-aaa8-4eedb38848c7")]
[Author("JaneQ")]
public sealed class AssignDisplayWidth : Component {
	public AssignDisplayWidth(GrasshopperIO.IReader reader) : base(reader) { }

	public AssignDisplayWidth() : base(
		new Grasshopper2.UI.Nomen(
			"Assign Display.Stroke",
			"Assign the `Display.Stroke` meta datum to a value, " +
			"thus overriding the curve thickness when the shape is drawn in the viewports.",
			"Data", "Meta", 100, Grasshopper2.UI.Rank.Obscure) { }
	) { }

	/*** IO ***/
	protected override void AddInputs(InputAdder inputs) {
		inputs.AddGeneric("Value", "Vl",
			"Value to assign meta data to.",
			Grasshopper2.Parameters.Access.Item,
			Grasshopper2.Parameters.Requirement.MustExist);
		inputs.AddNumber("Stroke", "St",
			"Stroke width to assign. Leave blank to remove existing curve stroke meta data.",
			Grasshopper2.Parameters.Access.Item,
			Grasshopper2.Parameters.Requirement.MayBeMissing);
	}

	protected override void AddOutputs(OutputAdder outputs) {
		outputs.AddGeneric("Value", "Vl",
			"Value with assigned `Display.Stroke` meta datum.",
			Grasshopper2.Parameters.Access.Item);
	}

	protected override void Process(IDataAccess access) {
		access.GetIPear(0, out var value);
		var meta = value?.Meta;

		// get width
		if (!access.GetItem(1, out double width)) {
			// no input width means remove existing width
			if (meta is not null)
				meta -= StandardNames.Display.Stroke;
			// When meta is null the subtraction is skipped and the value is passed on as it came.
			access.SetPear(0, value.WithMeta(meta));
			return;
		}

		meta += (StandardNames.Display.Stroke, width);
		access.SetPear(0, value.WithMeta(meta));
	}
}
