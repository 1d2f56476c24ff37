/*
 * Holds the data panel's layout model. Each column is a list of cells, and each cell wraps a
 * display proxy together with its height in row units and a pixel offset. Column height is the sum
 * of those units, and AssignOffsets turns the units into stacked pixel offsets using the panel's
 * shared size unit.
 */
using Eto.Drawing;
using Grasshopper.Data;
using Grasshopper.Display;
using Grasshopper.Extensions;
using System;
using System.Collections.Generic;

namespace Grasshopper.Parameters.Special
{
    internal sealed class DataPanelCell
    {
        internal DataPanelCell(IDisplayProxy proxy)
        {
            Proxy = proxy;
            Height = proxy.Height;
        }

        internal IDisplayProxy Proxy { get; }
        internal float Offset { get; set; }
        internal Height Height { get; set; }
    }

    internal sealed class DataPanelColumn
    {
        internal readonly List<DataPanelCell> _items;

        internal DataPanelColumn(ColumnType type, int index)
        {
            Type = type;
            K = index;
            LongestString = null;
            _items = new List<DataPanelCell>(100);
        }

        internal void Add(IDisplayProxy proxy)
        {
            if (proxy is null) return;
            _items.Add(new DataPanelCell(proxy));
        }

        /// <summary>
        /// Cached sum of the cells' row units, -1 until it is first read. Add does not reset it, so
        /// a read after further Adds returns the earlier sum.
        /// </summary>
        int _height = -1;
        internal int Height
        {
            get
            {
                int h = _height;
                if (h < 0)
                {
                    h = 0;
                    for (int i = 0; i < _items.Count; i++)
                        h += _items[i].Height.Units;
                    _height = h;
                }
                return h;
            }
        }

        internal int K { get; }
        internal ColumnType Type { get; }
        internal string LongestString { get; set; }
        internal float Width { get; set; }
        internal RectangleF Frame { get; set; }

        /// <summary>
        /// Stacks the cells top to bottom in pixels, starting at the given offset. With SizeUnit 18
        /// and cell heights of 1, 2 and 1 units starting from 0, the offsets are 0, 18 and 54.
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
}
