/*
 * Attaches or removes a dash-pattern display override on a single value. Process reads the value
 * at input 0 and optional text at input 1. Missing text removes the Display.Dashes entry.
 * Otherwise the text becomes an int, a double or stays text, is checked with ParseDashPattern, and
 * is stored as a meta value. Every path ends by emitting the value with the resulting meta data.
 */
using Grasshopper2.Components;
using Grasshopper2.Data.Meta;
using Grasshopper2.Display;
using Grasshopper2.Parameters.Standard;

namespace MetaComponents.Modify;

[IoId("00000000-f1e5-456a-92fc-da67ef2d55d9")]
[Author("JaneQ")]
public sealed class AssignDisplayDashes : Component {
	public AssignDisplayDashes(GrasshopperIO.IReader reader) : base(reader) { }

	public AssignDisplayDashes() : base(
		new Grasshopper2.UI.Nomen(
			"Assign Display.Dashes",
			"Assign the `Display.Dashes` meta datum to a value, " +
			"thus overriding the dash pattern when the shape is drawn in the viewports.",
			"Data", "Meta", 100, Grasshopper2.UI.Rank.Obscure) { }
	) { }

	/*** IO ***/
	protected override void AddInputs(InputAdder inputs) {
		inputs.AddGeneric("Value", "Vl",
			"Value to assign meta data to.",
			Grasshopper2.Parameters.Access.Item,
			Grasshopper2.Parameters.Requirement.MustExist);
		// Marked MayBeMissing so that GetItem at index 1 can return false, which Process treats as
		// a request to strip the entry rather than set one.
		var parameter =
			inputs.AddText("Dashes", "Ds",
			"Description of dash pattern to assign. Leave blank to remove existing point symbol meta data.",
			Grasshopper2.Parameters.Access.Item,
			Grasshopper2.Parameters.Requirement.MayBeMissing);
		parameter.Presets.Add("Solid", "A solid curve without gaps.", "Solid");
		parameter.Presets.Add("Short", "A pattern with equal dashes and gaps of length 3.", "Short");
		parameter.Presets.Add("Medium", "A pattern with equal dashes and gaps of length 6.", "Medium");
		parameter.Presets.Add("Long", "A pattern with equal dashes and gaps of length 12.", "Long");
		parameter.Presets.Add("Varying", "A pattern starting with a long dash, followed by a short dash.", "Varying");
	}

	protected override void AddOutputs(OutputAdder outputs) {
		outputs.AddGeneric("Value", "Vl",
			"Value with assigned 'Display.Dashes' meta datum.",
			Grasshopper2.Parameters.Access.Item);
	}

	protected override void Process(IDataAccess access) {
		access.GetIPear(0, out var value);
		var meta = value?.Meta;

		// get dash
		if (!access.GetItem(1, out string? dashText)) {
			// no input dash means remove existing dashes
			if (meta is not null)
				meta -= StandardNames.Display.Dashes;
			access.SetPear(0, value.WithMeta(meta));
			return;
		}

		// text may also be convertible to int or double
		object input = dashText;
		// Int is tried before double, so "6" is stored as int 6, "2.5" as double 2.5, and "Short"
		// stays text.
		if (Grasshopper2.Maths.Parse(dashText!, out int intParse))
			input = intParse;
		else if (Grasshopper2.Maths.Parse(dashText!, out double dblParse))
			input = dblParse;

		// parse dash pattern
		if (!StandardNames.Display.ParseDashPattern(input, out var pattern)) {
			access.AddError(
				$"The '{access.NameIn(1)}' input specified an invalid value or an unsupported data type.",
				"Only text and number may be assigned to a 'Display.Dashes' meta datum.");
			// On an invalid pattern the value still flows out with its existing meta data
			// unchanged, next to the error.
			access.SetPear(0, value.WithMeta(meta));
			return;
		}

		// assign new value
		if (MetaValue.TryCreate(input, out var metaValue, out _))
			meta += (StandardNames.Display.Dashes, metaValue);

		// The stored datum is the converted input, not the parsed pattern. If TryCreate fails, the
		// meta data is left as it was and no message is given.
		access.SetPear(0, value.WithMeta(meta));
	}
}
