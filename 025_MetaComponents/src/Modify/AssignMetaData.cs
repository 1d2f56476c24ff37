/*
 * Merges a whole meta data set onto a single value. Process reads the value at input 0 and
 * optional meta data at input 1. A missing or empty set passes the value through unchanged, and a
 * value without meta data takes the set as it is. A value that already has meta data gets the set
 * merged with its existing entries.
 */
using Grasshopper2.Components;
using Grasshopper2.Data.Meta;
using Grasshopper2.Parameters.Standard;

namespace MetaComponents.Modify;

[IoId("00000000-FC4B-4837-A2D3-2CE76BE2D19C")]
[Author("JaneQ")]
public sealed class AssignMetaData : Component {
	public AssignMetaData(GrasshopperIO.IReader reader) : base(reader) { }

	public AssignMetaData() : base(
		new Grasshopper2.UI.Nomen("Assign Meta Data",
			"Assign meta data to regular data.",
			"Data", "Meta", 1, Grasshopper2.UI.Rank.Important) { }
	) { }

	/*** IO ***/
	protected override void AddInputs(InputAdder inputs) {
		inputs.AddGeneric("Value", "Vl",
			"Value to assign meta data to.",
			Grasshopper2.Parameters.Access.Item,
			Grasshopper2.Parameters.Requirement.MustExist);
		inputs.AddMetaData("Meta data", "Md",
			"Meta data to assign.",
			Grasshopper2.Parameters.Access.Item,
			Grasshopper2.Parameters.Requirement.MayBeMissing);
	}

	protected override void AddOutputs(OutputAdder outputs) {
		outputs.AddGeneric("Value", "Vl",
			"Value with assigned meta data.",
			Grasshopper2.Parameters.Access.Item);
	}

	protected override void Process(IDataAccess access) {
		access.GetIPear(0, out var value);
		access.GetItem(1, out MetaData? assign);
		// A null value makes Process return before any output item is set for this call.
		if (value == null)
			return;

		if (assign.IsNullOrEmpty()) {
			access.SetPear(0, value);
			return;
		}

		if (value.HasMeta()) {
			var target = value.Meta;
			// Merge is called on the incoming set, with the value's own meta data as the argument
			// and MergeBehaviour.Keep. The collisions count it returns drives the warning below.
			assign = assign.Merge(target, MergeBehaviour.Keep, out int inner, out int collisions);
			// check for collisions
			if (collisions > 0)
				access.AddWarning("Meta name collision", MergeMetaData.MetaDataMergeCollisionWarning(collisions));
			access.SetPear(0, value.WithMeta(assign));
		} else {
			access.SetPear(0, value.WithMeta(assign));
		}
	}
}
