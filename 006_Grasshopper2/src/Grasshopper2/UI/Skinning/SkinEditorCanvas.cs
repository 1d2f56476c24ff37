#nullable enable

using Grasshopper2.Diagnostics;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.UI.Canvas;
using Grasshopper2.UI.Flex;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI.Primitives;
using Grasshopper2.UI.Tooltip;
using Eto.Drawing;
using Eto.Forms;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Grasshopper2.UI.Skinning;

/// <summary>
/// The visual editor for a <see cref="SkinDefinition"/>: every capsule in the specimen gallery,
/// shown live, next to the editing widgets that tune it. It is a <see cref="FlexControl"/>, so it
/// zooms, pans and scrolls like any other sheet, and the specimens simply live on its content.
/// The widgets live in the control's <see cref="CoordinateSystem.Control"/> space, where they stay
/// put while the content behind them pans and zooms; each one just reaches for the specimen it tunes.
/// <para>
/// The <b>Widgets</b> floating button (top right) shows or hides the widget layer.
/// </para>
/// </summary>
public sealed class SkinEditorCanvas : FlexControl
{
    private readonly SkinSpecimens _specimens;
    private readonly List<SkinWidget> _widgets = new List<SkinWidget>();
    private readonly Dictionary<string, IIcon> _icons = new Dictionary<string, IIcon>();
    private readonly WidgetResponder _responder;
    private SkinDefinition _definition;
    private PropertyId _mode = PropertyId.Lit;
    private Skin? _skin;
    private Dictionary<PropertyId, SkinValue>? _values;
    private SkinWidget? _hover;
    private bool _showWidgets = true;

    /// <summary>Specimens sit this far inside the control's <see cref="CoordinateSystem.Content"/> origin.</summary>
    private const float OriginInset = 50;

    /// <summary>Clear space kept to the right of, and below, the specimens -- drawn in the widget layer.</summary>
    private const float WidgetMargin = 70;

    /// <summary>Pixel gap left between widgets that share a row.</summary>
    private const float Gap = 1;

    private static readonly Font ChipFont = StandardFonts.Sans(FontSize.Small, FontStyle.Bold);

    public SkinEditorCanvas(SkinDefinition definition)
    {
        _definition = definition ?? new SkinDefinition();
        _specimens = SkinSpecimens.Create();

        AllowPan = true;
        AllowZoom = true;
        MinimumZoom = 0.5f;
        MaximumZoom = 5.0f;
        ResizeBehaviour = ContentResizeBehaviour.RetainCentre;

        _responder = new WidgetResponder(this);
        RegisterIResponsive(_responder);

        // Region: Canvas

        FloatingButtons.Add(FloatingPosition.TopRight, "Widgets",
            "Show or hide the property widgets.",
            OpenColor.Cyan1, AbstractIcon.FromName("StatusPreview"),
            ToggleWidgets);

        MouseDwellDelay = TimeSpan.FromMilliseconds(300);

        Draw += DrawHandler;
        MouseDwell += DwellHandler;
        MouseLeave += (_, __) => Hover = null;
        Load += (_, __) => FrameSpecimens();
    }

    /// <summary>The skin being edited. Assigning a new one discards the rest.</summary>
    public SkinDefinition Definition
    {
        get => _definition;
        set
        {
            _definition = value ?? throw new ArgumentNullException(nameof(value));
            Refresh();
        }
    }

    /// <summary>
    /// Which side's properties the widgets edit, and which side the specimens show;
    /// <see cref="PropertyId.Lit"/> by default. The preview follows, so the editor reads as one
    /// sheet with two faces, which is also how the skin itself works.
    /// </summary>
    public PropertyId Mode
    {
        get => _mode;
        set
        {
            // Only Lit and Dim are accepted, because every property id is built as mode | family |
            // role | variant and needs exactly one mode bit.
            if (value != PropertyId.Lit && value != PropertyId.Dim)
                throw new ArgumentException("Mode must be Lit or Dim.", nameof(value));
            // Setting the same mode again does nothing, so the cached skin and values are not
            // thrown away for no reason.
            if (_mode == value) return;

            _mode = value;
            Refresh();
        }
    }

    /// <summary>Whether the widget layer is drawn at all.</summary>
    public bool ShowWidgets
    {
        get => _showWidgets;
        set
        {
            if (_showWidgets == value) return;

            _showWidgets = value;
            // Hover is dropped as the layer toggles. Otherwise a ring and inheritance trail could
            // be drawn for a widget that is no longer laid out.
            Hover = null;
            Invalidate();
        }
    }

    private SkinWidget? Hover
    {
        get => _hover;
        set
        {
            // Comparing references means a rebuilt widget with the same id still counts as a
            // change and triggers a redraw.
            if (ReferenceEquals(_hover, value)) return;

            _hover = value;
            Invalidate();
        }
    }

    /// <summary>
    /// Raised whenever a widget has edited the skin, after this sheet has been refreshed.
    /// </summary>
    public event EventHandler? DefinitionEdited;

    internal void NotifyEdited()
    {
        // Refresh runs before the event fires, so handlers that read CompiledSkin or the values
        // already see the edit.
        Refresh();
        DefinitionEdited?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Re-resolve the definition and redraw, recomputing the layout.
    /// </summary>
    public void Refresh()
    {
        // Both caches are dropped together. A widget's value and the drawn specimen therefore
        // always come from the same definition and mode.
        _skin = null;
        _values = null;
        Invalidate();
    }

    internal Skin CompiledSkin
    {
        get
        {
            // Full size and both fades: this is what the author is tuning, and a LOD glance in
            // the middle of it would only confuse them.
            return _skin ??= _definition.ToSkin(_mode).WithFades(Fades.Full);
        }
    }

    private Dictionary<PropertyId, SkinValue> CurrentValues
    {
        get { return _values ??= _definition.Evaluate(_mode); }
    }

    // Region: Layout

    private void FrameSpecimens()
    {
        Projection = new Projection(new PointF(OriginInset, OriginInset), 1.0f);
    }

    /// <summary>
    /// Roughly the size that fits every specimen and its widgets at 100%, for hosts that would
    /// rather open at a fitting size than at the default.
    /// </summary>
    public Size PreferredSize
    {
        get
        {
            RectangleF bounds = _specimens.Bounds;
            return new Size(
                (int) Math.Ceiling(OriginInset + bounds.Right + WidgetMargin),
                (int) Math.Ceiling(OriginInset + bounds.Bottom + WidgetMargin));
        }
    }

    // Region: Drawing

    private Response ToggleWidgets(FloatingButton button, MouseEventArgs e)
    {
        ShowWidgets = !ShowWidgets;
        return Response.Handled;
    }

    /// <summary>
    /// Any exception is logged rather than thrown. A bad definition then leaves a partly drawn
    /// sheet and does not bring down the paint loop.
    /// </summary>
    private void DrawHandler(object? sender, ControlDrawEventArgs e)
    {
        try
        {
            Skin skin = CompiledSkin;
            ControlGraphics c = e.Graphics;

            // The specimens are the control's content: they pan, zoom and scroll with the sheet.
            skin.Canvas.DrawCanvas(c.Content, Projection, VisibleFrame, 1f, 1f);

            // Layout runs on every draw, before wires and capsules read their geometry, because
            // the shape's thickness and corners can change with any edit.
            _specimens.Layout(skin.Shape);

            DrawWires(c.Content, skin);
            DrawCapsules(c.Content, c.ContentContext, skin);

            // The responder's region is the whole control and is reset on every draw, so it tracks
            // resizes. Its RegionFilter then narrows it to widget boxes.
            _responder.RegionBoundary = new RectangleF(0, 0, Width, Height);

            if (_showWidgets)
                DrawWidgets(c.Control, skin);
            else
                _widgets.Clear();
        }
        catch (Exception exception)
        {
            Logger.Add(exception, $"{nameof(SkinEditorCanvas)}.{nameof(DrawHandler)}()");
        }
    }

    private void DrawWires(Graphics graphics, Skin skin)
    {
        foreach (var wire in _specimens.Wires)
        {
            WireSkin wireSkin = skin.Wires[wire.Kind];
            WireShape shape = wire.Shape;

            // Selected wires glow first, so the body draws over it.
            if (wire.IsFullySelected)
            {
                // The glow pen is four pixels wider than the outer stroke, so two pixels of glow
                // show on each side of the body drawn over it.
                using var glow = new Pen(wireSkin.SelectedGlow, wireSkin.Outer.Width + 4);
                shape.Draw(graphics, glow);
            }

            Color source = wire.SourceSelected ? wireSkin.Selected : wireSkin.Normal;
            Color target = wire.TargetSelected ? wireSkin.Selected : wireSkin.Normal;

            using (Pen body = WirePen(source, target, shape))
            {
                wireSkin.Outer.AssignToPen(body);
                shape.Draw(graphics, body);
            }

            if (wireSkin.Inner is { } inner)
            {
                using Pen core = WirePen(source.Contrast(0.8f), target.Contrast(0.8f), shape);
                inner.AssignToPen(core);
                shape.Draw(graphics, core);
            }
        }
    }

    private static Pen WirePen(Color source, Color target, WireShape shape)
    {
        // A solid pen is used when both ends share a colour. A gradient is built only where the
        // selection differs between the two ends.
        return source.Equals(target)
            ? new Pen(source, 1.0f)
            : new Pen(new LinearGradientBrush(source, target, shape.Source, shape.Target), 1.0f);
    }

    private void DrawCapsules(Graphics graphics, Context context, Skin skin)
    {
        Font font = skin.Shape.FontWord;
        context.IconPalette = skin.Icons.Palette;
        context.IconFilter = skin.Icons.ColourFilter;

        foreach (var specimen in _specimens.Specimens)
        {
            Shade shade = skin.Shades[specimen.Kind];

            specimen.Capsule.Draw(graphics, Parts.TypicalBackground, shade, skin);

            // Stand-ins show their icon, in its own palette. Held back while the widgets are shown,
            // so the apex widget is not drawn over an icon.
            if (!_showWidgets && specimen.IconName is { } iconName && Icon(iconName) is { } icon)
            {
                RectangleF apex = specimen.Capsule.Slab.Apex;
                // The icon box is 24 by 24 and centred on the apex, 12 pixels each way from its
                // middle.
                var box = new RectangleF(apex.MiddleX - 12, apex.MiddleY - 12, 24, 24);
                icon.Draw(new IconContext(context, box, shade.Apex));
            }

            // Input names read to the right of their locations, output names to the left of theirs.
            for (int i = 0; i < specimen.Inputs.Length; i++)
            {
                PointF where = specimen.InputLocation(i);
                graphics.DrawAnchoredText(font, shade.Text, specimen.Inputs[i], TextAnchor.CentreLeft,
                    new PointF(where.X + 5, where.Y));
            }

            for (int i = 0; i < specimen.Outputs.Length; i++)
            {
                PointF where = specimen.OutputLocation(i);
                graphics.DrawAnchoredText(font, shade.Text, specimen.Outputs[i], TextAnchor.CentreRight,
                    new PointF(where.X - 5, where.Y));
            }

            specimen.Capsule.Draw(graphics, Parts.TypicalForeground, shade, skin);
        }
    }

    private IIcon? Icon(string name)
    {
        // The result of AbstractIcon.FromName is cached per name, including a null one, so a
        // failed lookup is not repeated on every draw.
        if (!_icons.TryGetValue(name, out IIcon? icon))
        {
            icon = AbstractIcon.FromName(name);
            _icons[name] = icon;
        }

        return icon;
    }

    private void DrawWidgets(Graphics graphics, Skin skin)
    {
        BuildWidgets(graphics, skin);

        // Lay out first (drags read these boxes), then cast every shadow, then paint every knob, so
        // no widget ever sits under another widget's shadow.
        foreach (SkinWidget widget in _widgets)
        {
            // Widgets anchored to content follow the specimen as it pans and zooms, so their
            // anchor is mapped into Control space on every draw; the others take their offset from
            // the control's top-left corner, which stays put.
            PointF centre = widget.Centre(widget.IsAnchoredToContent ? Map(widget.Anchor, CoordinateSystem.Content, CoordinateSystem.Control) : PointF.Empty);
            widget.Box = new RectangleF(centre.X - 0.5f * widget.Width, centre.Y - 8,
                widget.Width, 16);
        }

        foreach (SkinWidget widget in _widgets)
            WidgetShadow.Draw(graphics, widget.Box);

        foreach (SkinWidget widget in _widgets)
            DrawWidget(graphics, widget);

        if (_hover is { } hover && Find(hover.Id) is { } focused)
        {
            // The inheritance trail, from this widget down the chain of properties it inherits from.
            if (focused.IsInherited) DrawChain(graphics, focused);

            // A ring around the hovered widget.
            DrawRing(graphics, focused.Box, OpenColor.Blue4, 2);
        }
    }

    /// <summary>
    /// Trace the trail to this widget's source, one arrow per hop: <paramref name="from"/> is the
    /// widget being hovered (inherited), and each arrow walks on to the property it inherits from,
    /// stopping at the first one with no widget on this canvas (<see cref="SkinDefinition.ChainOf"/>).
    /// </summary>
    private void DrawChain(Graphics graphics, SkinWidget from)
    {
        var chain = new List<RectangleF> { from.Box };

        // The trail stops at the first property that has no widget here, so an arrow is never
        // drawn to a box that does not exist.
        foreach (PropertyId id in _definition.ChainOf(from.Id))
        {
            SkinWidget? widget = Find(id);
            if (widget is null) break;

            chain.Add(widget.Box);
        }

        InheritanceArrows.Draw(graphics, chain);
    }

    private SkinWidget? Find(PropertyId id)
    {
        // None is never matched, even though no widget is built with that id.
        if (id == PropertyId.None) return null;

        foreach (SkinWidget widget in _widgets)
            if (widget.Id == id) return widget;

        return null;
    }

    internal SkinWidget? HitTest(PointF controlPoint)
    {
        // Hidden widgets are never hit. This also keeps the responder's RegionFilter false, so pan
        // and zoom reach the sheet.
        if (!_showWidgets) return null;

        // The list is walked backwards so that where boxes overlap, the widget painted last, and
        // so on top, wins the hit.
        for (int i = _widgets.Count - 1; i >= 0; i--)
        {
            if (_widgets[i].Box.Contains(controlPoint)) return _widgets[i];
        }

        return null;
    }

    private void BuildWidgets(Graphics graphics, Skin skin)
    {
        _widgets.Clear();
        PropertyId mode = _mode;
        float gap = skin.Shape.Thickness;
        Dictionary<PropertyId, SkinValue> values = CurrentValues;

        SkinWidget W(SkinWidget widget)
        {
            // A missing value leaves the default SkinValue, whose Kind decides below whether the
            // chip gets a label, a dash or neither.
            values.TryGetValue(widget.Id, out SkinValue value);
            widget.Value = value;
            widget.IsInherited = _definition[widget.Id]?.IsInherited ?? false;

            if (widget.Value.Kind == PropertyType.Number)
            {
                widget.Label = SkinPropertyText.NumberLabel(widget.Id, widget.Value.Number);
                // A number chip is sized to its label plus 4 pixels of padding each side, but
                // never narrower than 16.
                widget.Width = Math.Max(16, graphics.MeasureString(ChipFont, widget.Label).Width + 8);
            }
            else if (widget.Value.Kind == PropertyType.Dash)
            {
                // A null dash becomes an empty array, which DrawDashSample draws as a plain line.
                widget.Dash = widget.Value.Dash ?? Array.Empty<float>();
                widget.Width = 32;
            }

            _widgets.Add(widget);
            return widget;
        }

        void Place(PropertyId id, PointF anchor, float dx, float dy)
        {
            if (SkinProperties.IsValid(id))
                W(new SkinWidget(id, anchor, new SizeF(dx, dy)));
        }

        // A row of widgets side by side: centred on the anchor, or running from start in the
        // given direction.
        void StackRow(IList<PropertyId> ids, PointF anchor, float dy, float? start = null, int direction = 1)
        {
            var row = new List<SkinWidget>();
            foreach (PropertyId id in ids)
            {
                if (SkinProperties.IsValid(id))
                    row.Add(W(new SkinWidget(id, anchor, SizeF.Empty)));
            }

            // Starting at -Gap means n widgets add only n-1 gaps. Widths 20 and 30 give 20 + 1 +
            // 30 = 51.
            float width = -Gap;
            foreach (SkinWidget widget in row)
                width += widget.Width + Gap;

            // With no start the row is centred on the anchor, beginning half its width to the
            // left. With a start it runs from that offset in direction, so -1 builds leftwards.
            float x = start ?? -0.5f * width;
            int step = start.HasValue ? direction : 1;
            foreach (SkinWidget widget in row)
            {
                // Each offset is the widget's centre, so half its width is added (or subtracted,
                // when step is -1) to the running edge.
                widget.Offset = new SizeF(x + step * 0.5f * widget.Width, dy);
                x += step * (widget.Width + Gap);
            }
        }

        // The shape specimen carries the shape's own properties and the messaging colours; every
        // other capsule its shade, and its grips where it has any.
        foreach (SkinSpecimens.Specimen specimen in _specimens.Specimens)
        {
            PropertyId variant = specimen.Variant;
            RectangleF bounds = specimen.Capsule.Bounds;
            var topCentre = new PointF(bounds.MiddleX, bounds.Top);

            if (specimen.IsShapeSpecimen)
            {
                Place(Id(PropertyId.Shape, PropertyId.Corners), new PointF(bounds.Left, bounds.Top), 0, 0);
                Place(Id(PropertyId.Shape, PropertyId.Bar), new PointF(bounds.Right, bounds.Top), 0, 0);
                // The thickness chip sits half a thickness above the bottom edge, level with the
                // middle of the bottom stroke.
                Place(Id(PropertyId.Shape, PropertyId.Thickness), new PointF(bounds.Right, bounds.Bottom - 0.5f * gap), 0, 0);

                RectangleF apex = specimen.Capsule.Slab.Apex;
                var centre = new PointF(apex.MiddleX, apex.MiddleY);
                // The three messaging chips sit in a row on the apex centre, 17 pixels apart.
                Place(Id(PropertyId.Messaging, PropertyId.Info), centre, -17, 0);
                Place(Id(PropertyId.Messaging, PropertyId.Warning), centre, 0, 0);
                Place(Id(PropertyId.Messaging, PropertyId.Error), centre, 17, 0);
            }
            else
            {
                // ---- Shade: stacked down the right (Edge, Slab), the apex and the left (Text). ----
                RectangleF apex = specimen.Capsule.Slab.Apex;
                Place(Id(PropertyId.Shade, PropertyId.Edge, variant), new PointF(bounds.Right, bounds.Top), 0, 0);
                Place(Id(PropertyId.Shade, PropertyId.Slab, variant), new PointF(bounds.Right, bounds.Bottom - 0.5f * gap), 0, 0);
                Place(Id(PropertyId.Shade, PropertyId.Apex, variant), new PointF(apex.MiddleX, apex.MiddleY), 0, 0);
                Place(Id(PropertyId.Shade, PropertyId.Text, variant), new PointF(bounds.Left, bounds.Bottom), 0, 0);
                if (SkinProperties.HasOverlay(variant))
                    Place(Id(PropertyId.Shade, PropertyId.Overlay, variant), topCentre, 0, 0);

                // ---- Grips: only on the specimen whose variant matches its grip kind. ----
                PropertyId matching = SkinMapping.ToVariant(specimen.GripKind);
                // Grips are placed only when the specimen's variant matches its grip kind and a
                // free grip spot is found. Other specimens of the same grip kind add no widgets.
                if (variant == matching
                    && _specimens.TryFindFreeGrip(specimen, out PointF anchor, out bool atLeft))
                {
                    int direction = atLeft ? -1 : 1;
                    StackRow(new[]
                    {
                        Id(PropertyId.Grips, PropertyId.Inner, matching),
                        Id(PropertyId.Grips, PropertyId.Outer, matching),
                        Id(PropertyId.Grips, PropertyId.Radius, matching)
                    }, anchor, 0, direction * 6f, direction);
                }
            }
        }

        // ---- Wires: each specimen wire gets a row with its colour, widths, dash and (for the
        // ---- two-weight styles) core.
        //
        // A widget goes in at most once (placed): when two wires ask for the same property,
        // whichever row comes first claims it.
        {
            var placed = new HashSet<PropertyId>();
            var rows = new List<(SkinSpecimens.Wire Wire, List<PropertyId> Ids)>();

            foreach (SkinSpecimens.Wire wire in _specimens.Wires)
            {
                PropertyId variant = SkinMapping.ToVariant(wire.Kind);
                PropertyId group = SkinMapping.ToVariant(WiresSkin.GroupOf(wire.Kind));

                var ids = new List<PropertyId>();
                if (wire.IsFullySelected)
                {
                    // A fully selected wire offers the selected colour of its group and the glow.
                    // A half-selected one offers no colour, and an unselected one offers the
                    // normal colour.
                    ids.Add(Id(PropertyId.Wires, PropertyId.Colour, group | PropertyId.Selected));
                    ids.Add(Id(PropertyId.Wires, PropertyId.Glow, PropertyId.None));
                }
                else if (!wire.IsHalfSelected) ids.Add(Id(PropertyId.Wires, PropertyId.Colour, group));

                ids.Add(Id(PropertyId.Wires, PropertyId.Width, variant));

                if (SkinProperties.HasDash(variant))
                    ids.Add(Id(PropertyId.Wires, PropertyId.Dash, variant));

                if (SkinProperties.HasCore(variant))
                {
                    ids.Add(Id(PropertyId.Wires, PropertyId.InnerWidth, variant));
                    ids.Add(Id(PropertyId.Wires, PropertyId.CoreDash, variant));
                }

                // Ids that are invalid or already claimed drop out here. placed.Add has a side
                // effect, so the earlier row keeps the property and any later wire asking for it
                // gets no second widget.
                ids.RemoveAll(id => !SkinProperties.IsValid(id) || !placed.Add(id));
                rows.Add((wire, ids));
            }

            // Then every row is topped up, at its front, with its group's colours and the glow,
            // wherever no earlier row has claimed them.
            foreach (var (wire, ids) in rows)
            {
                PropertyId group = SkinMapping.ToVariant(WiresSkin.GroupOf(wire.Kind));
                PropertyId[] block =
                {
                    Id(PropertyId.Wires, PropertyId.Colour, group),
                    Id(PropertyId.Wires, PropertyId.Colour, group | PropertyId.Selected),
                    Id(PropertyId.Wires, PropertyId.Glow, PropertyId.None)
                };

                // at only moves forward past ids that were actually inserted. Block entries
                // therefore keep their order at the front of the row, ahead of the wire's own ids.
                int at = 0;
                foreach (PropertyId id in block)
                {
                    if (SkinProperties.IsValid(id) && placed.Add(id))
                        ids.Insert(at++, id);
                }
            }

            // Each row sits on the wire's midpoint: side by side where the wire runs steeply,
            // stacked one above the other where it runs flat.
            foreach (var (wire, ids) in rows)
            {
                WireShape shape = wire.Shape;
                PointF mid = shape.Project(new PointF(
                    0.5f * (shape.Source.X + shape.Target.X),
                    0.5f * (shape.Source.Y + shape.Target.Y)));

                PointF near = shape.Project(new PointF(
                    0.45f * shape.Source.X + 0.55f * shape.Target.X,
                    0.45f * shape.Source.Y + 0.55f * shape.Target.Y));
                PointF far = shape.Project(new PointF(
                    0.55f * shape.Source.X + 0.45f * shape.Target.X,
                    0.55f * shape.Source.Y + 0.45f * shape.Target.Y));

                // far and near are projected a tenth of the span apart around the midpoint. The
                // larger of their vertical and horizontal spread tells whether the wire runs
                // steeply or flat at its middle.
                if (Math.Abs(far.Y - near.Y) > Math.Abs(far.X - near.X))
                {
                    StackRow(ids, mid, 0, start: null);
                }
                else
                {
                    for (int i = 0; i < ids.Count; i++)
                        W(new SkinWidget(ids[i], mid, new SizeF(0, (i - 0.5f * (ids.Count - 1)) * 17)));
                }
            }
        }

        // ---- Canvas: the sheet behind them all. ----
        float top = 16;
        foreach (PropertyId id in new[]
        {
            PropertyId.Paper, PropertyId.Background, PropertyId.Edge,
            PropertyId.GridThick, PropertyId.GridThin,
            PropertyId.GridColumns, PropertyId.GridRows,
            PropertyId.GridWidth, PropertyId.GridHeight
        })
        {
            SkinWidget widget = W(new SkinWidget(Id(PropertyId.Canvas, id), PointF.Empty));
            // The canvas chips run left to right along the top, 16 pixels down, with 14 pixels
            // between them. top holds the left edge of the next chip.
            widget.Offset = new SizeF(top + 0.5f * widget.Width, 16);
            top += widget.Width + 14;
        }

        // The icon palette follows the sheet's own properties, a little apart.
        SkinWidget icons = W(new SkinWidget(IconsWidgetId, PointF.Empty));
        icons.Swatches = new[]
        {
            skin.Icons.Palette.Input,
            skin.Icons.Palette.Output,
            skin.Icons.Palette.Analysis,
            skin.Icons.Palette.Symbolic
        };
        // The icon palette chip sits 10 pixels further along than the gap that usually separates
        // the canvas chips.
        icons.Offset = new SizeF(top + 10 + 0.5f * icons.Width, 16);

        // Every id combines the current mode, so all widgets built in one pass edit the same face.
        PropertyId Id(PropertyId family, PropertyId role, PropertyId variant = PropertyId.None) =>
            mode | family | role | variant;
    }

    /// <summary>
    /// The id of the widget that stands for the icon palette: the same kind of chip as any
    /// other property's, filled with the palette itself rather than one of its own colours.
    /// </summary>
    private PropertyId IconsWidgetId => _mode | PropertyId.Icons;

    /// <summary>
    /// The palette chip is recognised by having no role and the Icons family, the same shape as
    /// IconsWidgetId.
    /// </summary>
    private static bool IsIconsWidget(SkinWidget widget) =>
        widget is not null
        && SkinProperties.Role(widget.Id) == PropertyId.None
        && SkinProperties.Family(widget.Id) == PropertyId.Icons;

    /// <summary>
    /// Paint one widget: its fill (palette quadrants, a colour swatch, or a dark chip), its rings,
    /// and its label or dash sample.
    /// </summary>
    private static void DrawWidget(Graphics graphics, SkinWidget widget)
    {
        RectangleF box = widget.Box;
        // Only an unlabelled widget with a colour is drawn as a swatch. A number label always wins
        // over a colour fill.
        bool swatch = widget.Label is null && widget.Value.Colour is not null;

        if (widget.Swatches is { } quads)
        {
            DrawQuads(graphics, box, quads);
        }
        else if (swatch)
        {
            Color colour = widget.Value.ToEto();
            // A checker is drawn behind any colour that is not fully opaque, so its transparency
            // can be seen.
            if (colour.A < 0.999f) DrawChecker(graphics, box);
            FillRound(graphics, box, colour);
        }
        else
        {
            FillRound(graphics, box, Color.FromArgb(29, 29, 31));
        }

        // A crisp white ring, dashed for inherited values, and a half-transparent black outer
        // stroke that lifts it off whatever it sits over.
        using (var stroke = new Pen(Colors.White))
        {
            if (widget.IsInherited) stroke.DashStyle = DashStyles.Dash;
            // The white ring sits half a pixel inside the box and the dark stroke half a pixel
            // outside it, so the two strokes never overlap.
            using var ring = GraphicsPath.GetRoundRect(Grow(box, -0.5f), 2.5f);
            graphics.DrawPath(stroke, ring);
        }

        using (var shadow = new Pen(Colors.Black.WithA(0.45f)))
        {
            using var ring = GraphicsPath.GetRoundRect(Grow(box, 0.5f), 3.5f);
            graphics.DrawPath(shadow, ring);
        }

        if (widget.Label is { } label)
        {
            SizeF size = graphics.MeasureString(ChipFont, label);
            graphics.DrawText(ChipFont, Colors.White,
                new PointF(box.MiddleX - 0.5f * size.Width, box.MiddleY - 0.5f * size.Height), label);
        }
        else if (widget.Dash is { } dash)
        {
            DrawDashSample(graphics, new RectangleF(box.Left + 4, box.Top, box.Width - 8, box.Height),
                Colors.White, 2f, dash);
        }
    }

    /// <summary>A short horizontal stroke carrying <paramref name="dash"/> -- a wire's own dash
    /// pattern, or an empty array for a plain line.</summary>
    internal static void DrawDashSample(Graphics graphics, RectangleF box, Color colour, float width, float[] dash)
    {
        using (var pen = new Pen(colour, width))
        {
            pen.LineCap = PenLineCap.Round;
            if (dash is { Length: > 0 }) pen.DashStyle = new DashStyle(0, dash);
            graphics.DrawLine(pen, box.Left, box.MiddleY, box.Right, box.MiddleY);
        }
    }

    private static void DrawRing(Graphics graphics, RectangleF box, Color colour, float thickness)
    {
        using var pen = new Pen(colour, thickness);
        using var ring = GraphicsPath.GetRoundRect(Grow(box, 1.5f + 0.5f * thickness), 4.5f);
        graphics.DrawPath(pen, ring);
    }

    private static RectangleF Grow(RectangleF box, float amount) =>
        new(box.X - amount, box.Y - amount, box.Width + 2 * amount, box.Height + 2 * amount);

    /// <summary>A rounded rectangle, filled.</summary>
    private static void FillRound(Graphics graphics, RectangleF box, Color colour, float radius = 3)
    {
        using var path = GraphicsPath.GetRoundRect(box, radius);
        graphics.FillPath(colour, path);
    }

    /// <summary>Four colours in quadrants -- top-left, top-right, bottom-left, bottom-right.</summary>
    private static void DrawQuads(Graphics graphics, RectangleF box, Color[] colours)
    {
        var half = new SizeF(0.5f * box.Width, 0.5f * box.Height);
        using var clip = GraphicsPath.GetRoundRect(box, 3);
        graphics.SetClip(clip);
        graphics.FillRectangle(colours[0], new RectangleF(box.Left, box.Top, half.Width, half.Height));
        // The indices wrap with modulo, so fewer than four colours repeat around the quadrants. An
        // empty array still fails on the first index.
        graphics.FillRectangle(colours[1 % colours.Length], new RectangleF(box.Left + half.Width, box.Top, half.Width, half.Height));
        graphics.FillRectangle(colours[2 % colours.Length], new RectangleF(box.Left, box.Top + half.Height, half.Width, half.Height));
        graphics.FillRectangle(colours[3 % colours.Length], new RectangleF(box.Left + half.Width, box.Top + half.Height, half.Width, half.Height));
        // The clip is reset afterwards so later widgets are not confined to this rounded box.
        graphics.ResetClip();
    }

    /// <summary>A small checker square, to read a colour's alpha against.</summary>
    private static void DrawChecker(Graphics graphics, RectangleF box)
    {
        Color light = Color.FromArgb(242, 242, 242);
        Color dark = Color.FromArgb(189, 189, 189);
        // The dark squares are half the box height on a side and fill the top-left and
        // bottom-right cells, with the bottom-right one stretched to the box's full width.
        float size = 0.5f * box.Height;

        FillRound(graphics, box, light);
        graphics.FillRectangle(dark, new RectangleF(box.Left, box.Top, size, size));
        graphics.FillRectangle(dark, new RectangleF(box.Left + size, box.Top + size, box.Width - size, size));
    }

    // Region: Tooltips

    private void DwellHandler(object? sender, MouseDwellEventArgs e)
    {
        SkinWidget? widget = HitTest(e.ControlPoint);
        if (widget is null)
        {
            // Specimen tooltips appear only with the widget layer off. With it on, the space
            // between widgets gives no tooltip.
            if (!_showWidgets) ShowSpecimenTooltip(e.ContentPoint);
            return;
        }

        if (IsIconsWidget(widget))
        {
            // The icon palette is a set of colours plus a filter applied to them afterwards, so
            // its tooltip describes those rather than a single value.
            Modifier[]? filter = _definition.Resolve(widget.Id | PropertyId.Filter).Filter;
            string filterLine = filter is null || filter.Length == 0
                ? "No filter."
                : $"Filter: {SkinDefinitionText.WriteFilter(filter)}.";

            Frame.Show(null, "Icon Colours",
                "The colours icons are drawn with, and the filter applied to them afterwards.",
                new LazyStrings((LazyString)filterLine, null), false);
            return;
        }

        Binding? binding = _definition[widget.Id];

        var lines = new List<LazyStrings>();
        if (binding is null)
        {
            lines.Add(new LazyStrings((LazyString)$"Built-in default, {widget.Value}.", null));
        }
        else if (!binding.IsInherited)
        {
            lines.Add(new LazyStrings((LazyString)$"Set here to {binding.ToText()}.", null));
        }
        else
        {
            string from = SkinPropertyText.Title(binding.Source);
            // The source is tagged with its mode only when it lives in the other face, since a
            // property can inherit across light and dark.
            if (SkinProperties.Mode(binding.Source) != _mode)
                from += SkinProperties.Mode(binding.Source) == PropertyId.Lit ? " in light mode" : " in dark mode";

            lines.Add(new LazyStrings((LazyString)$"Inherits from {from}.", null));
            foreach (Modifier modifier in binding.Modifiers)
                lines.Add(new LazyStrings((LazyString)modifier.ToText(), null));
        }

        Frame.Show(null, SkinPropertyText.Title(widget.Id),
            SkinPropertyText.Description(widget.Id), lines.ToArray(), false);
    }

    /// <summary>
    /// With the widget layer off, hovering a capsule identifies the specimen instead, and hovering
    /// a wire identifies that too, including a note on its selection where it has one.
    /// </summary>
    private void ShowSpecimenTooltip(PointF contentPoint)
    {
        foreach (SkinSpecimens.Specimen specimen in _specimens.Specimens)
        {
            if (specimen.Capsule.Bounds.Contains(contentPoint))
            {
                Frame.Show(null, specimen.Title, specimen.Description, false);
                return;
            }
        }

        // The six-pixel tolerance is turned into content units. At zoom 2 it is 3 units, and the
        // 0.01 floor keeps a zero zoom from dividing by zero.
        float tolerance = 6 / Math.Max(0.01f, Projection.Zoom);
        foreach (SkinSpecimens.Wire wire in _specimens.Wires)
        {
            if (wire.Shape?.IsCoincident(contentPoint, tolerance) != true) continue;

            string? note = wire.SelectionNote;
            if (note is null)
                Frame.Show(null, wire.Title, wire.Description, false);
            else
                Frame.Show(null, wire.Title, wire.Description, new LazyStrings((LazyString)note, null), false);
            return;
        }
    }

    // Region: Interaction

    /// <summary>
    /// Mouse handling for the widget layer, which lives in the control's own coordinate space.
    /// Its region only covers the widgets, so everywhere else the default gestures (pan, zoom)
    /// still apply. Each widget is hit-tested by its box.
    /// </summary>
    private sealed class WidgetResponder : Responses, IResponsive
    {
        private readonly SkinEditorCanvas _canvas;

        public WidgetResponder(SkinEditorCanvas canvas) : base(CoordinateSystem.Control)
        {
            _canvas = canvas;
            RegionFilter = point => canvas.HitTest(point) is not null;
        }

        public Responses Responder => this;

        public override void MouseOver(ResponseMouseArgs e) => _canvas.Hover = _canvas.HitTest(e.ControlLocation);
        public override void MouseLeave() => _canvas.Hover = null;

        public override Response MouseDown(ResponseMouseArgs e)
        {
            // A press on a widget is claimed so no pan starts from it. A press anywhere else is
            // ignored and the default gestures handle it.
            return _canvas.HitTest(e.ControlLocation) is null ? Response.Ignored : Response.Handled;
        }

        public override Response MouseSingleClick(ResponseMouseArgs e)
        {
            SkinWidget? widget = _canvas.HitTest(e.ControlLocation);
            if (widget is null) return Response.Ignored;

            // The card is placed in screen space, so the widget's box (in Control space) is
            // carried across first.
            RectangleF screenBox = _canvas.Map(widget.Box, CoordinateSystem.Control, CoordinateSystem.Screen);

            if (IsIconsWidget(widget)) IconCard.Show(_canvas, screenBox);
            else PropertyCard.Show(_canvas, widget.Id, screenBox);
            return Response.Handled;
        }
    }
}
