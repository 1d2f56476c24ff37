/*
 * Holds one panel column's cells together with its kind, group number K, longest text and laid-out
 * width and frame. Add appends cells and skips null proxies. Height sums the cell units once and
 * caches the total. AssignOffsets stacks the cells downward from a starting pixel offset using
 * SizeUnit.
 */
using Eto.Drawing;

using Grasshopper2.Types.Assistant;

using System.Collections.Generic;

namespace Grasshopper2.Parameters.Special;

internal sealed class DataPanelColumn
{
	internal readonly List<DataPanelCell> _items;
	private int _height = -1;

	internal DataPanelColumn(ColumnType type, int index)
	{
		Type = type;
		K = index;
		LongestString = null;

		_items = new List<DataPanelCell>(100);
	}

	internal void Add(IValueDisplay? proxy)
	{
		if (proxy is null)
			return;

		_items.Add(new DataPanelCell(proxy));
	}

	internal int Height
	{
		get
		{
			int height = _height;

			if (height < 0)
			{
				height = 0;

				for (int i = 0; i < _items.Count; i++)
					height += _items[i].Height.Units;

				_height = height;
			}

			return height;
		}
	}

	internal int K { get; }

	internal ColumnType Type { get; }

	internal string? LongestString { get; set; }
	internal float Width { get; set; }
	internal RectangleF Frame { get; set; }

	/// <summary>
	/// For example, a start of -30 with cell heights of 1 and 2 units and a SizeUnit of 18 gives
	/// offsets of -30 and -12.
	/// </summary>
	internal void AssignOffsets(float offset)
	{
		for (int i = 0; i < _items.Count; i++)
		{
			_items[i].Offset = offset;
			offset += _items[i].Height.Units * DataPanelAttributes.SizeUnit;
		}
	}
}
