/*
 * Sets or clears the Physics.Material meta datum on a single value. Input 0 is the value and input
 * 1 an optional Material enum. When the enum is absent the entry is removed; otherwise it is
 * stored and the value is output with the updated meta data.
 */
using Grasshopper2.Components;
using Grasshopper2.Data.Meta;

namespace MetaComponents.Modify;

[IoId("00000000-8343-4776-9a8b-3e568dc9d5e5")]
[Author("JaneQ")]
public sealed class AssignPhysicalMaterial : Component {
	public AssignPhysicalMaterial(GrasshopperIO.IReader reader) : base(reader) { }

	public AssignPhysicalMaterial() : base(
		new Grasshopper2.UI.Nomen(
			"Assign Physics.Material",
			"Assign the `Physics.Material` meta datum to a value.",
			"Data", "Meta", 115, Grasshopper2.UI.Rank.Obscure, "ph1") { }
	) { }

	/*** IO ***/
	protected override void AddInputs(InputAdder inputs) {
		inputs.AddGeneric("Value", "Vl",
			"Value to assign meta data to.",
			Grasshopper2.Parameters.Access.Item,
			Grasshopper2.Parameters.Requirement.MustExist);
		inputs.AddEnum("Material", "Mt",
			"Material to assign.",
			Material.ABS,
			Grasshopper2.Parameters.Access.Item,
			Grasshopper2.Parameters.Requirement.MayBeMissing);
	}

	protected override void AddOutputs(OutputAdder outputs) {
		outputs.AddGeneric("Value", "Vl",
			"Value with assigned 'Physics.Material' meta datum.",
			Grasshopper2.Parameters.Access.Item);
	}

	protected override void Process(IDataAccess access) {
		access.GetIPear(0, out var value);
		var meta = value?.Meta;

		// get material
		if (!access.GetItem(1, out Material material)) {
			// no input material means remove existing material
			if (meta is not null)
				meta -= StandardNames.Physics.Material;
			access.SetPear(0, value.WithMeta(meta));
			return;
		}

		// The enum is stored as its name in text rather than as a number, so Material.ABS becomes
		// "ABS".
		meta += (StandardNames.Physics.Material, $"{material}");
		access.SetPear(0, value.WithMeta(meta));
	}
}
