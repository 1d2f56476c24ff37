/*
 * Sets or clears the Rhino.Colour meta entry on a value while passing the value itself through.
 * When a colour is supplied it is added under Rhino.Colour. When none is supplied, both the
 * Rhino.Colour and Rhino.Color entries are removed from any existing meta data.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Parameters;
using Grasshopper2.Types.Colour;
using Grasshopper2.UI;
using GrasshopperIO;

namespace MetaComponents.Modify;

/// <summary>Component for adjusting the `Rhino.Colour` meta datum.</summary>
[IoId("00000000-7e68-47b3-96a3-8507175f8182")]
[Author("ObleDor")]
public sealed class AssignBakeColour : Component
{
	/// <summary>Initializes a new instance.</summary>
	public AssignBakeColour()
		: base(
			new Nomen("Assign Rhino.Colour",
				"Assign the `Rhino.Colour` meta datum to a value, thus overriding the object colour of the shape " +
				"once baked.", "Data", "Meta", 110, Rank.Normal)) { }

	/// <summary>Initializes a new instance from IO reader.</summary>
	public AssignBakeColour(IReader reader)
		: base(reader) { }

	/// <inheritdoc />
	protected override void AddInputs(InputAdder inputs)
	{
		inputs.AddGeneric("Value", "Vl", "Value to assign meta data to.");
		inputs.AddColour("Colour", "Cl",
			"Colour to assign. Leave blank to remove existing bake colour meta data.",
			Access.Item, Requirement.MayBeMissing);
	}

	/// <inheritdoc />
	protected override void AddOutputs(OutputAdder outputs)
	{
		outputs.AddGeneric("Value", "Vl", "Value with assigned 'Rhino.Colour' meta datum.");
	}

	/// <inheritdoc />
	protected override void Process(IDataAccess access)
	{
		access.GetIPear(0, out IPear? value);
		// Unlike the other assign components, which read value?.Meta, this one obtains the meta
		// data through Pear.TryMeta.
		MetaData? md = Pear.TryMeta(value);
		// A missing colour means removal, not an error, because the input may be missing.
		if (false == access.GetItem(1, out Colour colour))
		{
			if (md is not null)
			{
				// Both the Colour and Color entries are removed, so neither key survives a clear.
				md -= StandardNames.Rhino.Colour;
				md -= StandardNames.Rhino.Color;
			}

			// Clearing with no meta data present rewraps the value with null meta.
			access.SetPear(0, Pear.WithMeta(value, md));
		}
		else
		{
			// This branch writes only the Colour key and removes no Rhino.Color entry.
			md += (StandardNames.Rhino.Colour, colour);
			access.SetPear(0, Pear.WithMeta(value, md));
		}
	}
}
