/*
 * Builds one item of meta data from a variable-length list of generic inputs, using each input's
 * user-assigned name as the key and its value as the value. The user can add inputs but can only
 * remove them while more than one remains. VariableParameterMaintenance relabels the inputs and
 * hooks a rename handler, so renaming an input re-solves the component. Process walks the inputs
 * in order and skips any input whose name is blank or unparsable, whose value is absent, or whose
 * value cannot be converted. It then validates the combined result and still outputs it.
 */
using System;
using System.Collections.Generic;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data.Meta;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.UI;
using Grasshopper2.Undo;
using GrasshopperIO;

namespace MetaComponents.Create;

/// <summary>Component to create a meta datum with the specified name and value.</summary>
[IoId("00000000-5a9f-4150-8c8d-f5fb0464676c")]
[Author("ObleDor")]
public sealed class MetaDataFromInputs : Component
{
	/// <summary>Initializes a new instance.</summary>
	public MetaDataFromInputs()
		: base(new Nomen("Meta From Inputs",
			"Create a single piece of meta data by combining the names and values of all inputs.", "Data", "Meta",
			0, Rank.Important))
	{ }

	/// <summary>Initializes a new instance from IO reader.</summary>
	public MetaDataFromInputs(IReader reader)
		: base(reader) { }

	/// <inheritdoc />
	protected override void AddInputs(InputAdder inputs)
	{
		// The single starting input has no name, description or nickname;
		// VariableParameterMaintenance fills in its name and info, while the user name that
		// becomes the key is left for the user to set. MayBeMissing lets the component solve while
		// that input is empty.
		inputs.AddGeneric(string.Empty, string.Empty, string.Empty, Access.Item, Requirement.MayBeMissing);
	}

	/// <inheritdoc />
	protected override void AddOutputs(OutputAdder outputs)
	{
		// One item of meta data per iteration, holding every input that produced a valid entry.
		outputs.AddMetaData("Meta Data", "Md", "Meta data containing all input values.");
	}

	/// <inheritdoc />
	public override bool CanCreateParameter(Side side, int index)
		=> side == Side.Input;

	/// <inheritdoc />
	public override bool CanRemoveParameter(Side side, int index)
		=> side == Side.Input && Parameters.InputCount > 1;

	/// <inheritdoc />
	public override void DoCreateParameter(Side side, int index, ActionList undo)
	{
		// Inserted inputs match the initial one: empty Nomen, item access, may be missing.
		if (side == Side.Input) Parameters.AddInput(new GenericParameter(Nomen.Empty, Access.Item) { Requirement = Requirement.MayBeMissing }, index, undo);
	}

	/// <inheritdoc />
	public override void VariableParameterMaintenance()
	{
		// Renumbers every input from its current position, so after an insert or removal the
		// labels stay sequential; index 0 gets the ordinal of 1.
		for (int i = 0; i < Parameters.InputCount; i++)
		{
			var param = Parameters.Input(i);
			string ordinal = (i + 1).ToEnglishOrdinal();
			param.ModifyNameAndInfo($"{ordinal} Value", $"{ordinal} meta data value.");
			param.FallbackName = "●";
		}

		// Unsubscribing first keeps exactly one handler registration, even though this maintenance
		// runs repeatedly.
		Parameters.ParameterRenamed -= ParameterRenamedHandler;
		Parameters.ParameterRenamed += ParameterRenamedHandler;
	}

	private void ParameterRenamedHandler(object? sender, ParameterEventArgs e)
	{
		// An input's user name is its meta key, so renaming an input changes the output and must
		// trigger a re-solve; renamed outputs are ignored.
		if (e.Side == Side.Input) Document?.Solution.DelayedExpire(this);
	}

	/// <inheritdoc />
	protected override void Process(IDataAccess access)
	{
		int count = Parameters.InputCount;
		// The capacity is only an upper bound, because skipped inputs add no tuple.
		var tuples = new List<(MetaName name, MetaValue value)>(count);
		for (int i = 0; i < count; ++i)
		{
			string name = Parameters.Input(i).UserName;
			// A blank name is checked before the value is read, so such an input is skipped with a
			// warning even if it carries data.
			if (string.IsNullOrWhiteSpace(name))
			{
				access.AddWarning("Skipped Input", $"The {(i + 1).ToEnglishOrdinal()} input lacks a proper name.");
				continue;
			}

			MetaName metaName;
			// Parse reports a malformed name by throwing; its message becomes a component error
			// and the loop moves on to the next input.
			try							 { metaName = MetaName.Parse(name); }
			catch (Exception exception)	  { access.AddError("Invalid Name", exception.Message); continue; }

			// An absent value is skipped silently, with no warning or error.
			if (false == access.GetItem(i, out object? value))
				continue;

			// A value that cannot become a meta value records an error, but the other inputs still
			// contribute.
			if (MetaValue.TryCreate(value, out MetaValue metaValue, out string? error))
				tuples.Add((metaName, metaValue));
			else
				access.AddError("Invalid data", error);
		}

		var data = new MetaData(tuples.ToArray());
		// Validation issues are only warnings, and the data is output regardless.
		if (false == MetaData.Validate(data, out string[]? issues))
		{
			foreach (string issue in issues)
				access.AddWarning("Invalid meta data.", issue);
		}
		// The output is set even when every input was skipped, producing meta data with no
		// entries.
		access.SetItem(0, data);
	}
}
