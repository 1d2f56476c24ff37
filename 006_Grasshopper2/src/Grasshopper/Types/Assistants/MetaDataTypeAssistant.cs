/*
 * Adapts MetaData values, a set of named entries, to the type-assistant interface, mostly by
 * passing work on to MetaData's own Equals, Compare, Transform and storable reading and writing.
 * Every value passes Test, and its length is its entry count. For display, Show wraps a non-empty
 * pear in a private proxy that lists one "name: value" line per entry and grows its row height
 * with the number of entries.
 */
using System;
using System.Linq;
using System.Text;
using Eto.Drawing;
using Grasshopper.Data;
using Grasshopper.Data.Meta;
using Grasshopper.Display;
using Grasshopper.Extensions;
using Grasshopper.Preview;
using Grasshopper.Types.Assistant;
using Grasshopper.UI;
using GrasshopperIO;
using Prose;
using Rhino.Geometry;

namespace Grasshopper.Types.Assistants;

public sealed class MetaDataTypeAssistant : TypeAssistant<MetaData>
{
	/// <summary>
	/// Draws a MetaData value inside a display frame, building its text once on first draw and
	/// caching it in _text.
	/// </summary>
	private sealed class Proxy : IDisplayProxy
	{
		private string? _text;

		private MetaData? Value { get; }

		/// <summary>
		/// Row height steps up with entry count: 0 or 1 is compact, 2 lean, 3 or 4 medium, 5 or 6
		/// thick, and 7 or more wide.
		/// </summary>
		public Height Height => (Value?.Count ?? 0) switch
		{
			0 => Height.Compact, 
			1 => Height.Compact, 
			2 => Height.Lean, 
			3 => Height.Medium, 
			4 => Height.Medium, 
			5 => Height.Thick, 
			6 => Height.Thick, 
			_ => Height.Wide, 
		};

		public Proxy(MetaData value)
		{
			Value = value;
		}

		void IDisplayProxy.Draw(Context context, Font font, Color background, DisplayFrame frame)
		{
			// Null and empty values show a centred placeholder word in a weaker contrast colour.
			if (Value == null)
			{
				context.Graphics.DrawCenteredText(frame.Inner.Center, font, background.Contrast(0.4f), "null");
				return;
			}
			if (Value.Count == 0)
			{
				context.Graphics.DrawCenteredText(frame.Inner.Center, font, background.Contrast(0.4f), "empty");
				return;
			}
			if (_text == null)
			{
				StringBuilder stringBuilder = new StringBuilder();
				// Names and values are paired by index, one line per entry.
				Value.GetNamesAndValues(out var names, out var values);
				for (int num = 0; num < names.Length; num++)
				{
					if (stringBuilder.Length > 0)
					{
						stringBuilder.AppendLine();
					}
					stringBuilder.Append(names[num] + ": " + values[num]);
				}
				_text = stringBuilder.ToString();
			}
			using FormattedText formattedText = new FormattedText
			{
				Text = _text,
				Font = font,
				MaximumWidth = frame.Inner.Width,
				MaximumHeight = frame.Inner.Height,
				Wrap = FormattedTextWrapMode.Character,
				Alignment = FormattedTextAlignment.Left,
				Trimming = FormattedTextTrimming.CharacterEllipsis,
				ForegroundBrush = new SolidBrush(background.Contrast(0.8f))
			};
			// Long text wraps by character and is trimmed with an ellipsis to fit the inner frame.
			context.Graphics.DrawText(formattedText, frame.Inner.Location);
		}
	}

	public MetaDataTypeAssistant()
		: base("Metadata")
	{
	}

	/// <summary>
	/// Every MetaData value is accepted as valid.
	/// </summary>
	public override bool Test(MetaData instance, out string? invalidReason)
	{
		invalidReason = null;
		return true;
	}

	public override bool Same(MetaData a, MetaData b)
	{
		return MetaData.Equals(a, b);
	}

	public override int Sort(MetaData a, MetaData b)
	{
		return MetaData.Compare(a, b);
	}

	public override Text Text(MetaData instance)
	{
		return (Prose.Text)$"meta:{instance}";
	}

	public override MetaData Copy(MetaData instance)
	{
		return instance;
	}

	public override bool Length(MetaData instance, out double length)
	{
		// Length is the number of entries.
		length = instance.Count;
		return true;
	}

	public override object Transform(MetaData instance, Transform matrix)
	{
		return instance.Transform(matrix);
	}

	public override string? DescribePrimary(Pear<MetaData> pear)
	{
		return pear.Item.ToString("{2}");
	}

	public override bool Write(IWriter writer, Name location, MetaData instance)
	{
		writer.Storable(location, instance);
		return true;
	}

	public override bool Read(IReader reader, Name location, out MetaData instance)
	{
		instance = reader.Storable<MetaData>(location);
		return true;
	}

	/// <summary>
	/// Empty pears fall back to the base display; otherwise the proxy draws the entries.
	/// </summary>
	public override IDisplayProxy Show(Pear<MetaData> pair)
	{
		if (pair.IsEmpty)
		{
			return base.Show(pair);
		}
		return new Proxy(pair.Item);
	}
}
