/*
 * Runs the skin editor card for icon colours in one mode. Rebuild turns the current filter into an
 * ordered list of rows and works out each row's regions once. It also creates a slider for every
 * modifier that has an amount. OnDraw paints those rows, PropertyAt feeds the dwell tooltip, and
 * CardResponder sends clicks through HitTest to Activate. Every change goes through Definition:
 * swatches and presets write colour properties, and filter changes copy the resolved filter,
 * change the copy and store it with SetFilter. Drawing and hit testing trust the row geometry, so
 * while Stale is set they skip modifier and note rows, whose indices may no longer match the
 * filter.
 */
using System.Collections.Generic;
using System.Linq;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Eto.Forms;
using Grasshopper2.Extensions;
using Grasshopper2.UI.Flex;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI.Slider;
using Grasshopper2.UI.Tooltip;
using Rhino;

namespace Grasshopper2.UI.Skinning
{
    // The Icon Colours card: the icon palette's colour roles in four shades each, a preset picker,
    // a preview of sample icons and the colour filter applied to the icons afterwards.
    internal sealed class IconCard : Card
    {
        public const string Title = "Icon Colours";
        public const string Description =
            "The colours icons are drawn with, and the filter applied to them afterwards.";

        /// <summary>
        /// Height of the shade header row; the rows below it start 2 units lower, while every other
        /// row is 24 high with an 8 unit gap.
        /// </summary>
        private const float HeaderHeight = 16;
        private const float PreviewIconSize = 24;

        private static readonly Font HeaderFont = StandardFonts.Sans(FontSize.Small, FontStyle.None);

        // Shine first, down to Dark.
        private static readonly PropertyId[] ShadeOrder =
            { PropertyId.Shine, PropertyId.Light, PropertyId.None, PropertyId.Dark };

        // The icons drawn in the preview.
        private static readonly string[] PreviewIcons =
        {
            "ValueListObject", "NumberSliderObject", "ProtractorObject", "ImageSamplerObject",
            "QuickGraphObject", "FunctionEditorObject", "PresetPickerObject", "MaterialEditorObject",
        };

        /// <summary>
        /// The mode bits OR-ed into every property id this card reads or writes, fixed at
        /// construction from the canvas mode.
        /// </summary>
        private readonly PropertyId _mode;
        private readonly CardResponder _responder;
        /// <summary>
        /// Rebuilt from scratch by Rebuild; list order is both the drawing order and the order in
        /// which hit tests find a match.
        /// </summary>
        private readonly List<Row> _rows = new List<Row>();
        /// <summary>
        /// Whatever FromName returns is stored, null included, so each name is looked up only once.
        /// </summary>
        private readonly Dictionary<string, Grasshopper2.UI.Icon.IIcon> _icons =
            new Dictionary<string, Grasshopper2.UI.Icon.IIcon>();

        private IconCard(SkinEditorCanvas canvas, PropertyId mode)
            : base(canvas)
        {
            _mode = mode;
            _responder = new CardResponder(this);
            RegisterIResponsive(_responder);
            Draw += OnDraw;
            MouseDwell += DwellHandler;
            // Rebuild lays out the rows and sizes the card, so the card has geometry before Show
            // displays it.
            Rebuild();
        }

        /// <summary>
        /// The card edits whichever mode the canvas is showing when it opens.
        /// </summary>
        public static void Show(SkinEditorCanvas canvas, RectangleF screenBox)
            => Show(new IconCard(canvas, canvas.Mode), Title, screenBox);

        protected override Size PreferredSize
        {
            get
            {
                // The card is as tall as the bottom of its last row plus an 8 unit margin; with no
                // rows it falls back to 8 + 8 = 16. For example, a last row ending at 300.5 gives
                // Ceiling(308.5) = 309.
                var height = _rows.Count == 0 ? 8f : _rows[_rows.Count - 1].Region.Bottom;
                return new Size(CardWidth, (int)System.Math.Ceiling(height + 8f));
            }
        }

        /// <summary>
        /// Keeps the responder's active area in step with the card bounds.
        /// </summary>
        protected override void Resized(RectangleF bounds) { _responder.RegionBoundary = bounds; }

        private PropertyId FilterId => _mode | PropertyId.Icons | PropertyId.Filter;

        /// <summary>
        /// Null when nothing is bound to this mode's filter property.
        /// </summary>
        private Binding? FilterBinding => Definition[FilterId];

        /// <summary>
        /// True only when a binding exists and reports itself inherited; a missing binding counts
        /// as not inherited.
        /// </summary>
        private bool FilterInherited => FilterBinding is { IsInherited: true };

        /// <summary>
        /// This is the resolved filter, wherever it comes from, and an empty array stands in for
        /// none, so callers can index it without null checks.
        /// </summary>
        private Modifier[] Filter => Definition.Resolve(FilterId).Filter ?? System.Array.Empty<Modifier>();

        private void SetFilter(IEnumerable<Modifier> modifiers)
            => Definition.Set(FilterId, modifiers.ToArray());

        /// <summary>
        /// New modifiers always go to the end of the filter.
        /// </summary>
        private void AddModifier(Modifier modifier) => SetFilter(Filter.Concat(new[] { modifier }));

        private void RemoveModifier(int index)
        {
            var modifiers = Filter.ToList();
            // An index past the end leaves the list unchanged, but it is still stored.
            if (index < modifiers.Count) { modifiers.RemoveAt(index); }
            SetFilter(modifiers);
        }

        private void ReplaceModifier(int index, Modifier? modifier)
        {
            // Filter is copied, so the slot is overwritten in the copy before SetFilter stores
            // it; a null modifier or an index past the end leaves the filter untouched.
            var modifiers = Filter.ToArray();
            if (modifier == null || index >= modifiers.Length) { return; }
            modifiers[index] = modifier;
            SetFilter(modifiers);
        }

        protected override void Rebuild()
        {
            foreach (var row in _rows)
            {
                // Old sliders are unregistered before their rows are dropped, so only the sliders
                // of the new rows respond to input.
                if (row.Slider != null) { UnregisterIResponsive(row.Slider); }
            }
            _rows.Clear();

            _rows.Add(new Row { Kind = RowKind.Header });
            foreach (var role in SkinProperties.IconColourRoles)
            {
                _rows.Add(new Row { Kind = RowKind.Swatches, Label = role.ToString(), Role = role });
            }
            _rows.Add(new Row { Kind = RowKind.Presets, Label = "Palette" });
            _rows.Add(new Row { Kind = RowKind.Preview, Label = "Preview" });

            // Modifier rows below index into this snapshot, which is why drawing and hit testing
            // check the index against the filter as it is then.
            var modifiers = Filter;
            // The note row is added only while the filter is inherited.
            if (FilterInherited) { _rows.Add(new Row { Kind = RowKind.Note, Label = "Filter" }); }

            for (var index = 0; index < modifiers.Length; index++)
            {
                _rows.Add(new Row
                    { Kind = RowKind.Modifier, Label = ModifierUi.Name(modifiers[index]), ModifierIndex = index });
            }
            _rows.Add(new Row { Kind = RowKind.AddModifier, Label = "Add modifier…" });

            // Layout uses a fixed 88 unit label column. Rows are 340 wide, so Region is 252 wide.
            // Modifier rows lose 22 units for the remove box: their Region is 230 wide, and Remove
            // sits at x 322, 18 wide.
            var y = 8f;
            const float labelWidth = 88;
            foreach (var row in _rows)
            {
                var height = row.Kind == RowKind.Header ? HeaderHeight : 24f;
                float width = 340;
                if (row.Kind == RowKind.Modifier) { width -= 22; }
                row.Region = new RectangleF(labelWidth, y, width - labelWidth, height);
                row.Remove = new RectangleF(width + 4, y, 18, height);

                if (row.Kind == RowKind.Header || row.Kind == RowKind.Swatches)
                {
                    // Four cells share the width with 2 unit gaps. For example, (252 - 6) / 4 =
                    // 61.5, so the cells start at 88, 151.5, 215 and 278.5.
                    var cellWidth = (row.Region.Width - 2 * (ShadeOrder.Length - 1)) / ShadeOrder.Length;
                    var cx = row.Region.Left;
                    foreach (var shade in ShadeOrder)
                    {
                        // Header cells carry PropertyId.None; they exist only to centre the shade
                        // labels over the swatch columns.
                        var property = row.Kind == RowKind.Swatches
                            ? _mode | PropertyId.Icons | row.Role | shade
                            : PropertyId.None;
                        row.Cells.Add((new RectangleF(cx, y, cellWidth, height), property));
                        cx += cellWidth + 2;
                    }
                }

                if (row.Kind == RowKind.Modifier)
                {
                    var modifier = modifiers[row.ModifierIndex];
                    var content = row.Region;
                    if (ModifierUi.HasOperand(modifier))
                    {
                        // The operand swatch takes a 24 unit square at the left, and the slider
                        // gets the rest. For example, the content starts at 88 + 24 + 2 = 114 and
                        // is 318 - 112 - 2 = 204 wide.
                        row.Operand = new RectangleF(content.Left, content.Top, 24f, 24f);
                        content = new RectangleF(row.Operand.Right + 2, content.Top,
                                                 content.Right - row.Operand.Right - 2, content.Height);
                    }
                    if (ModifierUi.HasAmount(modifier))
                    {
                        var (minimum, maximum) = ModifierUi.Range(modifier);
                        row.Slider = CreateSlider(content, ModifierUi.Amount(modifier),
                                                  minimum, maximum, ModifierUi.Decimals(modifier),
                                                  ModifierUi.SliderFormat(modifier));
                        var captured = row;
                        // The handler keeps the row, so each slider changes the modifier at its
                        // own row's index.
                        row.Slider.SliderValueChanged += (_, _) => SliderChanged(captured);
                        RegisterIResponsive(row.Slider);
                    }
                }
                // For example, the header sits at y 8 and the first swatch row at 26, with each
                // following row 32 lower.
                y += row.Kind == RowKind.Header ? 18 : 32;
            }
            // Resize comes first because PreferredSize reads the new last row.
            Resize();
            Invalidate();
        }

        // While the filter is still inherited, the change settles it as a restructure; otherwise
        // it is an edit.
        private void SliderChanged(Row row)
        {
            // The slider reports a set of values; their average becomes the modifier's amount.
            var amount = row.Slider!.Values.Average;
            var modifiers = Filter;
            if (row.ModifierIndex >= modifiers.Length) { return; }
            void Change()
                => ReplaceModifier(row.ModifierIndex,
                                   ModifierUi.WithAmount(modifiers[row.ModifierIndex], (double)amount));
            if (FilterInherited) { Restructure(Change); }
            else { Edit(Change); }
        }

        private void OnDraw(object? sender, ControlDrawEventArgs e)
        {
            var g = e.Graphics.Control;
            g.AntiAlias = true;
            var text = SystemColors.ControlText;
            var context = Context.CreateFromControl(e.Graphics);
            var modifiers = Filter;

            foreach (var row in _rows)
            {
                if (Stale && (row.Kind == RowKind.Modifier || row.Kind == RowKind.Note)) { continue; }
                // The note is hidden once the filter stops being inherited, even if the rows have
                // not been rebuilt yet.
                if (row.Kind == RowKind.Note && !FilterInherited) { continue; }
                var mid = row.Region.MiddleY;

                if (row.Kind == RowKind.Header)
                {
                    for (var index = 0; index < ShadeOrder.Length; index++)
                    {
                        // The None shade is the unmodified colour, so it is labelled "Normal".
                        var label = ShadeOrder[index] == PropertyId.None ? "Normal"
                                                                         : ShadeOrder[index].ToString();
                        g.DrawAnchoredText(HeaderFont, text.WithA(0.7f), label, TextAnchor.LowerMiddle,
                                           new PointF(row.Cells[index].Region.MiddleX, mid));
                    }
                    continue;
                }

                if (row.Kind == RowKind.AddModifier)
                {
                    // The add row draws its label inside the content area in the link colour,
                    // where every other label sits at x 8 in the label column.
                    g.DrawAnchoredText(LabelFont, Link, row.Label, TextAnchor.CentreLeft,
                                       new PointF(row.Region.Left, mid));
                }
                else
                {
                    g.DrawAnchoredText(LabelFont, text, row.Label, TextAnchor.CentreLeft,
                                       new PointF(8, mid));
                }

                switch (row.Kind)
                {
                    case RowKind.Swatches:
                        foreach (var (region, property) in row.Cells)
                        {
                            // Each swatch shows the resolved colour and is marked when its binding
                            // is inherited.
                            DrawSwatch(g, region, Definition.Resolve(property).ToEto(),
                                       Definition[property]?.IsInherited == true);
                        }
                        break;
                    case RowKind.Presets:
                        FillRegion(g, row.Region, RegionFill);
                        // The name shown is that of the first standard palette matching the
                        // compiled palette, otherwise "Custom colours".
                        g.DrawAnchoredText(LabelFont, text, CurrentPresetName(), TextAnchor.CentreLeft,
                                           new PointF(row.Region.Left + 8, mid));
                        g.DrawAnchoredText(LabelFont, text.WithA(0.6f), "▾", TextAnchor.CentreRight,
                                           new PointF(row.Region.Right - 8, mid));
                        break;
                    case RowKind.Preview:
                        DrawPreview(g, context, row);
                        break;
                    case RowKind.Note:
                        FillRegion(g, row.Region, RegionFill);
                        g.DrawAnchoredText(LabelFont, text.WithA(0.7f),
                                           "Follows " + SkinPropertyText.Title(FilterBinding!.Source) +
                                           ModeSuffix(FilterBinding.Source), TextAnchor.CentreLeft,
                                           new PointF(row.Region.Left + 8, mid));
                        break;
                    case RowKind.Modifier:
                        FillRegion(g, row.Region, RegionFill);
                        // This guards against a filter that has become shorter than the row list.
                        if (row.ModifierIndex < modifiers.Length)
                        {
                            DrawModifierExtras(g, row, modifiers[row.ModifierIndex]);
                        }
                        g.DrawAnchoredText(LabelFont, text.WithA(0.5f), "×", TextAnchor.CentreMiddle,
                                           new PointF(row.Remove.MiddleX, mid));
                        break;
                }
                // Sliders are drawn last, over their row's fill.
                row.Slider?.Draw(context);
            }
        }

        // Names the mode the filter is inherited from when it is not this card's own.
        private string ModeSuffix(PropertyId source)
        {
            if (SkinProperties.Mode(source) == _mode) { return string.Empty; }
            // Any source mode that differs from this card's mode and isn't Lit is reported as dark
            // mode.
            return SkinProperties.Mode(source) == PropertyId.Lit ? " in light mode" : " in dark mode";
        }

        // The icon preview: the icons drawn over the normal shade's apex with the skin's palette
        // and colour filter.
        private void DrawPreview(Graphics g, Context context, Row row)
        {
            var skin = Canvas.CompiledSkin!;
            var normal = skin.Shades[ShadeKind.Normal].Apex;
            FillRegion(g, row.Region, normal);
            var icons = skin.Icons;
            var count = PreviewIcons.Length;
            // The same space between the icons as at both ends of the region.
            var gap = (row.Region.Width - count * PreviewIconSize) / (count + 1);
            var x = row.Region.Left + gap;
            // The icons are centred vertically in the row.
            var y = row.Region.MiddleY - PreviewIconSize / 2;
            foreach (var name in PreviewIcons)
            {
                var icon = Icon(name);
                // Each icon is drawn over the normal apex with the compiled palette and filter, so
                // the preview shows the skin as compiled and not the unsaved definition.
                icon?.Draw(new Grasshopper2.UI.Icon.IconContext(context, new RectangleF(x, y, PreviewIconSize, PreviewIconSize),
                                                  normal, icons.Palette, icons.ColourFilter));
                x += PreviewIconSize + gap;
            }
        }

        // Icons are created by name on first use and cached.
        private Grasshopper2.UI.Icon.IIcon? Icon(string name)
        {
            if (!_icons.TryGetValue(name, out var icon))
            {
                icon = Grasshopper2.UI.Icon.AbstractIcon.FromName(name);
                _icons[name] = icon;
            }
            return icon;
        }

        private void DrawModifierExtras(Graphics g, Row row, Modifier modifier)
        {
            // Modifiers without an operand draw nothing extra; their amount, if any, is the
            // slider's.
            if (!ModifierUi.HasOperand(modifier)) { return; }
            var operand = ModifierUi.Operand(modifier);
            DrawSwatch(g, row.Operand,
                       operand.Resolve(Definition.Resolve).ToEto(), operand.IsReference);
            if (modifier is Modifier.CopyHue)
            {
                var note = SystemColors.ControlText.WithA(0.7f);
                g.DrawAnchoredText(LabelFont, note, "takes its hue from this colour",
                                   TextAnchor.CentreLeft, new PointF(row.Operand.Right + 8,
                                   row.Region.MiddleY));
            }
        }

        // Shows the tooltip of the property under the cursor.
        private void DwellHandler(object? sender, MouseDwellEventArgs e)
        {
            var property = PropertyAt(e.ControlPoint);
            // Points over no swatch and no referenced operand show no tooltip.
            if (property == PropertyId.None) { return; }
            Frame.Show(null, SkinPropertyText.Title(property), SkinPropertyText.Description(property));
        }

        private PropertyId PropertyAt(PointF point)
        {
            // Returns the first match in row order: a swatch cell's property, or the property a
            // modifier's operand refers to. A constant operand returns None.
            var modifiers = Filter;
            foreach (var row in _rows)
            {
                if (Stale && row.Kind == RowKind.Modifier) { continue; }
                if (row.Kind == RowKind.Swatches)
                {
                    foreach (var (region, property) in row.Cells)
                    {
                        if (region.Contains(point)) { return property; }
                    }
                }
                if (row.Kind == RowKind.Modifier && row.ModifierIndex < modifiers.Length
                    && row.Operand.Contains(point))
                {
                    var colour = ModifierUi.Operand(modifiers[row.ModifierIndex]);
                    if (colour.IsReference) { return colour.Property; }
                }
            }
            return PropertyId.None;
        }

        /// <summary>
        /// Matches the compiled palette against the standard palettes in their listed order.
        /// </summary>
        private string CurrentPresetName()
        {
            var current = Canvas.CompiledSkin!.Icons.Palette;
            foreach (var (name, _, palette) in IconPalette.StandardPalettes)
            {
                if (SameColours(palette, current)) { return name; }
            }
            return "Custom colours";
        }

        /// <summary>
        /// Two palettes match only if every role in every icon shade is near-equal.
        /// </summary>
        private static bool SameColours(IconPalette a, IconPalette b)
        {
            foreach (var role in SkinProperties.IconColourRoles)
            {
                foreach (var shade in SkinProperties.IconShades)
                {
                    if (!Near(SkinMapping.IconColour(a, role, shade), SkinMapping.IconColour(b, role, shade)))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Each channel must differ by less than half of 1/255. For example, 0.5 against 0.5015
        /// differs by 0.0015, under about 0.00196, so the two count as the same.
        /// </summary>
        private static bool Near(Color x, Color y)
            => System.Math.Abs(x.R - y.R) < 0.5f / 255 && System.Math.Abs(x.G - y.G) < 0.5f / 255 &&
               System.Math.Abs(x.B - y.B) < 0.5f / 255 && System.Math.Abs(x.A - y.A) < 0.5f / 255;

        // Each preset is applied as one edit.
        private ContextMenu PresetMenu()
        {
            var menu = new ContextMenu();
            var current = Canvas.CompiledSkin!.Icons.Palette;
            foreach (var (name, summary, palette) in IconPalette.StandardPalettes)
            {
                var chosen = palette;
                // The entry matching the current palette is shown checked, and choosing an entry
                // applies its palette inside Edit.
                menu.Items.Add(Cmd.CreateCheck(name, summary, state: SameColours(palette, current),
                                               handler: (_, _) => Edit(() => ApplyPalette(chosen))),
                               0);
            }
            return menu;
        }

        private void ApplyPalette(IconPalette palette)
        {
            // Every role and shade is written, inherited ones included, so afterwards all of them
            // are constants equal to the palette.
            foreach (var role in SkinProperties.IconColourRoles)
            {
                foreach (var shade in SkinProperties.IconShades)
                {
                    // A constant onto this card's own mode, which is what a preset is chosen on.
                    Definition.Set(_mode | PropertyId.Icons | role | shade,
                                   SkinMapping.IconColour(palette, role, shade));
                }
            }
        }

        /// <summary>
        /// Returns the first row with a clickable part under the point, and that part. Header and
        /// preview rows never match, and neither do sliders, which IsInactive checks on its own.
        /// </summary>
        private Row? HitTest(PointF point, out Part part)
        {
            var modifiers = Filter;
            foreach (var row in _rows)
            {
                // Part is reset for each row, so a miss on one row doesn't carry into the next.
                part = Part.None;
                if (Stale && (row.Kind == RowKind.Modifier || row.Kind == RowKind.Note)) { continue; }
                switch (row.Kind)
                {
                    case RowKind.Swatches:
                        foreach (var (region, _) in row.Cells)
                        {
                            if (region.Contains(point)) { part = Part.Cell; }
                        }
                        break;
                    case RowKind.Presets:
                        if (row.Region.Contains(point)) { part = Part.Region; }
                        break;
                    case RowKind.AddModifier:
                        // Only the first 120 units of the add row respond, roughly where its label
                        // is drawn.
                        if (new RectangleF(row.Region.Left, row.Region.Top, 120, row.Region.Height).Contains(point))
                        {
                            part = Part.Region;
                        }
                        break;
                    case RowKind.Modifier:
                        // The remove box is tested before the operand, and an operand counts only
                        // when the modifier has one.
                        if (row.Remove.Contains(point)) { part = Part.Remove; }
                        else if (row.ModifierIndex < modifiers.Length &&
                                 ModifierUi.HasOperand(modifiers[row.ModifierIndex]) &&
                                 row.Operand.Contains(point))
                        {
                            part = Part.Operand;
                        }
                        break;
                }
                if (part != Part.None) { return row; }
            }
            part = Part.None;
            return null;
        }

        private void Activate(Row row, Part part, PointF point)
        {
            switch (row.Kind)
            {
                case RowKind.Swatches:
                    foreach (var (region, property) in row.Cells)
                    {
                        if (!region.Contains(point)) { continue; }
                        var target = property;
                        // The picker starts from the resolved colour and writes the result as a
                        // constant on this cell's property.
                        PickColour(Definition.Resolve(target).Colour, region,
                                   colour => Definition.Set(target, colour));
                        return;
                    }
                    break;
                case RowKind.Presets:
                    PresetMenu().Show(this, new PointF(row.Region.Left, row.Region.Bottom));
                    break;
                case RowKind.AddModifier:
                    AddModifierMenu().Show(this, new PointF(row.Region.Left, row.Region.Bottom));
                    break;
                case RowKind.Modifier:
                    if (part == Part.Remove)
                    {
                        // Removing a modifier changes the filter's shape, so it goes through
                        // Restructure.
                        Restructure(() => RemoveModifier(row.ModifierIndex));
                    }
                    else if (part == Part.Operand)
                    {
                        var index = row.ModifierIndex;
                        var current = ModifierUi.Operand(Filter[index]).Resolve(Definition.Resolve);
                        // The picked colour replaces the operand as a constant, and the filter is
                        // read again when the colour arrives.
                        PickColour(current, row.Operand,
                                   colour => ReplaceModifier(index, ModifierUi.WithOperand(Filter[index],
                                                                                            ColourOperand.Constant(colour))));
                        // While the filter is inherited, the current filter is stored under this
                        // mode's filter id as a restructure.
                        if (FilterInherited) { Restructure(() => SetFilter(Filter)); }
                    }
                    break;
            }
        }

        private ContextMenu AddModifierMenu()
        {
            var menu = new ContextMenu();
            foreach (var name in ModifierUi.ColourModifiers)
            {
                // One modifier instance is made per menu build, and its entry's handler appends
                // that instance.
                var modifier = ModifierUi.Create(name);
                // Adding a modifier is a structural change.
                menu.Items.Add(Cmd.Create(ModifierUi.Name(modifier), null, handler: (_, _) => Restructure(() => AddModifier(modifier))));
            }
            return menu;
        }

        protected override bool IsInactive(PointF point)
            => HitTest(point, out _) == null
               && !_rows.Any(row => row.Slider != null && row.Slider.Bounds.Contains(point));

        private enum RowKind
        {
            Header,
            Swatches,
            Presets,
            Preview,
            Note,
            Modifier,
            AddModifier,
        }

        private enum Part
        {
            None,
            Region,
            Cell,
            Operand,
            Remove,
        }

        private sealed class Row
        {
            public RowKind Kind;
            public string Label = string.Empty;
            public PropertyId Role;
            /// <summary>
            /// The content area to the right of the label column; for header and swatch rows it is
            /// split into Cells.
            /// </summary>
            public RectangleF Region;
            /// <summary>
            /// Laid out for every row, but only modifier rows draw it or hit-test it.
            /// </summary>
            public RectangleF Remove;
            /// <summary>
            /// Stays empty unless the row's modifier has an operand.
            /// </summary>
            public RectangleF Operand;
            public Grasshopper2.UI.Slider.Slider? Slider;
            /// <summary>
            /// Index into the filter as it was at the last Rebuild; it stays -1 on every other row.
            /// </summary>
            public int ModifierIndex = -1;
            public readonly List<(RectangleF Region, PropertyId Property)> Cells =
                new List<(RectangleF Region, PropertyId Property)>();
        }

        private sealed class CardResponder : Responses, IResponsive
        {
            private readonly IconCard _card;

            public CardResponder(IconCard card)
                : base(CoordinateSystem.Control)
            {
                _card = card;
                // The responder's region counts only points over a clickable part.
                RegionFilter = point => _card.HitTest(point, out _) != null;
            }

            public Responses Responder => this;

            /// <summary>
            /// A press is claimed only over a clickable part. The action itself waits for the
            /// single click, which hit-tests again at its own location.
            /// </summary>
            public override Response MouseDown(ResponseMouseArgs e)
                => _card.HitTest(e.ControlLocation, out _) != null ? Response.Handled : Response.Ignored;

            public override Response MouseSingleClick(ResponseMouseArgs e)
            {
                var row = _card.HitTest(e.ControlLocation, out var part);
                if (row == null) { return Response.Ignored; }
                _card.Activate(row, part, e.ControlLocation);
                return Response.Handled;
            }
        }
    }
}
