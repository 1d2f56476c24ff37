/*
 * Gives SurfaceLocus values their type behaviour (equality, ordering, text, storage and parsing)
 * mostly by forwarding to SurfaceLocus itself, and supplies a compact display for values that are
 * present. The display proxy is built once per value: Classify picks a name and icon from the
 * locus kind, and Compose turns its coordinates and indices into labelled cells. Draw lays out an
 * icon strip and hands the rest to DrawCells. DrawCells measures labels through EnsureMeasures,
 * places the cells on at most two lines, draws each value and registers hover details.
 * Measurements are cached on the proxy and recomputed only when the font size or the cell layout
 * changes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Eto.Drawing;
using GrasshopperIO;
using Grasshopper2.Data;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.Parsing;
using Grasshopper2.Types.Assistant;
using Grasshopper2.Types.Numeric;
using Grasshopper2.Types.Shapes;
using Grasshopper2.UI.Icon;
using static Grasshopper2.Prose;

namespace Grasshopper2.Types.Assistants;

public sealed class SurfaceLocusTypeAssistant : TypeAssistant<SurfaceLocus>
{
    public override IIcon Icon { get; } = StandardIcons.Parameters.SurfaceLocus;
    public SurfaceLocusTypeAssistant() : base("surface locus") { }

    public override bool Same(SurfaceLocus a, SurfaceLocus b) => a.Equals(b);
    public override int Sort(SurfaceLocus a, SurfaceLocus b) => a.CompareTo(b);
    public override Text Text(SurfaceLocus instance) => Prose.Text.Create(instance.ToString());
    public override SurfaceLocus Copy(SurfaceLocus instance) => instance;

    public override bool Write(IWriter writer, Name location, SurfaceLocus instance)
    {
        writer.Storable(location, instance);
        return true;
    }

    public override bool Read(IReader reader, Name location, out SurfaceLocus instance)
    {
        // Any exception while reading is caught, giving a null instance and false, so a failed
        // read is reported instead of propagating.
        try
        {
            instance = reader.Storable<SurfaceLocus>(location);
            return true;
        }
        catch
        {
            instance = null;
            return false;
        }
    }

    public override string DescribePrimary(Pear<SurfaceLocus> pear) => pear.Item.ToString();
    public override string Format(SurfaceLocus instance) => instance.ToString();
    /// <summary>
    /// Only the text is used; the constructor and existing arguments are ignored, and
    /// SurfaceLocus.TryParse's result is returned as is, failures included.
    /// </summary>
    public override Result<SurfaceLocus> Parse(string constructor, string text, Pear<SurfaceLocus> existing) => SurfaceLocus.TryParse(text);

    public override IValueDisplay Show(Pear<SurfaceLocus> pear)
    {
        // A missing pear or a null item falls back to the base display, so only real values get
        // the compact proxy.
        if(pear?.Item == null) return base.Show(pear);
        return new DisplayProxy(pear.Item);
    }

    /// <summary>
    /// Compact rendition of the parameter. An icon names the kind of locus, each field is
    /// clamped to its column and the full text lives in the hover detail.
    /// </summary>
    private sealed class DisplayProxy : IValueDisplay
    {
        private sealed class Cell
        {
            /// <summary>
            /// An empty or null label stays empty, without a colon, and DrawCells and
            /// EnsureMeasures rely on that to skip it. A null value becomes empty so drawing and
            /// measuring always get a string.
            /// </summary>
            public Cell(string label, string value, string qualifier, string detail)
            {
                Label = string.IsNullOrEmpty(label) ? string.Empty : label + ":";
                Value = value ?? string.Empty;
                Text = new CachedTrimmedText(this.Value);
                Qualifier = qualifier;
                Detail = detail;
            }

            public string Label { get; }
            public string Value { get; }
            public CachedTrimmedText Text { get; }
            /// <summary>Meaning attached to the value, such as which index a vertex is.</summary>
            public string Qualifier { get; }
            public string Detail { get; }
        }

        /// <summary>
        /// Cells are spread over at most this many lines, and this count also sets the height
        /// budget when DrawCells decides whether to shrink the font.
        /// </summary>
        private const int Rows = 2;
        /// <summary>
        /// The qualifier font is this fraction of the main font, and its baseline drops by
        /// SubscriptDrop times the main ascent.
        /// </summary>
        private const float SubscriptSize = 0.55f;
        private const float SubscriptDrop = 0.25f;

        private readonly IIcon _icon;
        private readonly string _class;
        private readonly Cell[] _cells;

        /// <summary>
        /// Cache key for the measurements below: EnsureMeasures recomputes only when the font size
        /// or the number of cells per line differs from the last call.
        /// </summary>
        private float _measuredSize;
        private int _measuredColumns;
        private float _textHeight;
        private float _charWidth;
        /// <summary>
        /// Per position within a line: the x offset where values start, which is the widest label
        /// at that position plus one character width.
        /// </summary>
        private float[] _indents;
        /// <summary>
        /// Label width per cell, left at zero for cells without a label.
        /// </summary>
        private float[] _labelWidths;

        public DisplayHeight Height { get; } = DisplayHeight.Lean;

        public DisplayProxy(SurfaceLocus locus)
        {
            // Name, icon and cells are fixed for the life of the proxy, so drawing never reads the
            // locus again.
            Classify(locus, out _class, out _icon);
            _cells = Compose(locus);
        }

        private static Cell[] Compose(SurfaceLocus locus)
        {
            // One format serves every number cell, and Exact compares against this same format to
            // decide whether the hover needs more digits.
            var format = NumberFormat.Honest.Modify(maximumDecimals: 4, mantissaMaximumDecimals: 4);
            Cell Number(string label, int index)
            {
                // The hover detail carries the round-trip text only when that is longer than what
                // the cell shows.
                double value = locus.Coordinate(index);
                return new Cell(label, format.Format(value), null, Exact(value, format));
            }

            Cell Component(string label, string qualifier)
            {
                // The first index is the element id. With a qualifier and a second index, that
                // index becomes the subscript and the detail spells both out. For example, label
                // face, id 7 and index 3 give qualifier 3 and detail face 7, corner 3; index 0
                // gives face 7, corner unspecified.
                string id = locus.IndexAt(0).ToString(CultureInfo.InvariantCulture);
                if(qualifier == null || locus.IndexCount < 2) return new Cell(label, id, null, null);
                int corner = locus.IndexAt(1);
                string tail = corner == 0 ? (label + " " + id + ", " + qualifier + " unspecified") : (label + " " + id + ", " + qualifier + " " + corner);
                return new Cell(label, id, corner.ToString(CultureInfo.InvariantCulture), tail);
            }

            // Each known kind lists its coordinates in index order, followed by at most one
            // component cell; any other kind falls through to Raw.
            switch(locus.Kind)
            {
                case SurfaceLocusKind.None:
                    return new[] { new Cell(null, "none", null, null) };
                case SurfaceLocusKind.Point:
                    return new[] { Number("x", 0), Number("y", 1), Number("z", 2) };
                case SurfaceLocusKind.IntrinsicUV:
                    return new[] { Number("u", 0), Number("v", 1) };
                case SurfaceLocusKind.IntrinsicUVFace:
                    return new[] { Number("u", 0), Number("v", 1), Component("face", null) };
                case SurfaceLocusKind.NormalisedUV:
                    return new[] { Number("u'", 0), Number("v'", 1) };
                case SurfaceLocusKind.NormalisedUVFace:
                    return new[] { Number("u'", 0), Number("v'", 1), Component("face", null) };
                case SurfaceLocusKind.MeshFacet:
                    return new[] { Number("a", 0), Number("b", 1), Component("facet", "triangle") };
                case SurfaceLocusKind.SubDFace:
                    return new[] { Number("s", 0), Number("t", 1), Component("face", "corner") };
                case SurfaceLocusKind.SubDEdge:
                    return new[] { Number("t", 0), Component("edge", "adjacent face") };
                case SurfaceLocusKind.SubDVertex:
                    return new[] { Component("vertex", "adjacent face") };
                default:
                    return Raw(locus, format);
            }
        }

        /// <summary>
        /// A kind this assistant does not know still appears, exactly, so no parameter can
        /// be silently misrepresented even when its interpretation postdates this class.
        /// </summary>
        private static Cell[] Raw(SurfaceLocus locus, NumberFormat format)
        {
            // The kind's number always comes first, so an unrecognised kind can still be
            // identified.
            var cells = new List<Cell> { new Cell("kind", ((int)locus.Kind).ToString(CultureInfo.InvariantCulture), null, null) };
            if(locus.CoordinateCount > 0)
            {
                var values = new string[locus.CoordinateCount];
                var exact = new string[locus.CoordinateCount];
                // Set when at least one coordinate shows fewer digits than its exact form; only
                // then is a detail attached to the at cell.
                bool any = false;
                for(int i = 0; i < values.Length; i++)
                {
                    values[i] = format.Format(locus.Coordinate(i));
                    exact[i] = Exact(locus.Coordinate(i), format);
                    any |= exact[i] != null;
                    // Coordinates that lost nothing reuse their shown text, so the detail keeps
                    // one entry per coordinate in the same order.
                    exact[i] ??= values[i];
                }
                cells.Add(new Cell("at", string.Join(" ", values), null, any ? string.Join(" ", exact) : null));
            }

            if(locus.IndexCount > 0)
            {
                var ids = new string[locus.IndexCount];
                for(int i = 0; i < ids.Length; i++) ids[i] = locus.IndexAt(i).ToString(CultureInfo.InvariantCulture);
                cells.Add(new Cell("idx", string.Join(" ", ids), null, null));
            }

            return cells.ToArray();
        }

        /// <summary>Round-trip form kept only when it carries information the display lost.</summary>
        private static string Exact(double value, NumberFormat format)
        {
            // Infinity and NaN have no longer exact form, so they get no detail.
            if(double.IsInfinity(value) || double.IsNaN(value)) return null;
            string exact = value.ToString("R", CultureInfo.InvariantCulture);
            // The round-trip text is kept only if it is longer than the displayed text; equal or
            // shorter means the display already shows everything.
            return exact.Length <= format.Format(value).Length ? null : exact;
        }

        private static void Classify(SurfaceLocus locus, out string name, out IIcon icon)
        {
            // The name becomes the icon's hover text in Draw. Plain and normalised (u,v) kinds
            // share an icon and differ only by name.
            switch(locus.Kind)
            {
                case SurfaceLocusKind.None:
                    name = "Unset Locus"; icon = Icon("LocusNone", StandardIcons.Parameters.SurfaceLocus); break;
                case SurfaceLocusKind.Point:
                    name = "3D Point"; icon = Icon("LocusPoint", StandardIcons.Parameters.Point); break;
                case SurfaceLocusKind.IntrinsicUV:
                    name = "Surface (u,v)"; icon = Icon("LocusUV", StandardIcons.Parameters.SurfaceLocus); break;
                case SurfaceLocusKind.IntrinsicUVFace:
                    name = "Face (u,v)"; icon = Icon("LocusUVFace", StandardIcons.Parameters.SurfaceLocus); break;
                case SurfaceLocusKind.NormalisedUV:
                    name = "Normalised Surface (u,v)"; icon = Icon("LocusUV", StandardIcons.Parameters.SurfaceLocus); break;
                case SurfaceLocusKind.NormalisedUVFace:
                    name = "Normalised Face (u,v)"; icon = Icon("LocusUVFace", StandardIcons.Parameters.SurfaceLocus); break;
                case SurfaceLocusKind.MeshFacet:
                    name = "Barycentric Facet"; icon = Icon("LocusMeshFacet", StandardIcons.Parameters.MeshFacet); break;
                case SurfaceLocusKind.SubDFace:
                    name = "SubD Face"; icon = Icon("LocusSubDFace", StandardIcons.Parameters.SurfaceLocus); break;
                case SurfaceLocusKind.SubDEdge:
                    name = "SubD Edge"; icon = Icon("LocusSubDEdge", StandardIcons.Parameters.SurfaceLocus); break;
                case SurfaceLocusKind.SubDVertex:
                    name = "SubD Vertex"; icon = Icon("LocusSubDVertex", StandardIcons.Parameters.SurfaceLocus); break;
                default:
                    name = "Custom Locus"; icon = Icon("LocusCustom", StandardIcons.Parameters.Unknown); break;
            }
        }

        /// <summary>
        /// Looks up an icon by name and uses the given standard icon when the lookup returns null.
        /// </summary>
        private static IIcon Icon(string name, IIcon fallback) => AbstractIcon.FromName(name) ?? fallback;

        void IValueDisplay.Draw(Context context, Font font, Color background, ValueDisplayFrame frame)
        {
            var outer = frame.Inner;
            // The glyph strip is as wide as the frame is high, but never wider than a third of the
            // width. For example, a 120 by 20 frame gives a 20-wide strip, and a 45 by 20 frame
            // gives a 15-wide strip.
            float side = Math.Min(outer.Height, outer.Width / 3f);
            outer.SplitHorizontal(outer.X + side, out var glyphRect, out var textRect);
            glyphRect = glyphRect.ToInnerSquare();
            _icon?.Draw(new IconContext(context, glyphRect.AdjustSides(-1f), background));
            // Hovering anywhere on the glyph square shows the locus class name.
            frame.AddDetail(glyphRect, _class);
            DrawCells(context.Graphics, font, background, textRect.AdjustSides(-5f, 0f, 0f, 0f), frame);
        }

        /// <summary>
        /// Two rows, each reading left to right. Labels are right-anchored at a column
        /// indent shared down that column, so the separators line up. The font shrinks
        /// when two lines of text would not fit the available height.
        /// </summary>
        private void DrawCells(Graphics graphics, Font font, Color background, RectangleF box, ValueDisplayFrame frame)
        {
            // Returning here also keeps the layout below from dividing by a zero count.
            if(_cells.Length == 0) return;
            float lineHeight = font.Ascent + font.Descent + font.Leading;
            // The scale fits two lines into the box. For example, a 12-high line in a 20-high box
            // gives 20/24, about 0.83, and the font shrinks; anything within 1% of full size is
            // left alone.
            float scale = Math.Min(1f, box.Height / (Rows * lineHeight));
            if(scale < 0.99f) font = font.Resize(font.Size * scale);

            // Here columns counts lines of cells (one or two) and rows counts cells per line. Five
            // cells give columns 2 and rows 3, so cells 0 to 2 fill the first line and cells 3 and
            // 4 the second, each a third of the width and half the height.
            int columns = Math.Min(Rows, _cells.Length);
            int rows = (_cells.Length + columns - 1) / columns;
            // Measuring happens after any shrink, so it matches the font actually drawn.
            EnsureMeasures(font, rows);

            float cellHeight = box.Height / columns;
            float cellWidth = box.Width / rows;
            var small = font.Resize(font.Size * SubscriptSize);
            var fillColour = background.Contrast(0.8f);
            using var fill = new SolidBrush(fillColour);
            using var faint = new SolidBrush(fillColour.WithA(0.75f));
            for(int i = 0; i < _cells.Length; i++)
            {
                // x is the cell's position within its line and selects the shared indent, so
                // labels and values line up vertically across lines.
                int x = i % rows;
                var cell = new RectangleF(box.X + x * cellWidth, box.Y + (i / rows) * cellHeight, cellWidth, cellHeight);
                // Text is centred vertically on the measured height of a digit, not on the full
                // line height.
                float top = cell.Y + 0.5f * (cellHeight - _textHeight);
                // Each label ends one character width before its indent, so the colons line up and
                // a gap separates them from the value.
                if(_cells[i].Label.Length > 0)
                    graphics.DrawText(font, fillColour.WithA(0.4f), new PointF(cell.X + _indents[x] - _charWidth - _labelWidths[i], top), _cells[i].Label);

                // The value area starts at the indent and leaves one character width clear at the
                // far edge.
                var bounds = cell.AdjustSides(-_indents[x], 0, -_charWidth, 0);
                DrawValue(graphics, font, small, fill, faint, _cells[i], bounds);
                RegisterDetail(frame, i, bounds);
            }
        }

        /// <summary>
        /// The qualifier is drawn only if value and qualifier both fit; a value on its own
        /// outweighs half a value with its meaning, and the qualifier is in the hover
        /// regardless.
        /// </summary>
        private void DrawValue(Graphics graphics, Font font, Font small, Brush fill, Brush faint, Cell cell, RectangleF bounds)
        {
            // Without a qualifier, the cached trimmed text draws the value, cut to fit the bounds.
            if(cell.Qualifier == null)
            {
                cell.Text.Draw(graphics, fill, font, bounds, -1, 0);
                return;
            }

            float valueWidth = font.MeasureString(cell.Value).Width;
            float qualifierWidth = small.MeasureString(cell.Qualifier).Width;
            // If the value and qualifier together overflow, only the value is drawn, trimmed, and
            // the qualifier remains available in the hover detail.
            if(valueWidth + qualifierWidth > bounds.Width)
            {
                cell.Text.Draw(graphics, fill, font, bounds, -1, 0);
                return;
            }

            float top = bounds.Y + 0.5f * (bounds.Height - _textHeight);
            graphics.DrawText(font, fill, new PointF(bounds.X, top), cell.Value);
            // Sitting on the value's own baseline reads as a decimal point at this size,
            // so the small run drops along its own baseline instead.
            float smallTop = font.Ascent - small.Ascent + SubscriptDrop * font.Ascent;
            graphics.DrawText(small, faint, new PointF(bounds.X + valueWidth, top + smallTop), cell.Qualifier);
        }

        private void RegisterDetail(ValueDisplayFrame frame, int index, RectangleF bounds)
        {
            string detail = _cells[index].Detail;
            // Cells without a detail register no hover region.
            if(detail == null) return;

            float top = bounds.Y + 0.5f * (bounds.Height - _textHeight);
            var glyph = new RectangleF(bounds.X, top, bounds.Width, _textHeight);
            // The hover region is a text-high strip centred in the bounds and clipped to them, so
            // a digit taller than the cell cannot push it outside.
            frame.AddDetail(RectangleF.Intersect(glyph, bounds), detail);
        }

        private void EnsureMeasures(Font font, int columns)
        {
            // Skips all measuring when the font size and the per-line count match the previous
            // call; otherwise every array below is rebuilt.
            if(font.Size.Equals(_measuredSize) && columns == _measuredColumns) return;
            _measuredSize = font.Size;
            _measuredColumns = columns;
            // One digit sets both the text height used for centring and the character width used
            // as a gap.
            var zero = font.MeasureString("0");
            _textHeight = zero.Height;
            _charWidth = zero.Width;
            _indents = new float[columns];
            _labelWidths = new float[_cells.Length];
            for(int i = 0; i < _cells.Length; i++)
            {
                if(_cells[i].Label.Length == 0) continue;
                _labelWidths[i] = font.MeasureString(_cells[i].Label).Width;
                int x = i % columns;
                // For a point's three cells, x: and z: share position 0 and y: sits at position 1,
                // so position 0's indent is the wider of x: and z: plus one digit width.
                _indents[x] = Math.Max(_indents[x], _labelWidths[i] + _charWidth);
            }
        }
    }
}
