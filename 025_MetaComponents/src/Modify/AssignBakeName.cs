/*
 * Sets or clears the Rhino.Name meta entry on a value, passing the value itself through. A
 * supplied name is stored, with null text replaced by an empty string. A missing name removes any
 * existing Rhino.Name entry.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using GrasshopperIO;

namespace MetaComponents.Modify;

/// <summary>Component for adjusting the `Rhino.Name` meta datum.</summary>
[IoId("00000000-b831-4cb1-8c27-5fd80cddbe8a")]
[Author("ObleDor")]
public sealed class AssignBakeName : Component
{
	/// <summary>Initializes a new instance.</summary>
	public AssignBakeName()
		: base(
			new Nomen("Assign Rhino.Name",
				"Assign the `Rhino.Name` meta datum to a value, thus overriding the object name of the shape once baked.",
				"Data", "Meta", 110, Rank.Normal)) { }

	/// <summary>Initializes a new instance from IO reader.</summary>
	public AssignBakeName(IReader reader)
		: base(reader) { }

	/// <inheritdoc />
	protected override void AddInputs(InputAdder inputs)
	{
		inputs.AddGeneric("Value", "Vl", "Value to assign meta data to.");
		// May be missing, because an empty input means remove rather than fail.
		inputs.AddText("Name", "Nm", "Name to assign. Leave blank to remove existing bake object name.",
			Access.Item, Requirement.MayBeMissing);
	}

	/// <inheritdoc />
	protected override void AddOutputs(OutputAdder outputs)
	{
		outputs.AddGeneric("Value", "Vl", "Value with assigned 'Rhino.Name' meta datum.");
	}

	/// <inheritdoc />
	protected override void Process(IDataAccess access)
	{
		access.GetIPear(0, out IPear? value);
		// Null when the incoming value or its meta data is absent.
		MetaData? md = value?.Meta;
		// Success from GetItem is what separates assigning from clearing.
		if (false == access.GetItem(1, out string name))
		{
			if (md is not null)
				md -= StandardNames.Rhino.Name;

			access.SetPear(0, Pear.WithMeta(value, md));
		}
		else
		{
			// The null-coalescing guarantees a non-null text entry.
			md += (StandardNames.Rhino.Name, name ?? string.Empty);
			access.SetPear(0, Pear.WithMeta(value, md));
		}
	}
}
