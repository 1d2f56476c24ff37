/*
 * Lays out and draws the data panel: a resizable capsule with one inlet and one outlet, whose
 * inside shows the owner's data as columns of cells. Draw builds the capsule and records its inner
 * area. DrawContent then assigns scrolled offsets to the cells, finds the visible rows, sizes the
 * columns and paints backgrounds, cells, dividers and rules. Vertical panning writes the owner's
 * VerticalScroll fraction, which the next draw turns back into a pixel offset. Columns arrive
 * through SetNewColumns; without columns, a message is shown instead.
 */
using Eto.Drawing;
using Grasshopper.Display;
using Grasshopper.Doc;
using Grasshopper.Doc.Attributes;
using Grasshopper.Extensions;
using Grasshopper.UI;
using Grasshopper.UI.Canvas;
using Grasshopper.UI.Primitives;
using Grasshopper.UI.Skinning;
using Grasshopper.UI.Tooltip;
using System;
using System.Collections.Generic;

namespace Grasshopper.Parameters.Special
{
    public sealed class DataPanelAttributes : ResizableAttributes<DataPanelObject>, IParameterAttributes, INestedNavigation
    {
        public DataPanelAttributes(DataPanelObject owner) :
            base(owner, new SizeF(64, 32), new SizeF(2000, 2000))
        {
            // Seeds the inner area with the full bounds, so scroll and visibility maths have a
            // height before the first Draw replaces it with the capsule's apex.
            m_apex = this.Bounds;
        }

        IParameter IParameterAttributes.Owner => Owner;

        #region plugs

        public bool HasInlet => true;
        public bool HasOutlet => true;

        public PointF Inlet => Bounds.MiddleLeft;
        public PointF Outlet => Bounds.MiddleRight;

        #endregion



        #region tooltip

        public override bool ShowTooltipAt(PointF point)
        {
            if (!DefaultTooltipContent(point, out var icon, out string nick, out string desc, out _, out bool right, out bool debug))
                return false;

            Frame.Show(icon, nick, desc, right, debug);
            return true;
        }
        #endregion

        #region content management

        internal void SetNewColumns(DataPanelColumn[] columns)
        {
            m_columns = columns;
            Invalidate();
        }

        #endregion

        #region panning behaviour

        /// <summary>
        /// Height of the inner area recorded by the last Draw, falling back to the whole attribute
        /// height while that area is empty.
        /// </summary>
        float ContentHeight
        {
            get
            {
                if (this.m_apex.IsEmpty)
                    return this.Size.Height;
                else
                    return m_apex.Height;
            }
        }
        float ColumnHeight
        {
            get
            {
                var columns = m_columns;
                if (columns.IsNullOrEmpty()) return 0;
                // Only the first column is measured: its row units times SizeUnit give the pixel
                // height that scrolling compares with the visible area.
                return columns[0].Height * SizeUnit;
            }
        }
        float VerticalOffset
        {
            get
            {
                float contentHeight = ContentHeight;
                float columnHeight = ColumnHeight;
                if (columnHeight <= contentHeight)
                    return 0;

                // The scroll fraction maps linearly onto the overflow. A 500 pixel column in a 200
                // pixel area with scroll 0.25 gives an offset of -75, which moves the content up.
                float pos = Owner.VerticalScroll.Clip(0, 1);
                float scroll = columnHeight - contentHeight;
                return (float)(pos * -scroll);
            }
        }
        RectangleF INestedNavigation.MotionBoundary => this.Bounds;
        MotionType INestedNavigation.MotionTypes
        {
            get
            {
                // Compared with the full bounds rather than the inner ContentHeight.
                bool canMove = ColumnHeight > Bounds.Height;
                return canMove ? MotionType.PanVertical : MotionType.None;
            }
        }

        bool INestedNavigation.BeginPan(PointF from, out object state)
        {
            // The scroll fraction at the start of the drag is boxed into the pan state and stays
            // fixed for the whole gesture.
            state = Owner.VerticalScroll;
            return true;
        }

        bool INestedNavigation.ContinuePan(PointF from, float dx, float dy, object state)
        {
            float apex = ContentHeight;
            float column = ColumnHeight;
            if (column <= apex)
                return true;

            float scroll = column - apex;
            // Pixels become a fraction of the overflow, which is subtracted from the starting
            // fraction, so dy acts as the displacement since the pan began. With an overflow of
            // 300, dy of 60 and a start of 0.5, the result is 0.3.
            float change = dy / scroll;

            float origin = (float)state;
            origin -= change;//Mathematical sign change to get the scroll bar to behave properly.

            Owner.VerticalScroll = origin.Clip(0, 1);
            return true;
        }

        bool INestedNavigation.BeginZoom(PointF from, out object state)
        {
            state = null;
            return false;
        }

        bool INestedNavigation.ContinueZoom(PointF from, float dy, object state)
        {
            return false;
        }
        #endregion



        public static Font PanelFont => StandardFonts.Mono(FontSize.Normal);
        public static int SizeUnit
        {
            get
            {
                int unit = _sizeUnit;
                if (unit <= 0)
                {
                    // Row height is measured once from a sample string in the panel font, rounded
                    // up, plus 4 pixels: a height of 13.2 gives 18. The result is kept in a static
                    // field shared by every panel.
                    string example = "|(Ýy²_}";
                    var size = PanelFont.MeasureString(example);
                    unit = 4 + (int)System.Math.Ceiling(size.Height);
                    _sizeUnit = unit;
                }

                return unit;
            }
        }

        #region rendering
        public override void Draw(Context context, Skin skin)
        {
            // _capsRendering is started and stopped around the capsule passes only, so content
            // drawing between them stays outside it.
            Editor.Instance?.Canvas._capsRendering.Start();
            var shade = skin.Shades[Owner];
            var caps = Capsule.CreateFromOuter(skin.Shape, Bounds);
            caps.AddInputPlug(Inlet.Y, GripKind.Normal); //explicitly defined plugs
            caps.AddOutputPlug(Outlet.Y, GripKind.Normal); //explicitly defined plugs

            // Slab and apex are kept for layout, clipping and scroll maths. Content is drawn
            // between the background and foreground passes, so the foreground paints over the
            // cells.
            this._slab = caps.Slab;
            this.m_apex = caps.Slab.Apex;
            caps.Draw(context.Graphics, Parts.TypicalBackground, shade, skin);
            Editor.Instance?.Canvas._capsRendering.Stop();
            DrawContent(context, caps.Slab, shade);
            Editor.Instance?.Canvas._capsRendering.Start();
            caps.Draw(context.Graphics, Parts.TypicalForeground, shade, skin);
            Editor.Instance?.Canvas._capsRendering.Stop();
        }

        void DrawContent(Context context, SlabF shape, Shade shade)
        {
            var columns = m_columns;
            if (columns.IsNullOrEmpty())
            {
                DrawEmptyPanel(context, shape, shade);
                return;
            }

            // Perform layout
            float vertical_offset = VerticalOffset;
            // Offsets must be assigned before FindVisibleRows reads them, and LayoutColumns must
            // set the frames before any drawing uses them.
            foreach (var column in columns)
                column.AssignOffsets(vertical_offset);
            var visibleRows = FindVisibleRows();
            LayoutColumns(columns, (int)System.Math.Ceiling(m_apex.Width), PanelFont);

            // Do rendering
            DrawColumBackgrounds(context, columns, shade);
            DrawPathBackgrounds(context, columns[0], visibleRows, shade);
            DrawColumns(context, columns, visibleRows, shade);
            DrawRules(context, visibleRows);
        }

        (int bot, int top) FindVisibleRows() // Low level index gymnastics!
        {
            // Works on the first column's offsets, which are relative to the apex top. The bottom
            // row is the one just before the first non-negative offset, which keeps a row
            // straddling the top edge. The top row is the one before the first offset at or past
            // ContentHeight. With offsets -30, -10, 10, 30 and 50 and a height of 40, rows 1 to 3
            // are visible.
            var items = m_columns[0]._items;

            int bot = 0;
            int top = items.Count - 1;

            // Find bottom row
            for (int row = 0; row < items.Count; row++)
            {
                if (items[row].Offset >= 0)
                {
                    bot = Math.Max(0, row - 1);
                    break;
                }
            }

            // Find top row
            for (int row = bot; row < items.Count; row++)
            {
                if (items[row].Offset >= ContentHeight)
                {
                    top = Math.Max(bot, row - 1);
                    break;
                }
            }

            return (bot, top);
        }

        void DrawEmptyPanel(Context context, SlabF shape, Shade shade)
        {
            // Draw text
            var apex = shape.Apex.AdjustSides(-5);
            string text = "This panel contains no data to display.";
            // An invalid current state id selects the message saying the file has not been
            // computed.
            if (!Owner.State.CurrentId.IsValid)
                text = "Panel contents won't be visible until the file has been computed.";

            var etoText = new FormattedText
            {
                Alignment = FormattedTextAlignment.Center,
                Font = StandardFonts.Sans(FontSize.Normal, FontStyle.Italic),
                ForegroundBrush = new SolidBrush(shade.Text),
                Text = text,
                Wrap = FormattedTextWrapMode.Word,
                Trimming = FormattedTextTrimming.CharacterEllipsis,
                MaximumWidth = apex.Width,
                MaximumHeight = apex.Height
            };

            var size = etoText.Measure();
            var position = apex.Location;
            position.Y += 0.5f * apex.Height;
            position.Y -= 0.5f * size.Height;
            // The text is centred vertically but clamped to the top when it is taller than the
            // area.
            position.Y = Math.Max(position.Y, apex.Top);

            context.Graphics.DrawText(etoText, position);
        }

        void LayoutColumns(DataPanelColumn[] columns, float availableWidth, Font font)
        {
            float sanityWidth = availableWidth;
            int autosized = 0;

            // 1. Measure each column.
            foreach (var column in columns)
            {
                string longest = column.LongestString;
                if (longest is null)
                {
                    autosized++;
                    continue;
                }

                // A column with a longest string gets its measured width plus 8 pixels and reduces
                // the leftover width; a column without one is counted for autosizing.
                float width = font.MeasureString(longest).Width + 8;
                column.Width = width;
                sanityWidth -= width;
            }

            // 2. Divide remaining space evenly among autosize columns.
            float autosizeWidth = Math.Max(sanityWidth / autosized, 20);
            foreach (var column in columns)
            {
                if (column.LongestString is not null) continue;
                column.Width = autosizeWidth;
            }

            // 3. Create layout frames.
            var apex = m_apex;
            float left = apex.Left;
            for (int c = 0; c < columns.Length; c++)
            {
                // Frames are laid left to right from the apex's left edge using unrounded running
                // positions, and only the stored edges are rounded, so rounding never accumulates.
                // Columns may run past the apex and are clipped when drawn.
                float right = left + columns[c].Width;
                columns[c].Frame = RectangleF.FromSides((float)Math.Round(left), apex.Top, (float)Math.Round(right), apex.Bottom);
                left = right;
            }
        }

        void DrawColumBackgrounds(Context context, DataPanelColumn[] columns, Shade shade)
        {
            context.Graphics.SetClip(_slab.Apex);
            try
            {
                foreach (var column in columns)
                {
                    // Type and Meta columns get a faint line motif; exceptions are logged, and the
                    // clip is reset afterwards either way.
                    if (column.Type is ColumnType.Type or ColumnType.Meta)
                        context.Graphics.FillMotif(column.Frame, MotifFlavour.Lines, MotifStrength.Medium, shade.Edge.WithA(0.05f));
                }
            }
            catch (Exception ex)
            {
                Diagnostics.Logger.Add(ex);
            }

            context.Graphics.ResetClip();
        }

        void DrawPathBackgrounds(Context context, DataPanelColumn column, (int bot, int top) bracket, Shade shade)
        {
            if (column._items.Count == 0) return;

            context.Graphics.SetClip(_slab.ApexPath);
            var colour = shade.Edge;

            // Each visible path row gets a band across the whole apex width, one SizeUnit tall, in
            // the shade's edge colour.
            for (int row = bracket.bot; row <= bracket.top; row++)
            {
                var cell = column._items[row];
                if (cell.Proxy is not DataPanelObject.PathProxy) continue;

                var rect = new RectangleF(m_apex.Left, m_apex.Y + cell.Offset, m_apex.Width, SizeUnit);
                rect = RectangleF.Intersect(rect, m_apex);
                context.Graphics.FillRectangle(colour, rect);
            }

            context.Graphics.ResetClip();
        }

        void DrawColumns(Context context, DataPanelColumn[] columns, (int bot, int top) visibleRows, Shade shade)
        {
            int k = columns[0].K;
            bool hasData = false;

            for (int c = 0; c < columns.Length; c++)
            {
                // Stop once a column starts beyond the visible area
                if (columns[c].Frame.X >= _slab.Apex.Right) break;

                DrawColumn(context, columns, c, visibleRows, shade);

                // Dividers appear only when the previous column's type is not None. Such a column
                // gets a separator line, plus a drop shadow when its K differs from the previous
                // column's K.
                if (c > 0 && hasData)
                {
                    if (columns[c].K != k) DrawColumnDropShadow(context, shade, columns[c].Frame);
                    DrawColumnSeparator(context, shade, columns[c].Frame);
                }

                hasData = columns[c].Type != ColumnType.None;
                k = columns[c].K;
            }
        }

        void DrawColumn(Context context, DataPanelColumn[] columns, int index, (int bot, int top) visibleRows, Shade shade)
        {
            if (columns[index]._items.Count == 0) return;

            var rect = RectangleF.Intersect(_slab.Apex, columns[index].Frame);
            float startTop = rect.Top;
            for (int r = visibleRows.bot; r <= visibleRows.top; r++)
            {
                var cell = columns[index]._items[r];
                var frame = new RectangleF(rect.Left, startTop + cell.Offset, rect.Width, cell.Height.Units * SizeUnit);

                if (cell.Proxy is DataPanelObject.PathProxy)
                {
                    // A path cell is drawn once for each run of adjacent columns sharing K: the
                    // first column of the run widens the frame to the run's last column, and the
                    // others skip it. With K values 0, 1, 1 and 2, column 1 spans to column 2's
                    // right edge.
                    if (index > 0 && columns[index].K == columns[index - 1].K) // Skip paths that continue a series.
                        continue;

                    // Merge a series of paths.
                    for (int next = index + 1; next < columns.Length; next++)
                    {
                        if (columns[index].K != columns[next].K) break;
                        frame.Right = columns[next].Frame.Right;
                    }
                }

                // The cell keeps its full frame for layout but is clipped to the part that lies
                // inside the apex.
                DrawCell(context, cell, frame, RectangleF.Intersect(frame, _slab.Apex), shade);
            }
        }

        void DrawColumnDropShadow(Context context, Shade shade, RectangleF frame)
        {
            float sep = (int)frame.Left;
            if (sep >= _slab.Apex.Right) return;

            context.Graphics.SetClip(_slab.Apex);
            var tabLine = new LineF((float)sep, frame.Bottom, (float)sep, frame.Y);
            context.Graphics.DrawEdgeShadow(tabLine, 16, Colors.Black.WithA(0.15f));
            context.Graphics.ResetClip();
        }

        void DrawColumnSeparator(Context context, Shade shade, RectangleF frame)
        {
            float sep = (int)frame.Left;
            var sepLine = new LineF((float)sep, frame.Bottom, (float)sep, frame.Y);
            context.Graphics.DrawLine(shade.Edge.WithA(0.5f), 1, sepLine);
        }

        void DrawCell(Context context, DataPanelCell cell, RectangleF frame, RectangleF clip, Shade shade)
        {
            if (cell.Proxy is null) return;

            using (context.Graphics.SaveTransformState())
            {
                context.Graphics.SetClip(clip);
                try
                {
                    // Path proxies draw in the edge colour and other proxies in the apex colour.
                    // An exception from one proxy is logged, so the remaining cells still draw.
                    if (cell.Proxy is DataPanelObject.PathProxy)
                        cell.Proxy.Draw(context, PanelFont, shade.Edge, new DisplayFrame(frame));
                    else
                        cell.Proxy.Draw(context, PanelFont, shade.Apex, new DisplayFrame(frame));
                }
                catch (Exception ex)
                {
                    Diagnostics.Logger.Add(ex);
                }

                context.Graphics.ResetClip();
            }
        }

        void DrawRules(Context context, (int bot, int top) visibleRows)
        {
            if (visibleRows.top < visibleRows.bot) return;

            var mainCol = m_columns[0];
            var ys = new List<float>();

            // A rule goes at the top of each visible row after the first, except that a path row
            // and the row after it are both skipped. Rows 2 to 6 with a path at row 4 give rules
            // at rows 3 and 6, plus one at the bottom of row 6.
            for (int row = visibleRows.bot + 1; row <= visibleRows.top; row++)
            {
                if (mainCol._items[row].Proxy is DataPanelObject.PathProxy)
                    row++;
                else
                    ys.Add(m_apex.Y + mainCol._items[row].Offset);
            }

            ys.Add(m_apex.Y + mainCol._items[visibleRows.top].Offset + mainCol._items[visibleRows.top].Height.Units * SizeUnit);
            float tab = 0;
            // When the first column has type None, its right edge is passed as the tab; otherwise
            // the tab is 0.
            if (m_columns[0].Type == ColumnType.None)
                tab = m_columns[0].Frame.Right;

            context.Graphics.DrawRuledPaper(m_apex, tab, ys.ToArray());
        }
        #endregion

        #region foo

        /// <summary>
        /// Columns from SetNewColumns, null until then. The slab and apex are captured by each Draw
        /// and reused until the next one.
        /// </summary>
        DataPanelColumn[] m_columns;
        SlabF _slab;
        RectangleF m_apex;
        static int _sizeUnit = -1; // _sizeUnit Gets initialized by static method SizeUnit.

        #endregion
    }
}
