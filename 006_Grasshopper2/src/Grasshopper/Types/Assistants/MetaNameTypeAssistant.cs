/*
 * Adapts MetaName values to the type-assistant interface, relying on MetaName's own equality
 * operator, CompareTo, ToString and TryParse. Every value passes Test, and length is reported as
 * the name's Count. Write and Read store the name as a storable object at the given location.
 */
using System;
using Grasshopper.Data;
using Grasshopper.Data.Meta;
using Grasshopper.Display;
using Grasshopper.Extensions;
using Grasshopper.Types.Assistant;
using Grasshopper.UI;
using GrasshopperIO;
using Prose;

namespace Grasshopper.Types.Assistants;

public sealed class MetaNameTypeAssistant : TypeAssistant<MetaName>
{
	public MetaNameTypeAssistant()
		: base("Metadata Name")
	{
	}

	public override bool Test(MetaName instance, out string? invalidReason)
	{
		invalidReason = null;
		return true;
	}

	public override bool Same(MetaName a, MetaName b)
	{
		// Uses the == operator of MetaName to decide sameness.
		return a == b;
	}

	public override int Sort(MetaName a, MetaName b)
	{
		return a.CompareTo(b);
	}

	public override Text Text(MetaName instance)
	{
		return (Prose.Text)$"metaname:{instance}";
	}

	public override MetaName Copy(MetaName instance)
	{
		return instance;
	}

	public override bool Length(MetaName instance, out double length)
	{
		length = instance.Count;
		return true;
	}

	public override string? DescribePrimary(Pear<MetaName> pear)
	{
		return pear.Item.ToString();
	}

	public override string? DescribeSecondary(Pear<MetaName> pear)
	{
		return base.DescribeSecondary(pear);
	}

	public override string Format(MetaName instance)
	{
		// A null name is formatted as the word "null".
		if (instance == null)
		{
			return "null";
		}
		return instance.ToString();
	}

	public override bool Parse(string text, out MetaName instance, out ParseFailure? failure)
	{
		// Success is judged by whether TryParse returned a name; its failure details are passed
		// straight through.
		instance = MetaName.TryParse(text, out failure);
		return instance != null;
	}

	public override bool Write(IWriter writer, Name location, MetaName instance)
	{
		writer.Storable(location, instance);
		return true;
	}

	public override bool Read(IReader reader, Name location, out MetaName instance)
	{
		instance = reader.Storable<MetaName>(location)!;
		return true;
	}
}
