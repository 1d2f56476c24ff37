/*
 * Sets or clears three section-hatch meta entries on a value. The hatch pattern input decides the
 * mode. When it is missing, the pattern, scale and angle entries are all removed. When it is
 * present, the pattern is written, and scale and angle are written only if they were supplied.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.UI;
using GrasshopperIO;

namespace MetaComponents.Modify;

/// <summary>Component for adjusting the meta data associated with brep section display.</summary>
[IoId("00000000-3713-4065-8b88-b0b04ece6509")]
[Author("ObleDor")]
public sealed class AssignBakeSection : Component
{
	/// <summary>Initializes a new instance.</summary>
	public AssignBakeSection()
		: base(
			new Nomen("Assign Rhino.Section",
				"Assign the section meta data of a value, which affect the hatch pattern drawn on clipping sections.",
				"Data", "Meta", 110, Rank.Normal)) { }

	/// <summary>Initializes a new instance from IO reader.</summary>
	public AssignBakeSection(IReader reader)
		: base(reader) { }

	/// <inheritdoc />
	protected override void AddInputs(InputAdder inputs)
	{
		inputs.AddGeneric("Value", "Vl", "Value to assign meta data to.");
		var pattern = inputs.AddInteger("Hatch", "Ht",
			"Hatch pattern, or leave blank to remove existing section hatch meta data.", Access.Item,
			Requirement.MayBeMissing);
		// The By Layer and By Plane presets sit at the very bottom of the int range, away from the
		// small negative values used by the named patterns below.
		pattern.Presets.Add("By Layer", null, int.MinValue);
		pattern.Presets.Add("By Plane", null, int.MinValue + 1);
		// Presets from Solid through Squares map to -1 down to -9 in steps of one.
		pattern.Presets.Add("Solid", null, -1);
		pattern.Presets.Add("Single", null, -2);
		pattern.Presets.Add("Double", null, -3);
		pattern.Presets.Add("Triple", null, -4);
		pattern.Presets.Add("Dashed", null, -5);
		pattern.Presets.Add("Rectangular", null, -6);
		pattern.Presets.Add("Triangular", null, -7);
		pattern.Presets.Add("Crosses", null, -8);
		pattern.Presets.Add("Squares", null, -9);
		// Optional, and only written into the meta data when a pattern is also given.
		inputs.AddNumber("Scale", "Sc",
			"Hatch scale. This is only relevant when the hatch pattern is " +
			"not inherited from either layer or section plane.", Access.Item, Requirement.MayBeMissing);
		inputs.AddAngle("Angle", "An",
			"Hatch angle. This is only relevant when the hatch pattern is " +
			"not inherited from either layer or section plane.", Access.Item, Requirement.MayBeMissing);
	}

	/// <inheritdoc />
	protected override void AddOutputs(OutputAdder outputs)
	{
		outputs.AddGeneric("Value", "Vl", "Value with assigned 'Rhino.SectionHatch' meta datum.");
	}

	/// <inheritdoc />
	protected override void Process(IDataAccess access)
	{
		access.GetIPear(0, out IPear? value);
		MetaData? md = value?.Meta;
		// Scale and angle are read up front so both flags are known before branching, although the
		// removal branch ignores them.
		bool hasScale = access.GetItem(2, out double scale);
		bool hasAngle = access.GetItem(3, out Grasshopper2.Types.Numeric.Angle angle);
		// No pattern clears all three section entries, even if scale or angle were supplied.
		if (false == access.GetItem(1, out int pattern))
		{
			if (md is not null)
			{
				md -= StandardNames.Rhino.SectionHatch;
				md -= StandardNames.Rhino.SectionScale;
				md -= StandardNames.Rhino.SectionAngle;
			}

			access.SetPear(0, Pear.WithMeta(value, md));
		}
		else
		{
			// The pattern is always written in this branch.
			md += (StandardNames.Rhino.SectionHatch, pattern);
			// An absent scale adds nothing, and any SectionScale entry already in the meta data is
			// left in place.
			if (hasScale) md += (StandardNames.Rhino.SectionScale, scale);
			// An absent angle likewise leaves any existing SectionAngle entry untouched.
			if (hasAngle) md += (StandardNames.Rhino.SectionAngle, angle);
			access.SetPear(0, Pear.WithMeta(value, md));
		}
	}
}
