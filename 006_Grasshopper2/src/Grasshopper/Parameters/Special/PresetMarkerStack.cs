/*
 * Holds the ordered array of preset markers for one column of the preset picker. It keeps each
 * marker's index equal to its array position and handles hit testing, drag reordering and drawing.
 * A drag runs BeginDrag, then ContinueDrag on each mouse move, then EndDrag; only one marker may
 * be dragging at a time, and calling these out of order throws. A dragged marker that is not in
 * the array carries index -2. Drawing shifts the column by a scroll value when the markers need
 * more height than the column has.
 */
using Grasshopper.Extensions;
using System;

namespace Grasshopper.Parameters.Special
{
    internal sealed class PresetMarkerStack
    {
        /// <summary>
        /// The order of this array is both the drawn order and the order Presets reports.
        /// </summary>
        private PresetMarker[] _list;

        #region ctor

        public PresetMarkerStack()
        {
            _list = new PresetMarker[0];
        }

        /// <summary>
        /// Keeps the given array reference and renumbers its markers so each index matches its
        /// position.
        /// </summary>
        public PresetMarkerStack(PresetMarker[] list)
        {
            _list = list;
            Renumber();
        }

        #endregion ctor


        #region api

        public int Count => _list.Length;

        /// <summary>
        /// Call this after any insert, removal or move so that every index agrees with its
        /// position.
        /// </summary>
        private void Renumber(bool immediate = false)
        {
            for(int z = 0; z < _list.Length; z++)
                _list[z].SetIndex(z, immediate);
        }

        /// <summary>
        /// IndexAt treats points outside this area as having no drop slot, and both draw methods
        /// clip to it.
        /// </summary>
        public Eto.Drawing.RectangleF Column { get; set; }

        public PresetMarker DraggingMarker { get; private set; }

        public IPreset[] Presets
        {
            get
            {
                IPreset[] rc = new IPreset[_list.Length];
                for(int z = 0; z < _list.Length; z++)
                    rc[z] = _list[z].Preset;
                return rc;
            }
        }

        /// <summary>
        /// The marker may not be in the array yet (index -2), for example a copy from another
        /// stack. It is only positioned here; the array changes in ContinueDrag.
        /// </summary>
        public void BeginDrag(PresetMarker marker, Eto.Drawing.PointF mouse, Eto.Drawing.SizeF offset)
        {
            if(DraggingMarker != null)
                throw new InvalidOperationException("BeginDrag() may not be called if there's already a marker being dragged.");

            DraggingMarker = marker;
            marker.Drag(mouse + offset);
        }

        /// <summary>
        /// Returns true only when the order of preset names differs from the order before the call,
        /// so a plain move of the marker reports false.
        /// </summary>
        public bool ContinueDrag(Eto.Drawing.PointF mouse, Eto.Drawing.SizeF offset)
        {
            if(DraggingMarker == null)
                throw new InvalidOperationException("ContinueDrag() may only be called if there's a dragging marker set.");

            DraggingMarker.Drag(mouse + offset);

            string[] before = _list.Convert(m => m.Preset.Name);

            // The slot comes from the raw mouse point, not from the offset position the marker is
            // drawn at.
            int dest = IndexAt(mouse);
            // Outside the column the marker leaves the array and gets index -2, which is how a
            // drag removes it. Later moves outside do nothing because it is already out.
            if(dest < 0)
            {
                if(DraggingMarker.Index != -2)
                {
                    _list = _list.RemoveAt(DraggingMarker.Index);
                    DraggingMarker.SetIndex(-2, true);
                    Renumber();
                }
            }
            else if(dest != DraggingMarker.Index && dest != DraggingMarker.Index + 1)
            {
                // Only slots other than the marker's index or one past it reach here, since those
                // two leave the order unchanged. A negative index means the marker is new to the
                // array and is inserted rather than moved.
                if(DraggingMarker.Index < 0)
                {
                    _list = _list.Insert(dest, DraggingMarker);
                    Renumber();
                    DraggingMarker.SetIndex(dest, true);
                }
                else
                {
                    // Withdrawing the marker shifts later slots down by one. With the marker at 1
                    // and dest 3, the target becomes 2.
                    if(DraggingMarker.Index < dest)
                        dest--;
                    _list.Withdraw(DraggingMarker.Index);
                    _list.Inject(dest, DraggingMarker);
                    Renumber();
                }
            }

            string[] after = _list.Convert(m => m.Preset.Name);
            return !before.EntrywiseEquals(after);
        }

        /// <summary>
        /// The array is left as the last ContinueDrag made it, so a marker released outside the
        /// column stays removed.
        /// </summary>
        public void EndDrag()
        {
            if(DraggingMarker == null)
                throw new InvalidOperationException("EndDrag() may only be called if there's a dragging marker set.");

            DraggingMarker.Release();
            DraggingMarker = null;
        }

        public void Clear()
        {
            _list = new PresetMarker[0];
        }

        public void Append(PresetMarker marker)
        {
            // The index is set before appending so it equals the marker's new position, which is
            // the current Count.
            marker.SetIndex(Count, true);
            _list = _list.Append(marker);
        }

        public PresetMarker MarkerAt(Eto.Drawing.PointF point)
        {
            foreach(var marker in _list)
                if(marker.Bounds.Contains(point))
                    return marker;
            return null;
        }

        /// <summary>
        /// Returns an insertion slot from 0 to Count, or -1 when the point lies outside Column. The
        /// slot is the first marker whose vertical middle is at or below the point. With middles at
        /// 10, 30 and 50, Y = 25 gives 1, and Y = 60 passes every middle and gets 3 if it is at or
        /// below the last marker's top.
        /// </summary>
        public int IndexAt(Eto.Drawing.PointF location)
        {
            var col = Column;
            if(!col.Contains(location))
                return -1;

            // An empty column gives slot 0 for any point inside it.
            if(Count == 0)
                return 0;

            for(int z = 0; z < _list.Length; z++)
            {
                var bounds = _list[z].Bounds;

                if(location.Y <= bounds.MiddleY)
                    return z;
            }

            var loc = location.Y;
            var last = _list.Last().Bounds;
            if(loc >= last.Top)
                return _list.Length;

            return -1;
        }

        #endregion api

        #region Drawing

        /// <summary>
        /// Each marker takes 20 units of height. When the markers need more than the column, the
        /// top shifts up by scroll times the overflow: 10 markers (200 units) in a 120-high column
        /// with scroll 0.5 give top -40.
        /// </summary>
        private PresetMarkerGraphics CreateGraphics(Eto.Drawing.Context context, Eto.Drawing.Font font, int prefix, float scroll)
        {
            float top = 0f;
            int scrollunits = Count * 20;
            float graphunits = Column.Height;
            if(graphunits < scrollunits)
            {
                var delta = scrollunits - graphunits;
                top = -scroll * delta;
            }

            return new PresetMarkerGraphics(context, Column, top, prefix, font);
        }

        public void DrawInert(Eto.Drawing.Context context, Eto.Drawing.Font font, Grasshopper.UI.Skinning.Shade shade, float scroll)
        {
            var gfx = CreateGraphics(context, font, 0, scroll);
            context.Graphics.SetClip(Column);
            for(int z = 0; z < _list.Length; z++)
            {
                _list[z].DrawInert(gfx, shade);
            }
            context.Graphics.ResetClip();
        }

        public void DrawActive(Eto.Drawing.Context context, Eto.Drawing.Font font, Grasshopper.UI.Skinning.Shade shade, float scroll)
        {
            // The numbering width is measured on Count + 1 followed by ". ".
            int prefix = (int)font.MeasureString((_list.Length + 1).ToString() + ". ").Width;
            var gfx = CreateGraphics(context, font, prefix, scroll);

            context.Graphics.SetClip(Column);
            for(int z = 0; z < _list.Length; z++)
            {
                var marker = _list[z];
                if(marker != DraggingMarker)
                    marker.DrawActive(gfx, shade);
            }
            context.Graphics.ResetClip();

            // The dragged marker is drawn last and after the clip is reset, so it sits above the
            // others and can show outside the column.
            if(DraggingMarker != null)
                DraggingMarker?.DrawActive(gfx, shade);
        }
        #endregion Drawing
    }
}
