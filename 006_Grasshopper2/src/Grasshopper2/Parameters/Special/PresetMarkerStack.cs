/*
 * Keeps an ordered array of preset markers inside a column rectangle and handles hit-testing, drag
 * reordering and clipped drawing. Insertions, removals and moves keep each marker's index equal to
 * its array slot, while a dragged marker that is not in the array carries index -2. A drag runs
 * BeginDrag, then ContinueDrag on each mouse move, then EndDrag. ContinueDrag reports whether the
 * order of preset names changed, so the caller knows when to commit the new selection.
 */
using System;
using System.Linq;
using Eto.Drawing;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.UI.Skinning;
using Grasshopper2.Extensions;

namespace Grasshopper2.Parameters.Special;

internal sealed class PresetMarkerStack
{
    private PresetMarker[] _list;

    public PresetMarkerStack()
    {
        _list = new PresetMarker[0];
    }

    public PresetMarkerStack(PresetMarker[] list)
    {
        _list = list;
        // Gives each supplied marker its array slot as its index, so Index can later be used for
        // removal and moves.
        Renumber();
    }

    private void Renumber(bool immediate = false)
    {
        for (int i = 0; i < _list.Length; i++)
        {
            _list[i].SetIndex(i, immediate);
        }
    }

    public RectangleF Column
    {
        get;
        set;
    }

    public int Count
    {
        get { return _list.Length; }
    }

    public PresetMarker? DraggingMarker
    {
        get;
        private set;
    }

    public IPreset[] Presets
    {
        get
        {
            var array = new IPreset[_list.Length];
            for (int i = 0; i < _list.Length; i++)
            {
                array[i] = _list[i].Preset;
            }
            return array;
        }
    }

    public void BeginDrag(PresetMarker marker, PointF mouse, SizeF offset)
    {
        // A drag still in progress is released first, so only one marker is dragged at a time.
        EndDrag();
        DraggingMarker = marker;
        marker.Drag(mouse + offset);
    }

    public bool ContinueDrag(PointF mouse, SizeF offset)
    {
        var marker = DraggingMarker;
        if (marker is null)
            return false;
        marker.Drag(mouse + offset);

        // Names are captured before and compared after, so the result is true only when order or
        // membership changed, not when the marker merely moved.
        var before = _list.Convert(m => m.Preset.Name);
        int insert = IndexAt(mouse);
        // The pointer has left the column, so the marker is taken out of the list, marked detached
        // with -2, and the rest close the gap. A marker that is already detached is left alone.
        if (insert < 0)
        {
            if (marker.Index != -2)
            {
                _list = _list.RemoveAt(marker.Index);
                marker.SetIndex(-2, true);
                Renumber();
            }
        }
        else
        {
            // Dropping at the marker's own slot or at the slot just after it would leave the order
            // unchanged, so both cases are skipped.
            if (insert != marker.Index && insert != marker.Index + 1)
            {
                if (marker.Index < 0)
                {
                    _list = _list.Insert(insert, marker);
                    Renumber();
                    marker.SetIndex(insert, true);
                }
                else
                {
                    // Withdrawing the marker first shifts later slots up by one, so a downward
                    // target is reduced. Example: marker at 1 and insert 4 give a target of 3,
                    // which is where it lands.
                    if (marker.Index < insert)
                        --insert;
                    _list.Withdraw(marker.Index);
                    _list.Inject(insert, marker);
                    Renumber();
                }
            }
        }
        var after = _list.Convert(m => m.Preset.Name);
        return !before.EntrywiseEquals(after);
    }

    public PresetMarker? EndDrag()
    {
        var drag = DraggingMarker;
        if (drag is null)
            return null;

        drag.Release();
        DraggingMarker = null;
        return drag;
    }

    public void Clear()
    {
        _list = new PresetMarker[0];
    }

    public void Append(PresetMarker marker)
    {
        marker.SetIndex(Count, true);
        _list = _list.Append(marker);
    }

    public PresetMarker? MarkerAt(PointF point)
    {
        foreach (var m in _list)
        {
            if (m.Bounds.Contains(point))
                return m;
        }
        return null;
    }

    public int IndexAt(PointF location)
    {
        var grid = Column;
        // -1 means outside the column. In an empty column any point inside maps to slot 0.
        if (false == grid.Contains(location))
            return -1;
        if (Count == 0)
            return 0;

        // A point at or above a marker's vertical middle inserts before that marker. Example:
        // middles at 10 and 30 with y = 25 give 1.
        for (int i = 0; i < _list.Length; i++)
        {
            var box = _list[i].Bounds;
            if (location.Y <= box.MiddleY)
                return i;
        }

        float y = location.Y;
        grid = _list.Last().Bounds;
        if (y >= grid.Top)
            return _list.Length;

        return -1;
    }

    private PresetMarkerGraphics CreateGraphics(Context context, Font font, int prefix, float scroll)
    {
        float dx = 0f;
        // The content height is taken as 20 per marker, and only the part that overflows the
        // column is shifted by scroll. Example: 10 markers give 200, column 150 and scroll 0.5
        // give an offset of -25.
        int s1 = Count*20;
        float cy = Column.Height;
        if (cy < s1)
        {
            var dd = s1 - cy;
            dx = -scroll*dd;
        }

        return new PresetMarkerGraphics(context, Column, dx, prefix, font);
    }

    public void DrawInert(Context context, Font font, Shade shade, float scroll)
    {
        var gfx = CreateGraphics(context, font, 0, scroll);
        context.Graphics.SetClip(Column);
        for (int i = 0; i < _list.Length; i++)
        {
            _list[i].DrawInert(gfx, shade);
        }
        context.Graphics.ResetClip();
    }

    public void DrawActive(Context context, Font font, Shade shade, float scroll)
    {
        // The prefix width is measured from the number one past the list length, so all numbered
        // labels share one indent.
        int s0 = (int)font.MeasureString((_list.Length + 1) + ". ").Width;
        var gfx = CreateGraphics(context, font, s0, scroll);
        context.Graphics.SetClip(Column);
        for (int i = 0; i < _list.Length; i++)
        {
            var marker = _list[i];
            if (marker == DraggingMarker)
                continue;
            marker.DrawActive(gfx, shade);
        }
        context.Graphics.ResetClip();

        // The dragged marker is skipped in the loop and drawn last, after the clip is reset, so it
        // sits on top and stays visible outside the column.
        if (DraggingMarker is not null)
        {
            DraggingMarker?.DrawActive(gfx, shade);
        }
    }
}
