/*
 * Sets or clears the Display.Diffuse meta datum on a single value. Process reads the value at
 * input 0 and an optional colour at input 1. When no colour arrives the existing Diffuse entry is
 * removed; otherwise the colour is added. In both cases the value is output with the updated meta
 * data.
 */
using Grasshopper2.Components;
using Grasshopper2.Data.Meta;
using Grasshopper2.Display;
using Grasshopper2.Types.Colour;

namespace MetaComponents.Modify;

[IoId("00000000-fcae-4b29-b052-c322cbba4388")]
[Author("JaneQ")]
public sealed class AssignDisplayDiffuse : Component {
	public AssignDisplayDiffuse(GrasshopperIO.IReader reader) : base(reader) { }

	public AssignDisplayDiffuse() : base(
		new Grasshopper2.UI.Nomen(
			"Assign Display.Diffuse",
			"Assign the `Display.Diffuse` meta datum to a value, " +
			"thus overriding the surface colour when the shape is drawn in the viewports.",
			"Data", "Meta", 100, Grasshopper2.UI.Rank.Obscure) { }
	) { }

	/*** IO ***/
	protected override void AddInputs(InputAdder inputs) {
		inputs.AddGeneric("Value", "Vl",
			"Value to assign meta data to.",
			Grasshopper2.Parameters.Access.Item,
			Grasshopper2.Parameters.Requirement.MustExist);
		inputs.AddColour("Colour", "Cl",
			"Diffuse colour to assign. Leave blank to remove existing diffuse colour meta data.",
			Grasshopper2.Parameters.Access.Item,
			Grasshopper2.Parameters.Requirement.MayBeMissing);
	}

	protected override void AddOutputs(OutputAdder outputs) {
		outputs.AddGeneric("Value", "Vl",
			"Value with assigned 'Display.Diffuse' meta datum.",
			Grasshopper2.Parameters.Access.Item);
	}

	protected override void Process(IDataAccess access) {
		access.GetIPear(0, out var value);
		var meta = value?.Meta;

		// get colour
		if (!access.GetItem(1, out Colour colour)) {
			// no colour, remove diffuse
			if (meta is not null)
				meta -= StandardNames.Display.Diffuse;
			access.SetPear(0, value.WithMeta(meta));
			return;
		}

		// The colour goes in directly, with no parsing or validation step.
		meta += (StandardNames.Display.Diffuse, colour);
		access.SetPear(0, value.WithMeta(meta));
	}
}
