/*
 * Shows and edits one skin property in a popup card: where its value comes from (its own value or
 * another property it inherits from), the value itself as a colour, number or dash pattern, and
 * the modifiers applied to an inherited colour or number. Rebuild lays out a list of rows top to
 * bottom, and drawing, hit testing, tooltips and clicks all read the regions stored on those rows.
 * Sliders made for number and modifier rows are registered as responders and unregistered by the
 * next Rebuild. Mouse presses, drags and clicks reach the card through CardResponder, which asks
 * HitTest for the row and part under the point and passes single clicks to Activate. Value edits
 * go through Edit, changes to the binding's shape through Restructure, and the dash pattern is
 * kept in _cells and _period until WriteDash stores it as lengths.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.Extensions;
using Grasshopper2.Types.Colour;
using Grasshopper2.UI.Flex;
using Grasshopper2.UI.Tooltip;
using Context = Grasshopper2.Eto.Drawing.Context;
using CornerRadii = Grasshopper2.Eto.Drawing.CornerRadii;
using Cmd = Grasshopper2.Eto.Forms.Cmd;

namespace Grasshopper2.UI.Skinning;

/// <summary>
/// Rows are stacked with an 8 unit margin and a 32 unit step, labels on the left and content
/// between x 88 and x 340.
/// </summary>
internal sealed class PropertyCard : Card
{
    /// <summary>
    /// Space left between neighbouring dash cells, so a cell's fill box is one unit narrower than
    /// its span.
    /// </summary>
    const float CellGap = 1;
    /// <summary>
    /// Corner radius of each dash cell's background and of the stop handle's body.
    /// </summary>
    const float CellRadius = 3;
    /// <summary>
    /// Width of the stop handle, which StopBox centres on the boundary after the last pattern cell.
    /// </summary>
    const float StopWidth = 6;
    /// <summary>
    /// Width of the light line down the middle of the stop handle, which is rounded with half this
    /// as its radius.
    /// </summary>
    const float StopCore = 2;

    readonly PropertyId _id;
    /// <summary>
    /// Decides which value row Rebuild adds: colour, number or dash.
    /// </summary>
    readonly PropertyType _type;
    /// <summary>
    /// The source menu filters these by mode, family, role and variant.
    /// </summary>
    readonly PropertyId[] _candidates;        // sources that read same as this property
    /// <summary>
    /// Handles mouse input for the card; its region boundary follows the card's bounds through
    /// Resized.
    /// </summary>
    readonly CardResponder _responder;

    /// <summary>
    /// Shown in the source row and as the first menu entry when the property is not inherited.
    /// </summary>
    const string SetLocal = "Direct Value";

    /// <summary>
    /// Hit testing takes the first matching row in this order, so an earlier row wins where regions
    /// overlap.
    /// </summary>
    readonly List<Row> _rows = [];                  // the controls, top to bottom

    /// <summary>
    /// Working dash state: twelve cells, of which the first _period belong to the pattern. Rebuild
    /// reloads it from the resolved dash lengths; cell clicks and stop drags change it before
    /// WriteDash stores it.
    /// </summary>
    DashCells.Cell[] _cells = new DashCells.Cell[12];
    /// <summary>
    /// Pattern length in cells; dragging keeps it between 1 and 12, and a click on a later cell
    /// raises it to reach that cell.
    /// </summary>
    int _period = 12;

    #region construction

    /// <summary>
    /// Rebuild runs last because it reads _type and needs the card's other members in place; it
    /// also sizes and invalidates the card, so rows exist before the first draw.
    /// </summary>
    PropertyCard(SkinEditorCanvas canvas, PropertyId id)
        : base(canvas)
    {
        _id = id;
        _type = SkinProperties.KindOf(id);
        _candidates = Definition.CandidateSources(id);
        _responder = new CardResponder(this);
        RegisterIResponsive(_responder);
        // Drawing and dwell tooltips come through events on the card, while presses, drags and
        // clicks go through the responder.
        Draw += OnDraw;
        MouseDwell += DwellHandler;
        Rebuild();
    }

    /// <summary>
    /// May be null; IsInherited treats a null binding as not inherited.
    /// </summary>
    Binding? Binding => Definition[_id];
    bool IsInherited => Binding?.IsInherited == true;

    /// <summary>
    /// Builds a new card and hands it to the base Show with the property's title and the screen
    /// box.
    /// </summary>
    public static void Show(SkinEditorCanvas canvas, PropertyId id, RectangleF screenBox)
        => Show(new PropertyCard(canvas, id), SkinPropertyText.Title(id), screenBox);

    /// <summary>
    /// The first row starts 8 down and each row adds 32, of which the last 8 is a gap; with three
    /// rows the height is 16 + 96 - 8 = 104, leaving 8 below the last row.
    /// </summary>
    protected override Size PreferredSize
        => new(CardWidth, (int)Math.Ceiling(16 + _rows.Count * 32f - 8));

    /// <summary>
    /// Keeps the responder's region equal to the card's bounds whenever the card is resized.
    /// </summary>
    protected override void Resized(RectangleF bounds)
        => _responder.RegionBoundary = bounds;

    #endregion

    #region rows

    /// <summary>
    /// The rows are the source row, one value row for the property's type, and, for an inherited
    /// colour or number, one row per modifier followed by an add row.
    /// </summary>
    protected override void Rebuild()
    {
        //  A rebuild makes new sliders, so the ones it replaces must leave the responders first.

        foreach (Row old in _rows)
        {
            if (old.Slider is not null)
                UnregisterIResponsive(old.Slider);
        }
        _rows.Clear();

        _rows.Add(new() { Kind = RowKind.Source, Label = "From" });

        switch (_type)
        {
            case PropertyType.Colour:
                _rows.Add(new() { Kind = RowKind.Colour, Label = "Colour" });
                break;
            case PropertyType.Number:
                _rows.Add(new() { Kind = RowKind.Number, Label = "Number" });
                break;
            case PropertyType.Dash:
                _rows.Add(new() { Kind = RowKind.Dash, Label = "Pattern" });
                // Cells and period are reloaded from the pattern as it currently resolves, so an
                // inherited pattern shows its source's cells; the period comes back through the
                // out argument.
                _cells = DashCells.FromLengths(Definition.Resolve(_id).Dash, out _period);
                break;
        }

        Binding? binding = Binding;
        // A dash pattern never gets modifier rows, even when inherited, and a property holding its
        // own value gets neither modifier rows nor the add row.
        if (binding is { IsInherited: true } && _type != PropertyType.Dash)
        {
            // Each modifier row keeps its index into the binding's modifier array, which drawing,
            // hit testing and edits later use to find the modifier again.
            for (int i = 0; i < binding.Modifiers.Length; i++)
                _rows.Add(new()
                {
                    Kind = RowKind.Modifier,
                    Label = ModifierUi.Name(binding.Modifiers[i]),
                    ModifierIndex = i,
                });

            _rows.Add(new() { Kind = RowKind.AddModifier, Label = "Add modifier…" });
        }

        // Labels sit left of x 88, so every row's content region starts there.
        float y = 8;
        const float labelWidth = 88;
        foreach (Row row in _rows)
        {
            //  A modifier row gives up a little of its width for its cross.

            const float contentRight = 340;
            // A modifier row's content ends at 318, leaving its 18 wide cross box at 322 to 340.
            float contentEnd = row.Kind == RowKind.Modifier ? contentRight - 22 : contentRight;

            row.Region = new(labelWidth, y, contentEnd - labelWidth, 24);
            // Every row gets a Remove box, but only modifier rows draw it or hit test it.
            row.Remove = new(contentEnd + 4, y, 18, 24);

            //  A modifier that carries a colour operand shows it as a swatch at the start of its row.

            RectangleF amountBox = row.Region;
            // Modifier rows exist only for an inherited binding, so binding is not null here.
            if (row.Kind == RowKind.Modifier
                && ModifierUi.HasOperand(binding!.Modifiers[row.ModifierIndex]))
            {
                row.Operand = new(amountBox.Left, amountBox.Top, 24, 24);
                // The slider starts 2 units after the 24 wide swatch: on a modifier region from 88
                // to 318, the swatch spans 88 to 112 and the slider 114 to 318.
                amountBox = new(row.Operand.Right + 2, amountBox.Top, amountBox.Right - row.Operand.Right - 2, amountBox.Height);
            }

            // A number gets a slider only when the property holds its own value; an inherited
            // number shows its chain instead.
            if (row.Kind == RowKind.Number && !IsInherited)
            {
                (double min, double max) = NumberRange(_id);

                // Grid sizes and grid periods use whole-number sliders; every other number shows
                // one decimal.
                bool isPeriod = SkinPropertyText.IsGridPeriod(_id);
                bool isGrid = isPeriod
                    || SkinProperties.Role(_id) is PropertyId.GridWidth or PropertyId.GridHeight;

                row.Slider = CreateSlider(
                    amountBox,
                    Definition.Resolve(_id).Number,
                    min,
                    max,
                    decimals: isGrid ? 0 : 1,
                    format: "{0}");

                if (isPeriod)
                {
                    // The period slider offers two presets, at -1 and 0, labelled Weak and Strong.
                    row.Slider.AddPreset(-1, "Weak");
                    row.Slider.AddPreset(0, "Strong");
                }
            }
            else if (row.Kind == RowKind.Modifier
                     && ModifierUi.HasAmount(binding!.Modifiers[row.ModifierIndex]))
            {
                // A modifier that takes an amount gets a slider whose range, decimals and format
                // come from ModifierUi.
                Modifier modifier = binding.Modifiers[row.ModifierIndex];
                (double min, double max) = ModifierUi.Range(modifier);
                row.Slider = CreateSlider(
                    amountBox,
                    ModifierUi.Amount(modifier),
                    min,
                    max,
                    decimals: ModifierUi.Decimals(modifier),
                    format: ModifierUi.SliderFormat(modifier));
            }

            if (row.Slider is not null)
            {
                // Each handler captures its own row, so a change reports back to the row whose
                // slider moved.
                Row current = row;
                row.Slider.SliderValueChanged += (_, _) => SliderChanged(current);
                // These registrations are the ones the next Rebuild removes before clearing the
                // list.
                RegisterIResponsive(row.Slider);
            }

            y += 32;
        }

        // Resizing happens after the rows are laid out, so PreferredSize sees the new row count.
        Resize();
        Invalidate();
    }

    /// <summary>
    /// The average of the slider's values is taken as the single number to write back.
    /// </summary>
    void SliderChanged(Row row)
    {
        double value = (double)row.Slider!.Values.Average;

        if (row.Kind == RowKind.Number)
        {
            // A number row sets the property's value through Edit.
            Edit(() => Definition.Set(_id, value));
        }
        else if (IsInherited && row.ModifierIndex < Binding!.Modifiers.Length)
        {
            // A modifier slider swaps its modifier for a copy with the new amount; the index check
            // skips a row whose index is past the current modifier array.
            Edit(() => ReplaceModifier(
                row.ModifierIndex,
                ModifierUi.WithAmount(Binding.Modifiers[row.ModifierIndex], value)));
        }
    }

    #endregion

    #region drawing

    /// <summary>
    /// Each row paints its label at x 8, a region fill, its content and finally its slider, if it
    /// has one.
    /// </summary>
    void OnDraw(object? sender, ControlDrawEventArgs e)
    {
        Graphics graphics = e.Graphics.Control;
        graphics.AntiAlias = true;
        Color text = SystemColors.ControlText;
        // Sliders draw into this flex context, while text and fills use the Eto graphics directly.
        Context flex = Context.CreateFromControl(e.Graphics);

        foreach (Row row in _rows)
        {
            //  Modifier rows are skipped while the card is stale.

            if (Stale && row.Kind == RowKind.Modifier)
                continue;

            float mid = row.Region.MiddleY;

            // The add row is drawn as link-coloured text at the region's left, with no label and
            // no fill.
            if (row.Kind == RowKind.AddModifier)
            {
                graphics.DrawAnchoredText(LabelFont, Link, row.Label,
                                          TextAnchor.CentreLeft, new(row.Region.Left, mid));
                continue;
            }

            graphics.DrawAnchoredText(LabelFont, text, row.Label,
                                      TextAnchor.CentreLeft, new(8, mid));

            //  The dash row draws its own cells instead of a region fill.

            if (row.Kind != RowKind.Dash)
                FillRegion(graphics, row.Region, RegionFill);

            switch (row.Kind)
            {
                case RowKind.Source:
                    // An inherited property names its source; otherwise the row reads Direct
                    // Value.
                    string source = IsInherited ? SkinPropertyText.Title(Binding!.Source) : SetLocal;
                    graphics.DrawAnchoredText(LabelFont, text, source,
                                              TextAnchor.CentreLeft, new(row.Region.Left + 8, mid));
                    // A dimmed arrow at the right end marks the row as opening a menu.
                    graphics.DrawAnchoredText(LabelFont, text.WithA(0.6f), "▾",
                                              TextAnchor.CentreRight, new(row.Region.Right - 8, mid));
                    break;

                case RowKind.Colour:
                    // An inherited colour shows its chain of swatches; a direct one shows a single
                    // swatch of its resolved colour.
                    if (IsInherited)
                        DrawColourChain(graphics, row);
                    else
                        DrawSwatch(graphics, row.Region, Definition.Resolve(_id).ToEto(), false);
                    break;

                case RowKind.Number:
                    // A direct number draws nothing here; its slider, drawn at the end of the
                    // loop, covers the region.
                    if (IsInherited)
                        DrawNumberChain(graphics, row);
                    break;

                case RowKind.Dash:
                    DrawDashCells(graphics, row);
                    break;

                case RowKind.Modifier:
                    // The operand swatch and note come first, then the cross in the Remove box at
                    // half opacity.
                    DrawModifierExtras(graphics, row, Binding!.Modifiers[row.ModifierIndex]);

                    graphics.DrawAnchoredText(LabelFont, text.WithA(0.5f), "×",
                                              TextAnchor.CentreMiddle,
                                              new(row.Remove.MiddleX, mid));
                    break;
            }

            // Sliders draw last, over the region fill.
            row.Slider?.Draw(flex);
        }
    }

    //  A modifier with a colour operand shows it as a swatch; one that copies a hue says so beside it.

    void DrawModifierExtras(Graphics g, Row row, Modifier modifier)
    {
        if (!ModifierUi.HasOperand(modifier))
            return;

        ColourOperand operand = ModifierUi.Operand(modifier);
        // The operand is resolved against the definition before drawing, so an operand that refers
        // to another property shows that property's current colour.
        DrawSwatch(g, row.Operand, operand.Resolve(Definition.Resolve).ToEto(), operand.IsReference);

        // Only CopyHue adds a note, placed 8 units right of the operand swatch.
        if (modifier is Modifier.CopyHue)
        {
            Color note = SystemColors.ControlText.WithA(0.7f);
            g.DrawAnchoredText(LabelFont, note, "takes its hue from this colour",
                               TextAnchor.CentreLeft, new(row.Operand.Right + 8, row.Region.MiddleY));
        }
    }

    #endregion

    #region the dash row

    //  The pattern is drawn as twelve cells along the row, one per wire width. Each cell has two halves, so ink can cover a whole cell or either half of it.

    float CellSpan(Row row) => row.Region.Width / 12f;

    //  The stop marks the end of the pattern, centred on the boundary after the last cell.

    RectangleF StopBox(Row row)
        => new(
            row.Region.Left + _period * CellSpan(row) - StopWidth / 2,
            row.Region.Top,
            StopWidth,
            row.Region.Height);

    /// <summary>
    /// A square centred in its cell span, as wide as the span minus the gap and no taller than the
    /// row: a 252 wide, 24 high row gives 21 per cell and a 20 by 20 box inset half a unit on each
    /// side and 2 from the top.
    /// </summary>
    RectangleF FillBox(Row row, int index)
    {
        float span = CellSpan(row);
        float size = Math.Min(span - CellGap, row.Region.Height);
        return new(
            row.Region.Left + index * span + (span - size) / 2,
            row.Region.Top + (row.Region.Height - size) / 2,
            size,
            size);
    }

    //  A half cell covers one side of its box. An end with no ink beside it is fully rounded; an end that meets ink in the neighbouring cell keeps only a small radius.

    void InkShape(Row row, int index,
                  bool inkBefore, bool inkAfter, out RectangleF box, out CornerRadii radii)
    {
        RectangleF fill = FillBox(row, index);
        // Half the fill height, the radius that makes an end fully round.
        float round = fill.Height / 2;

        bool squareStart, squareEnd, right;
        float half;
        switch (_cells[index])
        {
            // A left half always rounds its inner end fully, and its outer end only when no ink
            // comes before it; a right half mirrors this with the ink after.
            case DashCells.Cell.Left:
                half = fill.Width / 2;
                squareStart = !inkBefore;
                squareEnd = true;
                right = false;
                break;
            case DashCells.Cell.Right:
                half = fill.Width / 2;
                squareStart = true;
                squareEnd = !inkAfter;
                right = true;
                break;
            default:
                half = fill.Width;
                squareStart = !inkBefore;
                squareEnd = !inkAfter;
                right = false;
                break;
        }

        float start = squareStart ? round : 3;
        float end = squareEnd ? round : 3;

        //  The box is never narrower than its two end radii together.

        half = Math.Min(fill.Width, Math.Max(half, start + end));

        // For a 20 by 20 fill, a left half with no ink before has radii 10 and 10, so it widens
        // from 10 to 20 and draws as a circle; with ink before, the radii are 3 and 10 and it
        // widens to 13. A right half is anchored to the fill's right edge.
        box = new(right ? fill.Right - half : fill.Left, fill.Top, half, fill.Height);
        radii = new(start, start, end, end);
    }

    /// <summary>
    /// Builds an ink map with two halves per pattern cell so each drawn cell can tell whether ink
    /// touches it on either side, wrapping around because the pattern repeats.
    /// </summary>
    void DrawDashCells(Graphics g, Row row)
    {
        // The left half of cell i is at 2i and the right half at 2i + 1.
        bool[] ink = new bool[2 * _period];
        for (int i = 0; i < _period; i++)
        {
            ink[2 * i] = _cells[i] is DashCells.Cell.Full or DashCells.Cell.Left;
            ink[2 * i + 1] = _cells[i] is DashCells.Cell.Full or DashCells.Cell.Right;
        }

        // All twelve cells are drawn, not just the pattern's, so cells past the end show dimmed
        // and stay clickable.
        for (int i = 0; i < 12; i++)
        {
            bool past = i >= _period;
            float alpha = past ? 0.30f : 1;

            //  Every cell draws its background, so an empty cell can still be clicked; cells past the pattern are dimmed.

            using (GraphicsPath tile = FillBox(row, i).ToRoundedRectangle(CellRadius))
                g.FillPath(CellFill.WithA(CellFill.A * alpha), tile);

            if (_cells[i] == DashCells.Cell.Empty)
                continue;

            // Neighbours wrap modulo the ink length: with a period of 4, cell 0 looks back at
            // entry 7 (the right half of cell 3) and cell 3 looks forward at entry 0. Cells past
            // the pattern ignore neighbours, so their ends are fully rounded.
            bool inkBefore = !past && ink[(2 * i - 1 + ink.Length) % ink.Length];
            bool inkAfter = !past && ink[(2 * i + 2) % ink.Length];

            InkShape(row, i, inkBefore, inkAfter, out RectangleF box, out CornerRadii radii);
            using GraphicsPath path = box.ToRoundedRectangle(radii);
            // Past the pattern both the background and the ink keep 30 percent of their own alpha.
            g.FillPath(Ink.WithA(Ink.A * alpha), path);
        }

        // The stop is drawn after the cells so it sits over the boundary it marks.
        DrawStop(g, row);

        if (IsInherited)
        {
            //  An inherited pattern is outlined with a dashed line.

            using Pen marked = new(Accent.WithA(0.6f), 1) { DashStyle = DashStyles.Dash };
            using IGraphicsPath outline = GraphicsPath.GetRoundRect(
                new(
                    row.Region.Left - 2.5f,
                    row.Region.Top + 0.5f,
                    _period * CellSpan(row) + 5,
                    row.Region.Height - 1),
                4);
            // The outline spans only the pattern's cells plus 2.5 units on each side, so it grows
            // and shrinks with the period.
            g.DrawPath(marked, outline);
        }
    }

    //  The handle at the end of the pattern, drawn with a light core line so that it can be found and dragged.

    void DrawStop(Graphics g, Row row)
    {
        // The body is a darkened accent; the core line is a lightened accent inset 2 units from
        // top and bottom.
        RectangleF box = StopBox(row);
        FillRound(g, box, Accent.Darken(0.45f), CellRadius);

        const float inset = 2;
        RectangleF line = new(box.MiddleX - StopCore / 2, box.Top + inset,
                              StopCore, box.Height - 2 * inset);
        FillRound(g, line, Accent.Lighten(0.6f), StopCore / 2);
    }

    /// <summary>
    /// Used for both the stop's body and its core line.
    /// </summary>
    static void FillRound(Graphics g, RectangleF box, Color colour, float radius)
    {
        using IGraphicsPath path = GraphicsPath.GetRoundRect(box, radius);
        g.FillPath(colour, path);
    }

    /// <summary>
    /// Maps a point to a cell by its x offset over the cell span, for example 50 units in at 21 per
    /// cell gives cell 2; points outside the row, and any result outside 0 to 11, give -1.
    /// </summary>
    int CellAt(Row row, PointF point)
    {
        if (!row.Region.Contains(point))
            return -1;

        int cell = (int)Math.Floor((point.X - row.Region.Left) / CellSpan(row));
        return cell is < 0 or >= 12 ? -1 : cell;
    }

    void ToggleCell(Row row, PointF point)
    {
        // A click that misses every cell changes nothing.
        int cell = CellAt(row, point);
        if (cell < 0)
            return;

        //  A cell up to the period is part of the pattern, and one past it extends the pattern to there; in either case the clicked cell takes its next state.

        if (cell >= _period)
            _period = cell + 1;

        // With a period of 4, a click on cell 7 first raises the period to 8 and then moves cell 7
        // to its next state; Normalise runs over the new period before the pattern is written
        // through Edit.
        _cells[cell] = DashCells.Next(_cells, _period, cell);
        DashCells.Normalise(_cells, _period);
        Edit(WriteDash);
    }

    //  Dragging the stop rounds to the nearest cell boundary, between one and twelve wire widths.

    void DragStop(Row row, PointF point)
    {
        // Rounding makes the stop snap to the nearer boundary: at 21 per cell, 94 units in gives
        // 4.48 and a period of 4, while 95 gives 4.52 and a period of 5.
        int period = (int)Math.Round((point.X - row.Region.Left) / CellSpan(row));
        period = Math.Max(1, Math.Min(12, period));
        // Moves that stay on the same boundary write nothing, so each boundary crossed makes one
        // edit.
        if (period == _period)
            return;

        _period = period;
        DashCells.Normalise(_cells, _period);
        Edit(WriteDash);
    }

    /// <summary>
    /// Converts the cells within the period back to lengths and sets them on the definition.
    /// </summary>
    void WriteDash() => Definition.Set(_id, DashCells.ToLengths(_cells, _period));

    #endregion

    #region inheritance rows

    //  One swatch per step of the chain: the source first, the property itself last, as it currently resolves.

    void DrawColourChain(Graphics g, Row row)
    {
        // Layout is redone on each draw so the boxes match the current chain; PropertyAt reads the
        // boxes stored here.
        LayoutChain(row);
        for (int i = 0; i < row.Chain.Count; i++)
        {
            (RectangleF box, PropertyId id) = row.Chain[i];
            // Only the last swatch, the property itself, gets the flag set.
            DrawSwatch(g, box, Definition.Resolve(id).ToEto(), i == row.Chain.Count - 1);
        }
    }

    void DrawNumberChain(Graphics g, Row row)
    {
        LayoutChain(row);
        for (int i = 0; i < row.Chain.Count; i++)
        {
            (RectangleF box, PropertyId id) = row.Chain[i];
            bool current = i == row.Chain.Count - 1;
            // The property's own step is filled with Ink and earlier steps with FaintInk; each
            // shows that step's resolved number as text.
            FillRegion(g, box, current ? Ink : FaintInk);
            g.DrawAnchoredText(ValueFont, InkText, SkinPropertyText.NumberLabel(id, Definition.Resolve(id).Number),
                               TextAnchor.CentreMiddle, new(box.MiddleX, box.MiddleY));
        }
    }

    void LayoutChain(Row row)
    {
        row.Chain.Clear();
        PropertyId[] ladder = Chain();
        RectangleF region = row.Region;
        // Boxes share the region equally with 2 unit gaps: a 252 wide region and a chain of three
        // give boxes (252 - 4) / 3, about 82.67 wide; a chain of one fills the region.
        float width = (region.Width - 2 * (ladder.Length - 1)) / ladder.Length;
        float x = region.Left;
        foreach (PropertyId id in ladder)
        {
            row.Chain.Add((new(x, region.Top, width, region.Height), id));
            x += width + 2;
        }
    }

    #endregion

    #region tooltips

    /// <summary>
    /// The dash row's tooltip comes first; otherwise a tooltip appears only over something that
    /// names a property.
    /// </summary>
    void DwellHandler(object? sender, MouseDwellEventArgs e)
    {
        if (ShowDashTooltip(e.ControlPoint))
            return;

        PropertyId id = PropertyAt(e.ControlPoint);
        if (id == PropertyId.None)
            return;

        Frame.Show(null, SkinPropertyText.Title(id), SkinPropertyText.Description(id));
    }

    //  The dash row describes the stop or the cell under the point.

    bool ShowDashTooltip(PointF point)
    {
        // The first dash row that answers ends the search. The stop is checked before the cells
        // because its box overlaps the cells at the boundary it marks.
        foreach (Row row in _rows)
        {
            if (row.Kind != RowKind.Dash)
                continue;

            if (StopBox(row).Contains(point))
            {
                // A period of one reads in the singular.
                string length = _period == 1 ? "one wire width" : $"{_period} wire widths";
                Frame.Show(
                    null,
                    "Pattern Length",
                    $"The pattern is {length} long, and repeats along the wire.",
                    new LazyStrings("Drag to lengthen or shorten it.", null));
                return true;
            }

            int cell = CellAt(row, point);
            if (cell < 0)
                continue;

            string name = $"Dash Unit {cell + 1}";

            //  A cell past the end of the pattern is not drawn; clicking it stretches the pattern to reach it.

            if (cell >= _period)
            {
                // The verb is worked out as if the pattern already reached this cell, which is the
                // period ToggleCell would set before moving the cell on.
                string act = DashCells.Verb(DashCells.Next(_cells, cell + 1, cell));
                Frame.Show(
                    null,
                    name,
                    "This unit lies past the end of the pattern, so nothing of it is drawn.",
                    new LazyStrings($"Click to stretch the pattern to {cell + 1} wire widths and {act}.", null));
                return true;
            }

            // A cell inside the pattern is titled with its position out of the period, such as
            // Dash Unit 3 of 8.
            Frame.Show(
                null,
                $"{name} of {_period}",
                DashCells.Describe(_cells[cell]),
                new LazyStrings($"Click to {DashCells.Verb(DashCells.Next(_cells, _period, cell))}.", null));
            return true;
        }

        return false;
    }

    //  The property under a point: a chain swatch, or a modifier's operand when it refers to another property. Modifier rows are skipped while the card is stale.

    PropertyId PropertyAt(PointF point)
    {
        foreach (Row row in _rows)
        {
            if (Stale && row.Kind == RowKind.Modifier)
                continue;

            // Only rows laid out as a chain while drawing have boxes here; every other row has an
            // empty list.
            foreach ((RectangleF box, PropertyId id) in row.Chain)
            {
                if (box.Contains(point))
                    return id;
            }

            // Only an operand that refers to another property yields a property; a constant
            // operand gives no tooltip.
            if (row.Kind == RowKind.Modifier && row.Operand.Contains(point)
                && Binding!.Modifiers[row.ModifierIndex] is var modifier
                && ModifierUi.Operand(modifier) is { IsReference: true } operand)
            {
                return operand.Property;
            }
        }

        return PropertyId.None;
    }

    /// <summary>
    /// The order ChainOf gives is reversed and the property itself appended, so the property is
    /// always last.
    /// </summary>
    PropertyId[] Chain()
    {
        List<PropertyId> ladder = [.. Definition.ChainOf(_id)];
        ladder.Reverse();
        ladder.Add(_id);
        return ladder.ToArray();
    }

    #endregion

    #region clicking

    /// <summary>
    /// Layout and state for one row, filled by Rebuild, except Chain, which drawing fills.
    /// </summary>
    sealed class Row
    {
        public RowKind Kind;
        public string Label = "";
        /// <summary>
        /// Region is the content area right of the label; Remove is the cross box beyond it.
        /// </summary>
        public RectangleF Region, Remove;

        //  The swatch of a modifier's colour operand.

        public RectangleF Operand;
        /// <summary>
        /// Stays -1 on rows that are not modifier rows.
        /// </summary>
        public int ModifierIndex = -1;
        public Grasshopper2.UI.Slider.Slider? Slider;

        //  Chain swatches, left to right.

        public List<(RectangleF Box, PropertyId Id)> Chain = [];
    }

    enum RowKind { Source, Colour, Number, Dash, Modifier, AddModifier }

    /// <summary>
    /// The part of a row that a point falls on, as reported by HitTest.
    /// </summary>
    enum Part
    {
        None,
        Region,   //  the whole of a colour, or of the source
        Operand,  //  a modifier's second colour
        Remove,   //  the cross at the end of a modifier row
        Cell,     //  a dash cell
        Stop      //  the pattern length, which is dragged
    }

    /// <summary>
    /// A primary press on the stop captures the mouse so later moves drag the pattern length;
    /// single clicks on any part go to Activate.
    /// </summary>
    sealed class CardResponder : Responses, IResponsive
    {
        readonly PropertyCard _card;
        /// <summary>
        /// The dash row whose stop is being dragged, set from a capturing press until the matching
        /// release.
        /// </summary>
        Row? _dragging;

        public CardResponder(PropertyCard card)
            : base(CoordinateSystem.Control)
        {
            _card = card;
            // Points over no part of any row fall outside the responder's region.
            RegionFilter = point => _card.HitTest(point, out _) != Part.None;
        }

        public Responses Responder => this;

        public override Response MouseDown(ResponseMouseArgs e)
        {
            Part part = _card.HitTest(e.ControlLocation, out Row? row);
            if (row is null)
                return Response.Ignored;

            // A press on any part is handled, but only a primary press on the stop starts a drag.
            if (part == Part.Stop && e.Buttons == MouseButtons.Primary)
            {
                _dragging = row;
                return Response.Capture;
            }

            return Response.Handled;
        }

        public override Response MouseDrag(ResponseMouseArgs e)
        {
            // Drags are ignored unless a press on the stop captured the mouse.
            if (_dragging is null)
                return Response.Ignored;

            _card.DragStop(_dragging, e.ControlLocation);
            return Response.Handled;
        }

        public override Response MouseUp(ResponseMouseArgs e)
        {
            if (_dragging is null)
                return Response.Ignored;

            // Clearing the row ends the drag before the capture is released.
            _dragging = null;
            return Response.Release;
        }

        public override Response MouseSingleClick(ResponseMouseArgs e)
        {
            Part part = _card.HitTest(e.ControlLocation, out Row? row);
            if (row is null)
                return Response.Ignored;

            // A click on the stop also reaches Activate, which does nothing for it.
            _card.Activate(row, part, e.ControlLocation);
            return Response.Handled;
        }
    }

    /// <summary>
    /// Returns the first row, top to bottom, with a part under the point; stale modifier rows are
    /// skipped, as in drawing.
    /// </summary>
    Part HitTest(PointF point, out Row? row)
    {
        foreach (Row candidate in _rows)
        {
            Part part = Part.None;

            if (Stale && candidate.Kind == RowKind.Modifier)
                continue;

            switch (candidate.Kind)
            {
                case RowKind.AddModifier:
                    // Only the first 120 units of the add row respond, not its whole region.
                    if (new RectangleF(candidate.Region.Left, candidate.Region.Top, 120, candidate.Region.Height).Contains(point))
                        part = Part.Region;
                    break;

                case RowKind.Source:
                    if (candidate.Region.Contains(point))
                        part = Part.Region;
                    break;

                case RowKind.Colour:
                    // An inherited colour row takes no clicks; its swatches only give tooltips.
                    if (!IsInherited && candidate.Region.Contains(point))
                        part = Part.Region;
                    break;

                case RowKind.Dash:
                    // The stop is tested before the cells, so a point on the boundary it covers
                    // drags rather than toggles.
                    if (StopBox(candidate).Contains(point))
                        part = Part.Stop;
                    else if (CellAt(candidate, point) >= 0)
                        part = Part.Cell;
                    break;

                case RowKind.Modifier:
                    // The modifier row's body, where any slider sits, is not a part; only the
                    // cross and the operand swatch answer.
                    if (candidate.Remove.Contains(point))
                        part = Part.Remove;
                    else if (ModifierUi.HasOperand(Binding!.Modifiers[candidate.ModifierIndex])
                             && candidate.Operand.Contains(point))
                        part = Part.Operand;
                    break;
            }

            if (part != Part.None)
            {
                row = candidate;
                return part;
            }
        }

        row = null;
        return Part.None;
    }

    /// <summary>
    /// Removing a modifier goes through Restructure, while a picked colour is set from the picker's
    /// callback.
    /// </summary>
    void Activate(Row row, Part part, PointF point)
    {
        switch (row.Kind)
        {
            case RowKind.Dash:
                if (part == Part.Cell)
                    ToggleCell(row, point);
                break;

            case RowKind.Source:
                // Menus open under the row's left edge.
                BuildSourceMenu().Show(this, new PointF(row.Region.Left, row.Region.Bottom));
                break;

            case RowKind.AddModifier:
                AddModifierMenu().Show(this, new PointF(row.Region.Left, row.Region.Bottom));
                break;

            case RowKind.Colour:
                PickColour(Definition.Resolve(_id).Colour, row.Region, colour => Definition.Set(_id, colour));
                break;

            case RowKind.Modifier:
                if (part == Part.Remove)
                {
                    Restructure(() => RemoveModifier(row.ModifierIndex));
                }
                else if (part == Part.Operand)
                {
                    // The index is captured and the modifier is read again from the binding when
                    // the picker returns; the picked colour always becomes a constant operand,
                    // replacing any reference.
                    int index = row.ModifierIndex;
                    Colour current = ModifierUi.Operand(Binding!.Modifiers[index])
                                               .Resolve(Definition.Resolve);
                    PickColour(current, row.Operand,
                               replacement => ReplaceModifier(
                                   index,
                                   ModifierUi.WithOperand(
                                       Binding!.Modifiers[index],
                                       ColourOperand.Constant(replacement))));
                }

                break;
        }
    }

    protected override bool IsInactive(PointF point)
    {
        //  Anything that answers a click, and every slider, keeps the card active.

        if (HitTest(point, out _) != Part.None)
            return false;

        // Sliders are not hit-test parts, so their bounds are checked separately.
        foreach (Row row in _rows)
        {
            if (row.Slider is not null && row.Slider.Bounds.Contains(point))
                return false;
        }

        return true;
    }

    #endregion

    #region menus

    /// <summary>
    /// A null source stands for Direct Value.
    /// </summary>
    void ChooseSource(PropertyId? source)
    {
        if (source is null)
        {
            //  Freezing gives the property its own value, as it currently resolves.

            Restructure(() => Definition.Freeze(_id));
            return;
        }

        //  Modifiers already on the binding are carried over to the new source.

        Modifier[] carried = IsInherited ? Binding!.Modifiers : Array.Empty<Modifier>();
        // A property that held its own value starts its new binding with no modifiers.
        Restructure(() => Definition.Inherit(_id, source.Value, carried));
    }

    /// <summary>
    /// Lists Direct Value first, then candidates close to this property, then every candidate of
    /// the same mode by family, and last the other mode's families in one sub-menu.
    /// </summary>
    ContextMenu BuildSourceMenu()
    {
        ContextMenu menu = new();
        menu.Items.Add(Cmd.CreateCheck(
            SetLocal,
            "Give this property its own value instead of inheriting one.",
            !IsInherited,
            (_, _) => ChooseSource(null)));

        PropertyId mode = SkinProperties.Mode(_id);

        // Close candidates share mode and family with this property and also its role or its
        // variant.
        PropertyId[] same = _candidates.Where(c =>
            SkinProperties.Mode(c) == mode
            && SkinProperties.Family(c) == SkinProperties.Family(_id)
            && (SkinProperties.Role(c) == SkinProperties.Role(_id)
                || SkinProperties.Variant(c) == SkinProperties.Variant(_id))).ToArray();

        if (same.Length > 0)
        {
            menu.Items.AddSeparator();
            foreach (PropertyId candidate in same)
                menu.Items.Add(SourceItem(candidate, SkinPropertyText.Title(candidate)));
        }

        menu.Items.AddSeparator();
        AddFamilyMenus(menu.Items, mode);

        // The other mode is Dim when this property is Lit, and Lit otherwise.
        PropertyId other = mode == PropertyId.Lit ? PropertyId.Dim : PropertyId.Lit;
        SubMenuItem otherMode = new() { Text = other == PropertyId.Dim ? "Dark mode" : "Light mode" };
        AddFamilyMenus(otherMode.Items, other);
        // The sub-menu is added only when some family in the other mode has a candidate.
        if (otherMode.Items.Count > 0)
            menu.Items.Add(otherMode);

        return menu;
    }

    /// <summary>
    /// Adds one sub-menu per family, in the fixed order below, holding the candidates of the given
    /// mode; a family with none is left out.
    /// </summary>
    void AddFamilyMenus(MenuItemCollection items, PropertyId mode)
    {
        PropertyId[] families =
        {
            PropertyId.Shade, PropertyId.Grips, PropertyId.Wires, PropertyId.Shape,
            PropertyId.Messaging, PropertyId.Canvas, PropertyId.Icons
        };

        foreach (PropertyId family in families)
        {
            PropertyId[] candidates = _candidates.Where(c =>
                SkinProperties.Mode(c) == mode && SkinProperties.Family(c) == family).ToArray();

            if (candidates.Length == 0)
                continue;

            // The family's title is taken from its first candidate.
            SubMenuItem menu = new() { Text = SkinPropertyText.FamilyTitle(candidates[0]) };

            //  These families are grouped by role into sub-menus; a role with a single untitled variant is listed directly.

            if (family is PropertyId.Shade or PropertyId.Grips or PropertyId.Wires or PropertyId.Icons)
            {
                // The role title is the grouping key and also names the group's sub-menu.
                foreach (var group in candidates.GroupBy(SkinPropertyText.RoleTitle))
                {
                    PropertyId[] role = group.ToArray();
                    if (role.Length == 1 && string.IsNullOrEmpty(SkinPropertyText.VariantTitle(role[0])))
                    {
                        menu.Items.Add(SourceItem(role[0], SkinPropertyText.Title(role[0])));
                        continue;
                    }

                    SubMenuItem sub = new() { Text = group.Key };
                    foreach (PropertyId candidate in role)
                        sub.Items.Add(SourceItem(candidate, SkinPropertyText.VariantTitle(candidate)));
                    menu.Items.Add(sub);
                }

                items.Add(menu);
                continue;
            }

            // Families outside the grouped set list their candidates directly, with full titles.
            foreach (PropertyId candidate in candidates)
                menu.Items.Add(SourceItem(candidate, SkinPropertyText.Title(candidate)));
            items.Add(menu);
        }
    }

    Command SourceItem(PropertyId candidate, string text)
    {
        // An entry is checked when it is the current source of an inherited binding.
        bool current = IsInherited && Binding!.Source == candidate;
        return Cmd.CreateCheck(
            text,
            SkinPropertyText.Description(candidate),
            current,
            (_, _) => ChooseSource(candidate));
    }

    ContextMenu AddModifierMenu()
    {
        ContextMenu menu = new();
        // Colour properties get the colour list and every other type the number list.
        string[] names = _type == PropertyType.Colour
            ? ModifierUi.ColourModifiers
            : ModifierUi.NumberModifiers;

        foreach (string name in names)
        {
            // Each modifier is created when the menu is built, and that same instance is added if
            // its entry is chosen.
            Modifier modifier = ModifierUi.Create(name);
            menu.Items.Add(Cmd.Create(
                ModifierUi.Name(modifier),
                null, handler: (_, _) => Restructure(() => AddModifier(modifier))));
        }

        return menu;
    }

    /// <summary>
    /// Appends to a copy of the modifiers and re-inherits from the same source; a property holding
    /// its own value is left alone.
    /// </summary>
    void AddModifier(Modifier modifier)
    {
        if (!IsInherited)
            return;

        List<Modifier> modifiers = new(Binding!.Modifiers) { modifier };
        Definition.Inherit(_id, Binding!.Source, modifiers.ToArray());
    }

    /// <summary>
    /// RemoveAt on the copy throws if the row's index is past the current list.
    /// </summary>
    void RemoveModifier(int index)
    {
        if (!IsInherited)
            return;

        List<Modifier> modifiers = new(Binding!.Modifiers);
        modifiers.RemoveAt(index);
        Definition.Inherit(_id, Binding!.Source, modifiers.ToArray());
    }

    /// <summary>
    /// A null replacement leaves the binding as it is.
    /// </summary>
    void ReplaceModifier(int index, Modifier modifier)
    {
        if (!IsInherited || modifier is null)
            return;

        // ToArray makes a new array, so the binding's own array is not changed in place before
        // Inherit.
        Modifier[] modifiers = Binding!.Modifiers.ToArray();
        modifiers[index] = modifier;
        Definition.Inherit(_id, Binding!.Source, modifiers);
    }

    #endregion

    #region ranges

    //  Slider limits for a number property, by its role.

    static (double Min, double Max) NumberRange(PropertyId id)
        => SkinProperties.Role(id) switch
        {
            PropertyId.Corners => (0, 12),
            PropertyId.Thickness => (0, 10),
            PropertyId.Bar => (0, 10),
            PropertyId.Radius => (0, 10),
            PropertyId.Width => (0.5, 10),
            PropertyId.InnerWidth => (0, 8),
            PropertyId.GridColumns => (-1, 10),
            PropertyId.GridRows => (-1, 10),
            PropertyId.GridWidth or PropertyId.GridHeight => (10, 200),
            _ => (0, 20)
        };

    #endregion
}
