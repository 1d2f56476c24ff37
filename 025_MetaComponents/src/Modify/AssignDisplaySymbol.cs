/*
 * Attaches or removes a point-symbol display override on a single value. Input 0 is the value and
 * input 1 optional text offered with named presets. Process removes Display.Symbol when the text
 * is absent. Otherwise it turns numeric text into an int, checks it with
 * ParsePointSymbolMetaValue, and on success stores it as a meta value. Invalid input raises an
 * error but still outputs the value with its meta data untouched.
 */
using Grasshopper2.Components;
using Grasshopper2.Data.Meta;
using Grasshopper2.Display;
using Grasshopper2.Parameters.Standard;
using Rhino.Display;

namespace MetaComponents.Modify;

[IoId("00000000-a80d-47e9-b39e-032d0455db1a")]
[Author("JaneQ")]
public sealed class AssignDisplaySymbol : Component {
	public AssignDisplaySymbol(GrasshopperIO.IReader reader) : base(reader) { }

	public AssignDisplaySymbol() : base(
		new Grasshopper2.UI.Nomen(
			"Assign Display.Symbol",
			"Assign the `Display.Symbol` meta datum to a value, " +
			"thus overriding the point symbol used when the shape is drawn in the viewports.",
			"Data", "Meta", 100, Grasshopper2.UI.Rank.Obscure) { }
	) { }

	/*** IO ***/
	protected override void AddInputs(InputAdder inputs) {
		inputs.AddGeneric("Value", "Vl",
			"Value to assign meta data to.",
			Grasshopper2.Parameters.Access.Item,
			Grasshopper2.Parameters.Requirement.MustExist);
		// Process reads this input by index 1, so the input order must stay as declared.
		var parameter =
		inputs.AddText("Symbol", "Rd", 
			"Symbol to assign. Leave blank to remove existing point symbol meta data.",
			Grasshopper2.Parameters.Access.Item,
			Grasshopper2.Parameters.Requirement.MayBeMissing);
		// Presets supply names such as "Pin" as text, and Process keeps them as strings because
		// they do not parse as an int.
		parameter.Presets.Add("Cross", "An x shape.", "Cross");
		parameter.Presets.Add("Circle", "A solid disc.", "Circle");
		parameter.Presets.Add("Square", "A solid square.", "Square");
		parameter.Presets.Add("Diamond", "A solid diamond.", "Diamond");
		parameter.Presets.Add("Plus", "A plus shape.", "Plus");
		parameter.Presets.Add("Square Control Point", null, "ControlPoint");
		parameter.Presets.Add("Round Control Point", null, "RoundControlPoint");
		parameter.Presets.Add("Square Active Point", null, "ActivePoint");
		parameter.Presets.Add("Round Active Point", null, "RoundActivePoint");
		parameter.Presets.Add("Arrow Tail", null, "ArrowTail");
		parameter.Presets.Add("Arrow Tip", null, "ArrowTip");
		parameter.Presets.Add("Chevron", null, "Chevron");
		parameter.Presets.Add("Clover", null, "Clover");
		parameter.Presets.Add("Heart", null, "Heart");
		parameter.Presets.Add("Map Pin", null, "Pin");
		parameter.Presets.Add("Tag", null, "Tag");
		parameter.Presets.Add("Triangle", null, "Triangle");
	}

	protected override void AddOutputs(OutputAdder outputs) {
		outputs.AddGeneric("Value", "Vl",
			"Value with assigned 'Display.Radius' meta datum.",
			Grasshopper2.Parameters.Access.Item);
	}

	protected override void Process(IDataAccess access) {
		access.GetIPear(0, out var value);
		var meta = value?.Meta;

		// get symbol
		if (!access.GetItem(1, out string? symbolName)) {
			// no input symbol means remove existing symbol
			if (meta is not null)
				meta -= StandardNames.Display.Symbol;
			access.SetPear(0, value.WithMeta(meta));
			return;
		}

		// text may also be convertible to int
		object input = symbolName;
		// Only int is attempted, not double, so "2" becomes int 2, while "2.5" stays text and is
		// judged as text by ParsePointSymbolMetaValue.
		if (Grasshopper2.Maths.Parse(symbolName!, out int intParse))
			input = intParse;

		// parse symbol
		if (!StandardNames.Display.ParsePointSymbolMetaValue(input, out _, out _)) {
			access.AddError(
				$"The '{access.NameIn(1)}' input specified an invalid value or an unsupported data type.",
				"Only text and integers may be assigned to a 'Display.Symbol' meta datum.");
			access.SetPear(0, value.WithMeta(meta));
			return;
		}

		// assign new value
		if (MetaValue.TryCreate(input, out var metaValue, out _))
			meta += (StandardNames.Display.Symbol, metaValue);
		
		access.SetPear(0, value.WithMeta(meta));
	}
}
