/*
 * Sets or clears the Rhino.Layer meta entry on a value while passing the value through unchanged.
 * When layer text is supplied it is written as the entry. When it is missing, any existing
 * Rhino.Layer entry is removed.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using GrasshopperIO;

namespace MetaComponents.Modify;

/// <summary>Component for adjusting the `Rhino.Layer` meta datum.</summary>
[IoId("00000000-400b-479e-a495-dfccecb4d9ec")]
[Author("ObleDor")]
public sealed class AssignBakeLayer : Component
{
	/// <summary>Initializes a new instance.</summary>
	public AssignBakeLayer()
		: base(
			new Nomen("Assign Rhino.Layer",
				"Assign the `Rhino.Layer` meta datum to a value, thus overriding the object layer into which " +
				"the shape once baked.", "Data", "Meta", 110, Rank.Normal)) { }

	/// <summary>Initializes a new instance from IO reader.</summary>
	public AssignBakeLayer(IReader reader)
		: base(reader) { }

	/// <inheritdoc />
	protected override void AddInputs(InputAdder inputs)
	{
		inputs.AddGeneric("Value", "Vl", "Value to assign meta data to.");
		// Optional, so that an empty input selects the removal branch in Process.
		inputs.AddText("Name", "Nm",
			"Layer to assign. Leave blank to remove existing bake layer meta data.",
			Access.Item, Requirement.MayBeMissing);
	}

	/// <inheritdoc />
	protected override void AddOutputs(OutputAdder outputs)
	{
		outputs.AddGeneric("Value", "Vl", "Value with assigned 'Rhino.Layer' meta datum.");
	}

	/// <inheritdoc />
	protected override void Process(IDataAccess access)
	{
		access.GetIPear(0, out IPear? value);
		// Meta data is null when the value is null or carries none.
		MetaData? md = value?.Meta;
		// Only the absence of text triggers removal.
		if (false == access.GetItem(1, out string name))
		{
			if (md is not null)
				md -= StandardNames.Rhino.Layer;

			// The value is re-emitted in both branches, so the output always mirrors the input.
			access.SetPear(0, Pear.WithMeta(value, md));
		}
		else
		{
			// If GetItem succeeds but yields null text, an empty string is stored instead, so the
			// entry always holds text.
			md += (StandardNames.Rhino.Layer, name ?? string.Empty);
			access.SetPear(0, Pear.WithMeta(value, md));
		}
	}
}
