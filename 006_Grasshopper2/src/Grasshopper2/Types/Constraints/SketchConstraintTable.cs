using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Globalization;
using System.Linq;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.Eto;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.Parsing;
using Grasshopper2.Types.Constraints.Consol;
using Grasshopper2.Types.Constraints.Consol.Constraints;
using Grasshopper2.UI.Canvas;
using Grasshopper2.UI.Flex;
using static Grasshopper2.Prose;

namespace Grasshopper2.Types.Constraints;

/// <summary>The spreadsheet view of the canvas's constraint list.</summary>
/// <remarks>
/// The table shows what the canvas reports and edits the sketch through the canvas.
/// </remarks>
internal sealed class SketchConstraintTable : FlexControl
{
    /// <summary>A fixed height - this is a list to be scanned, not read.</summary>
    private const float RowHeight = 22f;

    /// <summary>The height of the header strip.</summary>
    private const float HeaderHeight = 24f;

    /// <summary>The gap kept on either side of a cell's number.</summary>
    private const float Pad = 8f;

    /// <summary>The smallest the Acts on column may go, when the canvas is wider than the window.</summary>
    private const float MinimumActsOnWidth = 80f;

    /// <summary>One row of the table.</summary>
    private sealed class Row : SketchConstraintRow
    {
        /// <summary>An editable display for each column that is measured from the line end.</summary>
        public CanvasTextField[] Fields { get; } = new CanvasTextField[Columns.Length];

        /// <summary>The top of the row, in the content's coordinates.</summary>
        public float Top { set; get; }

        /// <summary>The field shown in a column, if that column is measured from the line end.</summary>
        public CanvasTextField Field(SketchConstraintColumn column) => Fields[(int)column];

        // The editable displays are built only for the columns that are measured from the line end.
        public Row(ID id)
            : base(id)
        {
            foreach (var column in Columns.Where(IsNumeric))
                Fields[(int)column] = new CanvasTextField(string.Empty) { Alignment = TextAlignment.Left };
        }
    }

    private readonly SketchCanvas _canvas;
    private readonly Dictionary<ID, Row> _rowsById = [];

    /// <summary>The rows shown, in the order the sketch reports them or in the order chosen by sorting.</summary>
    /// <returns>A row for each constraint the sketch reports.</returns>
    private Row[] _rows = [];

    /// <summary>The column the rows are sorted by, if any.</summary>
    private SketchConstraintColumn? _sortColumn;

    /// <summary>Whether the sort is descending.</summary>
    private bool _sortDescending;

    /// <summary>The constraints removing which would end all redundancy.</summary>
    private HashSet<ID> _redundant = [];

    /// <summary>The cell being edited, if any.</summary>
    /// <returns>The row and the column of the cell being edited.</returns>
    private (Row Row, SketchConstraintColumn Column)? _focus;

    /// <summary>The field capturing a drag or scrub, if any.</summary>
    private CanvasTextField? _captured;

    /// <summary>The row of the field capturing a drag, if any.</summary>
    private Row? _capturedRow;

    /// <summary>Whether the captured field is yanking a value rather than edited in place.</summary>
    private bool _yanking;

    /// <summary>The columns in the order they are shown.</summary>
    /// <returns>A column for each value a constraint can act on.</returns>
    static SketchConstraintColumn[] Columns => SketchConstraintRows.Columns;

    /// <summary>Whether a value in the column stands at the decimal point.</summary>
    static bool IsNumeric(SketchConstraintColumn column) => SketchConstraintRows.IsNumeric(column);

    /// <summary>The width each piece of text is measured at, in device pixels.</summary>
    private readonly Dictionary<(Font Font, string Text), float> _widths = [];

    /// <summary>The width each column is left at its least, in device pixels.</summary>
    /// <returns>A width for each column.</returns>
    private float[] _natural = new float[Columns.Length];

    /// <summary>How much of each column is right of the decimal point, in device pixels.</summary>
    /// <returns>A width for each column, which is zero for a column that is not measured from the line end.</returns>
    private float[] _fractions = new float[Columns.Length];

    /// <summary>Where each column begins, in device pixels.</summary>
    private readonly float[] _left = new float[Columns.Length];

    /// <summary>How wide each column is this pass, in device pixels.</summary>
    private readonly float[] _width = new float[Columns.Length];

    /// <summary>Where each column's decimal point stands this pass, in device pixels.</summary>
    private readonly float[] _decimal = new float[Columns.Length];

    /// <summary>The font used for most cells.</summary>
    private Font? _textFont;

    /// <summary>The font used for the column headers.</summary>
    private Font? _headerFont;

    /// <summary>The font used for a columned value's number.</summary>
    private Font? _numberFont;

    /// <summary>The font used for an editable number.</summary>
    private Font? _editableFont;

    /// <summary>The preferred size of the control's content, in device pixels.</summary>
    private Size _content;

    /// <param name="canvas">The canvas the table reports and drives.</param>
    /// <summary>Creates the control.</summary>
    public SketchConstraintTable(SketchCanvas canvas)
    {
        _canvas = canvas ?? throw new ArgumentNullException(nameof(canvas));

        AllowPan = false;
        AllowZoom = false;
        AllowScrollGesture = false;
        AllowDrop = false;
        CanFocus = true;
        BackgroundColor = OsColours.WindowBackground;

        _canvas.StateChanged += CanvasStateChangedHandler;
        _canvas.Previewed += CanvasPreviewedHandler;

        Refresh(edited: true);

        Draw += DrawHandler;
        MouseDown += MouseDownHandler;
        MouseMove += MouseMoveHandler;
        MouseUp += MouseUpHandler;
        MouseDoubleClick += MouseDoubleClickHandler;
        MouseLeave += MouseLeaveHandler;
        KeyDown += KeyDownHandler;
        TextInput += TextInputHandler;
        LostFocus += (sender, e) => Unfocus();
    }

    /// <summary>Opens the table in a window that stays above the canvas.</summary>
    /// <returns>The window, so the caller can keep it or close it again.</returns>
    public static Form ShowWindow(SketchCanvas canvas, Window owner)
    {
        var table = new SketchConstraintTable(canvas);
        var size = table.IdealSize;

        var scroll = new Scrollable
        {
            Content = table,
            Border = BorderType.None,
            ExpandContentWidth = true,
            ExpandContentHeight = true
        };
        // The window opens at as much of the table as it can show, but any part that does not fit is reached by
        // scrolling.
        scroll.Scroll += (sender, e) => table.Invalidate();

        var window = new Form
        {
            Title = "Constraints",
            ShowInTaskbar = false,
            Minimizable = false,
            Resizable = true,
            MinimumSize = new Size(400, 150),
            ClientSize = size,
            Content = scroll,
            Owner = owner
        };

        window.Closed += (sender, e) =>
        {
            table.Unfocus();
            table._canvas.StateChanged -= table.CanvasStateChangedHandler;
            table._canvas.Previewed -= table.CanvasPreviewedHandler;
        };
        window.Show();

        return window;
    }

    private void CanvasStateChangedHandler(object? sender, EventArgs e) => Refresh(edited: true);

    private void CanvasPreviewedHandler(object? sender, EventArgs e) => Refresh(edited: false);

    /// <summary>Fills the rows from the sketch, rebuilding the sort where the list changed.</summary>
    private void Refresh(bool edited)
    {
        var sketch = _canvas.Sketch;

        bool changed = false;

        if (edited)
        {
            // Redundancy is only recomputed on an edit, because a preview does not change which
            // constraints the canvas's analysis reports.
            _redundant = new HashSet<ID>(_canvas.CurrentAnalysis.Redundant.Select(c => c.Id));

            var alive = new HashSet<ID>();
            var born = new List<Row>();
            int order = 0;

            foreach (var constraint in sketch.Constraints)
            {
                alive.Add(constraint.Id);

                if (!_rowsById.TryGetValue(constraint.Id, out var row))
                {
                    _rowsById.Add(constraint.Id, row = new Row(constraint.Id));
                    born.Add(row);
                }

                // Order records the sketch's own sequence, so an unsorted table can always fall
                // back to it.
                row.Order = order++;
            }

            // A row for a constraint that is no longer in the sketch is removed, so the focus cannot outlive the
            // constraint it was on.
            foreach (var id in _rowsById.Keys.Where(id => !alive.Contains(id)).ToArray())
            {
                if (_focus?.Row.Id == id)
                    _focus = null;

                _rowsById.Remove(id);
            }

            // True when a row was born, or when some row left the list: the surviving old rows
            // plus the newcomers must equal the dictionary's count, and any shortfall means a
            // removal.
            changed = born.Count > 0 || _rows.Length + born.Count != _rowsById.Count;

            // Survivors keep their current (possibly sorted) positions and new rows are appended,
            // so a preview-free edit does not reshuffle the table by itself.
            _rows = [.. _rows.Where(row => alive.Contains(row.Id)), .. born];
        }

        var allowed = _canvas.Options.AllowedError(sketch);
        var decisive = _canvas.Options.Tolerance * sketch.CharacteristicLength;

        foreach (var row in _rows)
        {
            var constraint = sketch.FindConstraint(row.Id);

            // A row can briefly outlive its constraint on a preview pass, which does not prune
            // rows, so a missing constraint is skipped rather than treated as an error.
            if (constraint is null)
                continue;

            SketchConstraintRows.Fill(row, sketch, constraint, _redundant, allowed, decisive, edited);

            foreach (var column in Columns.Where(IsNumeric))
            {
                // A field being dragged owns its text mid-gesture; overwriting it from the sketch
                // would fight the drag.
                if (!ReferenceEquals(row.Field(column), _captured))
                    row.Field(column).SetText(row.Text(column));
            }
        }

        // Re-sorting is held back while a cell is focused or a drag is captured, so the row under
        // the caret or pointer does not jump as a preview changes its values; it still happens
        // when rows were added or removed, since otherwise new rows would stay at the end.
        if (_focus is null && _captured is null || changed)
            Sort();

        MeasureColumns();
        FitContent();
        Invalidate();
    }

    /// <summary>Lays the rows out in the order the columns show them.</summary>
    private void Sort()
    {
        _rows = SketchConstraintRows.Sort(_rowsById.Values, _sortColumn, _sortDescending);
    }

    private Font TextFont => _textFont ??= OsFonts.Label();
    private Font HeaderFont => _headerFont ??= OsFonts.Label(OsFonts.Label().Size * 0.85f);
    private Font NumberFont => _numberFont ??= StandardFonts.Mono(FontSize.Normal, FontStyle.Italic);

    private Font EditableFont => _editableFont ??= StandardFonts.Mono(FontSize.Normal, FontStyle.None);

    private Font NumberFontOf(Row row, SketchConstraintColumn column) => row.Editable && column == SketchConstraintColumn.Target
        ? EditableFont
        : NumberFont;

    /// <summary>The area of the content that is shown, in the content's own coordinates.</summary>
    private RectangleF VisibleArea => Parent is Scrollable scrolled ? scrolled.VisibleRect : new RectangleF(0, 0, Width, Height);

    /// <summary>Measures a text once, so a column left of its decimal point is not measured twice.</summary>
    private float MeasureWhole(Font font, string text)
    {
        text ??= string.Empty;

        if (!_widths.TryGetValue((font, text), out float width))
            _widths[(font, text)] = width = font.MeasureString(text).Width;

        return width;
    }

    /// <summary>Measures a text once per distinct character, since a sum of the parts measures the same whole.</summary>
    private float Measure(Font font, string text)
    {
        float width = 0f;

        // Text elements rather than chars are measured, so a surrogate pair or a combining
        // sequence is measured as one glyph.
        var characters = StringInfo.GetTextElementEnumerator(text ?? string.Empty);

        while (characters.MoveNext())
        {
            var character = (string)characters.Current;

            // Character widths are cached under the same dictionary as whole strings; a
            // single-character text shares its entry either way, as both store the same measure.
            if (!_widths.TryGetValue((font, character), out float measured))
                _widths[(font, character)] = measured = font.MeasureString(character).Width;

            width += measured;
        }

        return width;
    }

    /// <summary>How large the control would like to be to show a few rows.</summary>
    /// <returns>A size to open the window at; any row past it is reached by scrolling.</returns>
    public Size IdealSize
    {
        get
        {
            // The window opens to show between 3 and 20 rows; an empty table still gets room for
            // 3.
            int shown = Math.Max(3, Math.Min(_rows.Length, 20));
            // The 2 extra pixels in each direction leave room for the window's border.
            var size = new Size((int)Math.Ceiling(_natural.Sum()) + 2, (int)Math.Ceiling(HeaderHeight + shown * RowHeight) + 2);

            return size;
        }
    }

    /// <summary>
    /// Measures the width each column is left at its least - the columns are measured from the line's own end, so the
    /// Acts on column can be given more room than that, whenever there is room.
    /// </summary>
    private void MeasureColumns()
    {
        var natural = new float[Columns.Length];
        var fractions = new float[Columns.Length];

        foreach (var column in Columns)
        {
            int index = (int)column;

            // The arrow is always included, whether or not this column is sorted, so column widths
            // do not change when sorting.
            float width = MeasureWhole(HeaderFont, SketchConstraintRows.Headers[index].ToUpperInvariant() + " ↑");

            if (IsNumeric(column))
            {
                float whole = 0f;
                float fraction = 0f;

                foreach (var row in _rows)
                {
                    var (left, right) = SketchConstraintRows.SplitAtDecimal(row.Texts[index]);

                    // Whole and fraction parts are measured separately and maximised separately,
                    // since the widest whole part and the widest fraction may come from different
                    // rows.
                    whole = Math.Max(whole, Measure(NumberFontOf(row, column), left));
                    fraction = Math.Max(fraction, Measure(NumberFontOf(row, column), right));
                }

                fractions[index] = fraction;
                // The header text is measured with a sort arrow appended, so choosing a sort never
                // makes the header outgrow its column.
                natural[index] = Math.Max(width, whole + fraction) + 2 * Pad;
            }
            else
            {
                foreach (var row in _rows)
                    width = Math.Max(width, MeasureWhole(TextFont, row.Texts[index]));

                natural[index] = width + 2 * Pad;
            }
        }

        _natural = natural;
        _fractions = fractions;
    }

    /// <summary>Sets the control's size, so the scrollable shows a scroll bar only if the table is actually too long.</summary>
    private void FitContent()
    {
        // The Acts on column (index 1) is counted at its minimum rather than its natural width,
        // because it is the one column that shrinks; e.g. naturals of 60, 300 and 90 give 60 + 80
        // + 90 = 230.
        float width = _natural.Sum() - _natural[1] + MinimumActsOnWidth;
        var content = new Size((int)Math.Ceiling(width), (int)Math.Ceiling(HeaderHeight + _rows.Length * RowHeight));

        if (content == _content)
            return;

        _content = content;
        Size = content;
    }

    /// <summary>
    /// Gives any width the window has beyond the columns' least widths to the Acts on column, and places each numeric
    /// field so that its decimal point lines up with the others in its column.
    /// </summary>
    private void Layout()
    {
        var width = (float[])_natural.Clone();
        var fractions = _fractions;

        // Every column but Acts on is measured from the line's own end, so a value is left at its least width always.
        float extra = Width - width.Sum();

        // Any spare width goes to the Acts on column; a negative spare shrinks it, but never below
        // MinimumActsOnWidth, and past that the content is wider than the window and scrolls.
        width[1] = Math.Max(MinimumActsOnWidth, width[1] + extra);

        var left = 0f;

        foreach (var column in Columns)
        {
            int index = (int)column;

            _left[index] = left;
            _width[index] = width[index];
            // The decimal point sits Pad plus the widest fraction in from the column's right edge,
            // so every value's fractional part fits to its left of the edge; e.g. left 100, width
            // 90, fraction 20 puts it at 100 + 90 - 8 - 20 = 162.
            _decimal[index] = left + width[index] - Pad - fractions[index];

            left += width[index];
        }

        for (int index = 0; index < _rows.Length; index++)
        {
            var row = _rows[index];

            row.Top = HeaderHeight + index * RowHeight;

            foreach (var column in Columns.Where(IsNumeric))
            {
                int i = (int)column;
                var field = row.Fields[i];

                field.Font = NumberFontOf(row, column);

                // A focused field owns its text and its caret, so it is not moved while it has the keyboard.
                if (field.HasFocus)
                    continue;

                // Plotted from the measure of the whole, so the decimal point stands where the column puts it.
                var (whole, _) = SketchConstraintRows.SplitAtDecimal(field.Text);

                float right = Measure(field.Font, whole);
                // The field starts where its whole part must begin for its decimal point to land
                // on the column's; a whole part 30 wide against a point at 162 starts at 132.
                float offset = _decimal[i] - right;
                // The right side stops 2 short of the cell edge so a field never touches the next
                // column.
                field.Bounds = RectangleF.FromSides(offset, row.Top, _left[i] + _width[i] - 2f, row.Top + RowHeight);
            }
        }
    }

    /// <summary>The part of a row's frame that a column is allowed to keep its text to.</summary>
    private RectangleF CellFrame(Row row, SketchConstraintColumn column)
    {
        return new RectangleF(_left[(int)column], row.Top, _width[(int)column], RowHeight);
    }

    /// <summary>Whether a point is on the header strip, which stays in place as the rows scroll beneath it.</summary>
    private bool IsOnHeader(PointF point) => point.Y < VisibleArea.Top + HeaderHeight;

    /// <summary>The row a point is on, if any.</summary>
    /// <returns>The row, or <see langword="null" /> if the point is not on a row.</returns>
    private Row? RowAt(PointF point)
    {
        if (IsOnHeader(point))
            return null;

        return _rows.FirstOrDefault(row => point.Y >= row.Top && point.Y < row.Top + RowHeight);
    }

    /// <summary>The column a point is in, if any.</summary>
    private SketchConstraintColumn? ColumnAt(PointF point)
    {
        foreach (var column in Columns)
        {
            if (point.X >= _left[(int)column] && point.X < _left[(int)column] + _width[(int)column])
                return column;
        }

        return null;
    }

    /// <summary>The field being edited, if any.</summary>
    private CanvasTextField? FocusedField => _focus is (Row row, var column) ? row.Fields[(int)column] : null;

    /// <summary>Gives a cell the keyboard, handling anything unsaved in the cell being left.</summary>
    private void FocusCell(Row row, SketchConstraintColumn column, bool selectAll)
    {
        // Refocusing the cell already being edited is a no-op, so it does not end and restart the
        // canvas's value edit.
        if (_focus is (Row current, var currentColumn) && ReferenceEquals(current, row) && currentColumn == column)
            return;

        // The previous cell is committed before the new one begins, so only one value edit is ever
        // open on the canvas at a time.
        Unfocus();

        var field = row.Fields[(int)column];
        _focus = (row, column);

        if (row.Editable && column == SketchConstraintColumn.Target)
        {
            // Only an editable Target cell opens a value edit; every other cell is read-only, and
            // Escape there simply leaves it.
            _canvas.BeginValueEdit();

            field.TextChanged += EditedHandler;
            field.EnterPressed = () => Unfocus();
            // Escape discards the previewed value, whereas Enter and leaving the cell keep it.
            field.EscapePressed = () => Unfocus(keep: false);
        }
        else
        {
            field.EnterPressed = () => Unfocus();
            field.EscapePressed = () => Unfocus();
        }

        field.CaretDeparting = departure => Depart(row, column, departure);

        field.Focus(selectAll);
        Invalidate();
    }

    /// <summary>Returns the keyboard to the rows, committing an edit if <paramref name="keep" /> is true.</summary>
    private void Unfocus(bool keep = true)
    {
        if (_focus is not (Row row, var column))
            return;

        // Focus is cleared before the field is defocused, so any handler that runs while
        // defocusing sees no cell as focused and cannot reenter this.
        _focus = null;

        var field = row.Fields[(int)column];

        field.Defocus();
        field.TextChanged -= EditedHandler;
        field.ErrorMessage = null;

        if (row.Editable && column == SketchConstraintColumn.Target)
            _canvas.EndValueEdit(keep);

        // The field is reset to the row's reported text, dropping whatever half-typed or invalid
        // text was left.
        field.SetText(row.Texts[(int)column]);
        Invalidate();
    }

    /// <summary>Asks the canvas to preview a value the moment a character of it changes.</summary>
    private void EditedHandler(object? sender, string text)
    {
        var field = (CanvasTextField)sender!;
        // The row is looked up by its field rather than captured, so a handler left on a field
        // whose row was removed finds nothing and does nothing.
        var row = _rows.FirstOrDefault(r => ReferenceEquals(r.Fields[(int)SketchConstraintColumn.Target], field));

        if (row is null)
            return;

        var result = _canvas.PreviewTarget(row.Id, text);
        field.ErrorMessage = result.Success ? null : result.Error;

        Invalidate();
    }

    /// <summary>Moves the caret on to the column or row its edit has run off the end of, if there is one.</summary>
    /// <returns>True if it moved, so the caret is left where it is if there is nowhere to go.</returns>
    private bool Depart(Row row, SketchConstraintColumn column, CaretDeparture departure)
    {
        switch (departure)
        {
            case CaretDeparture.Prev:
            case CaretDeparture.Next:
            {
                var editable = Columns.Where(IsNumeric).ToList();
                int index = editable.IndexOf(column) + (departure == CaretDeparture.Prev ? -1 : +1);

                if (index < 0 || index >= editable.Count)
                    return false;

                FocusCell(row, editable[index], selectAll: false);

                if (departure == CaretDeparture.Prev)
                    row.Fields[(int)editable[index]].FocusAtEnd();
                else
                    row.Fields[(int)editable[index]].FocusAtStart();

                return true;
            }

            case CaretDeparture.Above:
            case CaretDeparture.Below:
            {
                int index = Array.IndexOf(_rows, row) + (departure == CaretDeparture.Above ? -1 : +1);

                if (index < 0 || index >= _rows.Length)
                    return false;

                float x = row.Fields[(int)column].CaretX;

                FocusCell(_rows[index], column, selectAll: false);
                _rows[index].Fields[(int)column].FocusAtX(x);

                ScrollIntoView(_rows[index]);
                return true;
            }
        }

        return false;
    }

    /// <summary>Tabs round the rows to the nearest fixed constraint, selecting the cell on the canvas as it goes.</summary>
    private void TabTo(bool backwards)
    {
        var editable = _rows.Where(r => r.Editable).ToList();

        if (editable.Count == 0)
            return;

        int current = _focus is (Row row, _) ? editable.IndexOf(row) : -1;
        // Adding Count - 1 modulo Count steps back one without going negative; with no current
        // cell, forward starts at the first and backward at the last.
        int next = current < 0 ? (backwards ? editable.Count - 1 : 0) : (current + (backwards ? editable.Count - 1 : 1)) % editable.Count;

        FocusCell(editable[next], SketchConstraintColumn.Target, selectAll: true);
        ScrollIntoView(editable[next]);
        _canvas.SelectConstraint(editable[next].Id);
    }

    /// <summary>Scrolls the content, if it's scrolled, so a row is in its entirety.</summary>
    private void ScrollIntoView(Row row)
    {
        if (Parent is not Scrollable scroll)
            return;

        var visible = scroll.VisibleRect;
        // The row's top is computed from its index, not from Row.Top, as layout may not have run
        // since the last sort.
        int index = (int)(HeaderHeight + Array.IndexOf(_rows, row) * RowHeight);
        int bottom = (int)Math.Ceiling(index + RowHeight);

        int top = visible.Y;

        // A row's top must clear the header band, which covers the top of the visible area, so
        // rows hidden beneath it count as out of view.
        if (index < top + HeaderHeight)
            top = index - (int)HeaderHeight;
        else if (bottom > visible.Bottom)
            top = bottom - visible.Height;

        if (top != visible.Y)
            scroll.ScrollPosition = visible.Location with { Y = top };

        Invalidate();
    }

    private void MouseDownHandler(object? sender, MouseEventArgs e)
    {
        if (e.Buttons != MouseButtons.Primary)
            return;

        e.Handled = true;
        Focus();

        if (IsOnHeader(e.Location))
        {
            if (ColumnAt(e.Location) is { } header)
                SortBy(header);

            return;
        }

        var row = RowAt(e.Location);
        var column = ColumnAt(e.Location);

        if (row is null || column is null)
        {
            Unfocus();
            return;
        }

        // Clicking an already-selected row leaves a multiple selection intact.
        if (!_canvas.SelectedConstraints.Contains(row.Id))
            _canvas.SelectConstraint(row.Id);

        var field = row.Field(column.Value);

        if (field is null)
        {
            Unfocus();
            return;
        }

        var args = new ResponseMouseArgs(this, e);

        // Ctrl-drag follows the canvas gesture of yanking a value, so the table can set a quantity exactly too.
        if (Keyboard.Modifiers.HasCommand())
        {
            // Only an editable Target can be yanked; a command-click elsewhere does nothing at
            // all.
            if (!row.Editable || column != SketchConstraintColumn.Target)
                return;

            // If there is no scrub target under the pointer, the click falls through to an
            // ordinary focus or caret placement.
            if (!field.HasFocus && BeginYank(row, field, args))
                return;
        }

        if (!field.HasFocus)
        {
            FocusCell(row, column.Value, selectAll: true);
            return;
        }

        // A click left of the text puts the caret at its start.
        if (e.Location.X < field.Bounds.Left)
            field.FocusAtStart();
        else if (field.MouseDown(args) == Response.Capture)
        {
            _captured = field;
            _capturedRow = row;
        }

        Invalidate();
    }

    /// <summary>Sorts by a column, reversing the order each time the column is chosen again.</summary>
    private void SortBy(SketchConstraintColumn column)
    {
        // Choosing a new column always starts ascending; choosing the same column again flips the
        // direction.
        _sortDescending = _sortColumn == column && !_sortDescending;
        _sortColumn = column;

        Sort();
        Invalidate();
    }

    /// <summary>Starts yanking a cell's number on the canvas.</summary>
    /// <returns>True if the ghost is being driven; any edit in the cell is parked while it is.</returns>
    private bool BeginYank(Row row, CanvasTextField field, ResponseMouseArgs args)
    {
        field.MouseOver(args);

        if (!field.HasScrubTarget)
            return false;

        // Any open cell is closed first, since the yank opens its own value edit on the canvas.
        Unfocus();
        _canvas.BeginValueEdit();

        field.TextChanged += EditedHandler;

        if (field.MouseDown(args) == Response.Capture)
        {
            _captured = field;
            _capturedRow = row;
            _yanking = true;
        }

        return true;
    }

    private void MouseMoveHandler(object? sender, MouseEventArgs e)
    {
        var args = new ResponseMouseArgs(this, e);

        if (_captured is not null)
        {
            _captured.MouseDrag(args);
            Invalidate();
            return;
        }

        // Only the row the pointer is on shows a scrub target, so the yank arrow is not left behind the others.
        bool changed = false;
        var hovered = RowAt(e.Location);

        foreach (var row in _rows)
        {
            var target = row.Fields[(int)SketchConstraintColumn.Target];

            if (row.Editable && ReferenceEquals(row, hovered) && target.Bounds.Contains(e.Location))
                changed |= target.MouseOver(args);
            else
                changed |= target.ClearYanker();
        }

        if (changed)
            Invalidate();
    }

    private void MouseUpHandler(object? sender, MouseEventArgs e)
    {
        if (_captured is null)
            return;

        var field = _captured;
        var row = _capturedRow!;
        _captured = null;
        _capturedRow = null;

        field.MouseUp(new ResponseMouseArgs(this, e));

        if (_yanking)
        {
            _yanking = false;

            // The value edit is only closed here if the field did not take focus during the
            // gesture; a focused field's edit is closed by Unfocus instead, so it is never ended
            // twice.
            if (row.Editable && ReferenceEquals(field, row.Fields[(int)SketchConstraintColumn.Target]) && !field.HasFocus)
            {
                // A gesture not taken in the cell still applies to the sketch, but not to the caret's edit of it.
                field.TextChanged -= EditedHandler;
                _canvas.EndValueEdit(keep: true);
                field.ErrorMessage = null;
                field.SetText(row.Texts[(int)SketchConstraintColumn.Target]);
            }
        }

        Invalidate();
    }

    private void MouseDoubleClickHandler(object? sender, MouseEventArgs e)
    {
        var row = RowAt(e.Location);
        var column = ColumnAt(e.Location);

        if (row is null || column is null || row.Fields[(int)column.Value] is null)
            return;

        e.Handled = true;

        var field = row.Fields[(int)column.Value];

        if (!field.HasFocus)
            FocusCell(row, column.Value, selectAll: false);

        field.MouseDoubleClick(new ResponseMouseArgs(this, e));

        Invalidate();
    }

    private void MouseLeaveHandler(object? sender, MouseEventArgs e)
    {
        bool changed = false;

        foreach (var row in _rows)
        {
            foreach (var field in row.Fields)
            {
                if (field is not null)
                    changed |= field.ClearYanker();
            }
        }

        if (changed)
            Invalidate();
    }

    private void KeyDownHandler(object? sender, KeyEventArgs e)
    {
        // Tab and Shift+Tab are taken before anything else, so they cycle fixed constraints even
        // when no cell is focused.
        if (e.Key == Keys.Tab && (e.Modifiers == 0 || e.Modifiers == Keys.Shift))
        {
            e.Handled = true;
            TabTo(backwards: e.Modifiers == Keys.Shift);
            return;
        }

        if (FocusedField is not { } field)
        {
            // A keystroke with a command held drives the canvas, so deleting from the table deletes from the sketch.
            if (e.Modifiers.HasCommand())
                _canvas.HandleKey(e);

            return;
        }

        // The measured columns are a measurement of the sketch rather than a control, so not even a gesture that
        // would have been a shortcut in the canvas is allowed to change one.
        if (_focus!.Value.Row.Editable && _focus.Value.Column == SketchConstraintColumn.Target || IsReadOnlyKey(e))
        {
            field.KeyDown(e);
            Invalidate();
        }
        else
            e.Handled = true;

        if (!e.Handled && e.Modifiers.HasCommand())
        {
            // A command the field did not take is handed on to the canvas, so a deletion made here reaches the sketch.
            Unfocus();
            _canvas.HandleKey(e);
        }
    }

    /// <summary>Whether a key only moves the caret, selects, copies or leaves the cell, so a read-only cell may take it.</summary>
    private static bool IsReadOnlyKey(KeyEventArgs e)
    {
        return e.Key switch
        {
            Keys.Home or Keys.End
                or Keys.Up or Keys.Down or Keys.Left or Keys.Right
                or Keys.Enter or Keys.Escape => true,
            Keys.A or Keys.C => e.Modifiers.HasCommand(),
            _ => false
        };
    }

    private void TextInputHandler(object? sender, TextInputEventArgs e)
    {
        // Typed characters reach only an editable Target cell; read-only cells ignore text input
        // entirely.
        if (FocusedField is not { } field || _focus?.Row.Editable is not true || _focus.Value.Column != SketchConstraintColumn.Target)
            return;

        field.TextInput(e);
        Invalidate();
    }

    /// <summary>Paints the rows no wider than their own cells, so a stray character can never cover its neighbour's number.</summary>
    private void DrawHandler(object? sender, ControlDrawEventArgs e)
    {
        // Layout runs on every paint because the window's width, and so the Acts on column's
        // share, can change between paints.
        Layout();

        var graphics = e.Graphics.Control;
        var context = e.Graphics.ControlContext;

        var interior = SystemColors.ControlText;
        var background = OsColours.WindowBackground;
        var selected = new HashSet<ID>(_canvas.SelectedConstraints);
        var visible = VisibleArea;

        float top = visible.Top;

        graphics.FillRectangle(background, new RectangleF(0, 0, Width, Height));

        foreach (var row in _rows)
        {
            // Rows that are out of sight, or hidden beneath the header, are skipped.
            if (row.Top + RowHeight < top + HeaderHeight || row.Top > visible.Bottom)
                continue;

            var stripe = new RectangleF(0, row.Top, Width, RowHeight);

            if (selected.Contains(row.Id))
                graphics.FillRectangle(SystemColors.Highlight.WithA(0.18f), stripe);

            using (var separator = new Pen(interior.WithA(0.06f)))
                graphics.DrawLine(separator, 0, row.Top + RowHeight - 0.5f, Width, row.Top + RowHeight - 0.5f);

            foreach (var column in Columns)
            {
                int index = (int)column;

                var text = interior;

                if (column is SketchConstraintColumn.Status or SketchConstraintColumn.Error)
                    text = row.Redundant ? SketchPainter.MarkerRedundantColour : row.NotMet ? OpenColor.Red7 : interior;

                // A column with a field is drawn by its field; any other column is drawn as text clipped to its cell.
                var field = row.Fields[index];

                if (field is null)
                {
                    var area = CellFrame(row, column).AdjustSides(-Pad, 0);

                    // The clip is the cell frame itself, while the text frame is inset by Pad, so
                    // text that overflows is cut at the cell's edge rather than at the padding.
                    graphics.SetClip(CellFrame(row, column));
                    // The first column is drawn at full strength and the rest faded to 0.75.
                    graphics.DrawTextInFrame(TextFont, text.WithA(index == 0 ? 1f : 0.75f), row.Texts[index],
                        area, TextAlignment.Left);
                    graphics.ResetClip();
                }
                else
                {
                    if (field.HasFocus)
                    {
                        using (var focus = new Pen(interior.WithA(0.3f)))
                            graphics.DrawRectangle(focus, CellFrame(row, column).AdjustSides(-1.5f, -1.5f));
                    }

                    field.Background = background;
                    field.Draw(context, row.Editable && column == SketchConstraintColumn.Target
                        ? text
                        : text.WithA(0.75f), null, null);
                }
            }
        }

        // Painted last, and on its own opaque band, so the rows cannot show through it.
        graphics.FillRectangle(background, new RectangleF(0, top, Width, HeaderHeight));

        using (var separator = new Pen(interior.WithA(0.15f)))
            graphics.DrawLine(separator, 0, top + HeaderHeight - 0.5f, Width, top + HeaderHeight - 0.5f);

        foreach (var column in Columns)
        {
            int index = (int)column;
            string text = SketchConstraintRows.Headers[index].ToUpperInvariant();

            if (_sortColumn == column)
                text += _sortDescending ? " ↓" : " ↑";

            var area = new RectangleF(_left[index] + Pad, top, _width[index] - 2 * Pad, HeaderHeight);

            graphics.DrawTextInFrame(HeaderFont, interior.WithA(0.5f), text, area,
                IsNumeric(column) ? TextAlignment.Right : TextAlignment.Left);
        }
    }
}
