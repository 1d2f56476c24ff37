using System;
using System.Collections.Generic;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.Eto.Drawing;
using static Grasshopper2.Eto.Drawing.OpenColor;
using Grasshopper2.Extensions;
using Grasshopper2.UI.Flex;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI.Tooltip;

namespace Grasshopper2.UI.Toolbar
{
    /// <summary>
    /// Represents the 'grandparent' structure of UI elements in the main part of the canvas.
    /// </summary>
    public sealed class Bar : IResponsive, IBundleAware
    {
        public const int CategoryHeight = 12;
        public const int DefaultElementHeight = 20;

        private BarItem _over;

        private int _elementHeight;
        private BarStyle _style;

        private bool _enabled = true;
        private BarItem[] _items = Array.Empty<BarItem>();

        private bool _dirtyLayout = true;
        private Rectangle _bounds = Rectangle.Empty;

        public Bar()
        {
            Enabled = true;
            ElementHeight = DefaultElementHeight;
            Style = BarStyle.Default;

            Bundle = new Bundle<Bar>(this);
            Responder = new BarResponsive(this);
        }

        /// <summary>
        /// Initializes a new <see cref="Bar"/> with its initial <see cref="BarItem"/> collection.
        /// </summary>
        public Bar(params BarItem[] elements) : this()
        {
            foreach (BarItem element in elements)
            {
                Add(element);
            }
        }

        /// <summary>
        /// Fires whenever something about this <see cref="Bar"/> has changed.
        /// </summary>
        public event EventHandler Invalidated;

        /// <summary>
        /// The ancestor <see cref="Control"/> that contains this <see cref="Bar"/>. May not have been assigned.
        /// </summary>
        internal Control Host { get; set; }

        public void Invalidate()
        {
            Invalidated?.Invoke(this, EventArgs.Empty);
        }

        private void UnHoverAll()
        {
            foreach (var item in _items)
            {
                item.SetHoverFocus(false, item.Focus);
            }
        }

        /// <summary>
        /// Only the item that was under the cursor before is told that the mouse left it. The new
        /// item gets its move events from MouseOver.
        /// </summary>
        private void SetItemUnderCursor(BarItem item, MouseEventArgs e)
        {
            if (ReferenceEquals(_over, item))
            {
                return;
            }

            var prev = _over;
            _over = item;

            prev?.MouseLeave(e);
        }

        private BarItem FocusedItem
        {
            get
            {
                foreach (var item in _items)
                {
                    if (item.Focus)
                    {
                        return item;
                    }
                }
                return null;
            }
        }

        internal BarItem KeySelected { get; private set; }

        /// <summary>
        /// The previous item's highlight is cleared before the new item's is set, so only one item
        /// at a time shows the keyboard selection.
        /// </summary>
        internal void SetKeySelected(BarItem item)
        {
            if (ReferenceEquals(KeySelected, item))
            {
                return;
            }

            var prev = KeySelected;
            KeySelected = item;

            prev?.KeySelect(false);   // repaint old highlight
            item?.KeySelect(true);    // repaint new highlight
        }

        /// <summary>
        /// Walks from the given item in the given direction, +1 or -1, and returns the first item
        /// that can take the keyboard selection. A null start begins just outside the matching end
        /// of the list. It returns null at the end of the list, or when the start item is not on
        /// this bar.
        /// </summary>
        internal BarItem KeyStep(BarItem from, int direction)
        {
            int start;
            if (from is null)
            {
                start = direction > 0 ? -1 : _items.Length;
            }
            else
            {
                start = _items.FirstIndexOf(from);
                if (start < 0)
                {
                    return null;
                }
            }

            for (int i = start + direction; i >= 0 && i < _items.Length; i += direction)
            {
                var item = _items[i];
                if (item.CanKeySelect)
                {
                    return item;
                }
            }
            return null;
        }

        internal bool ActivateKeySelected()
        {
            var item = KeySelected;
            if (item is null)
            {
                return false;
            }

            if (!item.KeyActivate())
            {
                return false;
            }

            // Closing is requested only after the activation has succeeded.
            if (item is PushButton { CloseOnActivate: true })
            {
                CloseRequested?.Invoke(this, EventArgs.Empty);
            }
            return true;
        }

        /// <summary>
        /// Fires in order to obtain tooltip details for an item. This bar's frame should be responsible to negotiate.
        /// </summary>
        public event EventHandler<ToolbarTooltipEventArgs> TooltipDetails;

        /// <summary>
        /// Used by <see cref="BarItem"/> instances to announce that they want tooltip details. This method negotiates
        /// with event listeners to combine strings and formatting.
        /// <para>
        /// <see cref="BarItem"/> instances do not personally know the strings they would need to paint, in case some
        /// application domain wants to do different strings or special formatting.
        /// </para>
        /// </summary>
        public ToolbarTooltipEventArgs OnTooltipDetails(BarItem item)
        {
            var args = new ToolbarTooltipEventArgs(item);
            TooltipDetails?.Invoke(this, args);

            // Falls back to a painted shortcut only when no listener supplied strings or a
            // painter. Keys take precedence over a character shortcut.
            if (args.Strings.IsNullOrEmpty()
                && args.Painter is null
                && item.KeyCode != null)
            {
                if (item.KeyCode.Keys != Keys.None)
                {
                    var (painter, size) = Frame.CreateShortcutPainter("Key shortcut: ", item.KeyCode.Keys, string.Empty);
                    if (painter is not null)
                    {
                        args.Painter = painter;
                        args.PainterSize = size;
                    }
                }
                else if (item.KeyCode.Char != '\0')
                {
                    var (painter, size) = Frame.CreateShortcutPainter("Key shortcut: ", item.KeyCode.Char, string.Empty);
                    if (painter is not null)
                    {
                        args.Painter = painter;
                        args.PainterSize = size;
                    }
                }
            }

            return args;
        }

        /// <summary>
        /// Displays a <see cref="ToolbarTooltip"/> at the specified location, assuming this <see cref="Bar"/> owns it.
        /// </summary>
        public bool ShowTooltipAt(PointF location)
        {
            // Returns true for any point within the bar, even over a gap, so the caller treats the
            // tooltip request as owned by this bar.
            if (Bounds.Contains(location))
            {
                var item = ItemAt(location);
                if (item is null)
                {
                    return true;
                }

                item.ShowTooltipAt(location);
                return true;
            }

            return false;
        }

        public event EventHandler CloseRequested;

        public int ElementHeight
        {
            get => _elementHeight;
            set
            {
                // Keeps the element height within 6 to 256 pixels. Only a real change marks the
                // layout dirty and raises Invalidated.
                value = value.Clip(6, 256);
                if (_elementHeight != value)
                {
                    _dirtyLayout = true;
                    _elementHeight = value;
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// Gets or sets the current <see cref="BarStyle"/>.
        /// </summary>
        public BarStyle Style
        {
            get => _style ?? BarStyle.Default;
            set
            {
                // A null style is stored as the default style, so the getter never hands out null.
                if (value is null)
                {
                    value = BarStyle.Default;
                }

                if (ReferenceEquals(value, _style))
                {
                    return;
                }

                _dirtyLayout = true;
                _style = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Gets the number of elements in this <see cref="Bar"/>.
        /// </summary>
        public int Count => _items.Length;

        public bool Enabled
        {
            get => _enabled;
            set
            {
                if (_enabled != value)
                {
                    _enabled = value;
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// Indexer into this <see cref="Bar"/>.
        /// </summary>
        public BarItem this[int index] => _items[index];

        /// <summary>
        /// Looks up a non-<see cref="Spacer"/> <see cref="BarItem"/> with a given <see cref="Nomen"/> name.
        /// If multiple <see cref="BarItem"/> share a name, only one will be returned.
        /// If none are found, returns <see cref="null"/>.
        /// </summary>
        public BarItem this[string name]
        {
            get
            {
                foreach (var item in _items)
                {
                    if (item is Spacer)
                    {
                        continue;
                    }

                    if (item.Nomen.Name.Equals(name))
                    {
                        return item;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Yields all <see cref="BarItem"/> held by this <see cref="Bar"/>.
        /// </summary>
        public IEnumerable<BarItem> Elements
        {
            get
            {
                for (int i = 0; i < _items.Length; ++i)
                {
                    yield return _items[i];
                }
            }
        }

        /// <summary>
        /// Yields all non-<see cref="Spacer"/> <see cref="BarItem"/> held by this <see cref="Bar"/>.
        /// </summary>
        public IEnumerable<BarItem> ActiveElements
        {
            get
            {
                for (int i = 0; i < _items.Length; ++i)
                {
                    if (_items[i] is not Spacer)
                    {
                        yield return _items[i];
                    }
                }
            }
        }

        /// <summary>
        /// Gets the zero-based index of a given <see cref="BarItem"/>.
        /// </summary>
        public int IndexOf(BarItem element)
        {
            return _items.FirstIndexOf(element);
        }

        /// <summary>
        /// Finds the first <see cref="BarItem"/> that contains a specific location, relative to this <see cref="Bar"/>'s location.
        /// </summary>
        public BarItem ItemAt(PointF point)
        {
            foreach (var el in _items)
            {
                if (((RectangleF)el.Bounds).Contains(point, 0f))
                {
                    return el;
                }
            }
            return null;
        }

        /// <summary>
        /// Gets the minimum width of this <see cref="Bar"/> which is based on its <see cref="BarItem"/> and
        /// <see cref="BarStyle"/>.
        /// </summary>
        public int MinimumWidth
        {
            get
            {
                int width = 0;
                foreach (var el in _items)
                {
                    width += el.MinimumWidth;
                }

                width += Style.Padding.Horizontal;
                return width;
            }
        }

        /// <summary>
        /// Gets the maximum width of this <see cref="Bar"/> which is based on its <see cref="BarItem"/> and
        /// <see cref="BarStyle"/>.
        /// </summary>
        public int MaximumWidth
        {
            get
            {
                // The width properties add up the item limits plus the horizontal style padding.
                long width = 0;
                foreach (var el in _items)
                {
                    width += el.MaximumWidth;
                }

                width += Style.Padding.Horizontal;
                // The sum is built in a long and clamped, because one unbounded item already
                // reports int.MaxValue and adding more would overflow.
                return width >= int.MaxValue ? int.MaxValue : (int)width;
            }
        }

        /// <summary>
        /// Gets the height of this <see cref="Bar"/>, which is based on <see cref="ElementHeight"/> and <see cref="BarStyle"/>.
        /// </summary>
        public int Height
        {
            get
            {
                int height = ElementHeight + Style.Padding.Vertical;
                // This reads the field rather than Style. It relies on the constructor having set
                // a style, since the field is never null after that.
                if (_style.Categories)
                {
                    height += CategoryHeight;
                }

                return height;
            }
        }

        public Bundle<Bar> Bundle { get; set; }

        public Responses Responder { get; }

        private sealed class BarResponsive : Responses
        {
            private readonly Bar Owner;

            public BarResponsive(Bar owner) : base(CoordinateSystem.Content)
            {
                Owner = owner;
            }

            public override Response MouseDown(ResponseMouseArgs e)
            {
                if (e.Buttons == MouseButtons.Primary)
                {
                    Owner.SetKeySelected(null);
                    Owner.UnHoverAll();

                    // While an item holds focus it receives every primary press, even outside its
                    // bounds, so an edit or drag is not cut off by a click elsewhere.
                    var focused = Owner.FocusedItem;
                    if (focused != null)
                    {
                        // if another BarItem is focused, don't do anything else
                        e.Handled = true;
                        return focused.MouseDown(e.UnderlyingEtoEventArgs);
                    }

                    var item = Owner.ItemAt(e.ContentLocation);
                    if (item is null)
                    {
                        return Response.Handled;
                    }

                    // A click on a disabled item is still marked as handled, so it does not fall
                    // through to the canvas below.
                    e.Handled = true;
                    if (!item.IsEnabled())
                    {
                        return Response.Handled;
                    }

                    var response = item.MouseDown(e.UnderlyingEtoEventArgs);
                    if (item is PushButton { CloseOnActivate: true })
                    {
                        Owner.CloseRequested?.Invoke(this, EventArgs.Empty);
                    }

                    return response;
                }

                // Non-primary presses are reported as handled even though nothing happens.
                return Response.Handled;
            }

            public override Response MouseDoubleClick(ResponseMouseArgs e)
            {
                if (e.Buttons != MouseButtons.Primary)
                {
                    return Response.Ignored;
                }

                var item = Owner.FocusedItem ?? Owner.ItemAt(e.ContentLocation);
                if (item is null || !item.IsEnabled())
                {
                    return Response.Ignored;
                }

                return item.MouseDoubleClick(e.UnderlyingEtoEventArgs);
            }

            public override void MouseOver(ResponseMouseArgs e)
            {
                BarItem over = null;
                // Disabled items are skipped, so they get neither move nor leave events.
                foreach (var item in Owner._items)
                {
                    if (!item.IsEnabled())
                    {
                        continue;
                    }

                    if (item.Bounds.Contains(e.ContentLocation))
                    {
                        over = item;
                        item.MouseMove(e.UnderlyingEtoEventArgs);
                    }
                    else if (item.Hover)
                    {
                        item.MouseLeave(e.UnderlyingEtoEventArgs);
                    }
                }

                Owner.SetItemUnderCursor(over, e.UnderlyingEtoEventArgs);
            }

            public override Response MouseDrag(ResponseMouseArgs e)
            {
                if (e.Buttons == MouseButtons.Primary)
                {
                    var item = Owner.FocusedItem;
                    if (item != null)
                    {
                        return item.MouseMove(e.UnderlyingEtoEventArgs);
                    }

                    return Response.Handled;
                }

                return Response.Ignored;
            }

            public override Response MouseUp(ResponseMouseArgs e)
            {
                if (e.Buttons == MouseButtons.Primary)
                {
                    var item = Owner.FocusedItem;
                    if (item != null)
                    {
                        return item.MouseUp(e.UnderlyingEtoEventArgs);
                    }

                    return Response.Handled;
                }

                return Response.Handled;
            }

            public override void MouseLeave()
            {
                Owner.UnHoverAll();
                // Passes null event arguments to MouseLeave, so items must accept them.
                Owner.SetItemUnderCursor(null, null);

                var selected = Owner.FocusedItem;
                selected?.MouseLeave(null);
            }

            public override Response KeyDown(KeyEventArgs e)
            {
                var target = Owner.FocusedItem ?? Owner.KeySelected; // focus keeps receiving events as before
                if (target != null)
                {
                    return target.KeyDown(e);
                }

                return Response.Ignored;
            }

            public override Response KeyUp(KeyEventArgs e)
            {
                var target = Owner.FocusedItem ?? Owner.KeySelected;
                if (target != null)
                {
                    return target.KeyUp(e);
                }

                return Response.Ignored;
            }

            public override Response TextInput(TextInputEventArgs e)
            {
                var target = Owner.FocusedItem ?? Owner.KeySelected;
                if (target != null)
                {
                    return target.TextInput(e);
                }

                return Response.Ignored;
            }
        }

        #region Element management

        /// <summary>
        /// Finds the first <see cref="BarItem"/> held by this <see cref="Bar"/>, whose <see cref="Nomen.Name"/>
        /// matches a given string.
        /// </summary>
        /// <typeparam name="T">Any type derived from <see cref="BarItem"/>.</typeparam>
        public T Find<T>(string name) where T : BarItem
        {
            foreach (var item in _items)
            {
                if (item is T found &&
                    string.Equals(found.Nomen.Name, name))
                {
                    return found;
                }
            }
            return null;
        }

        /// <summary>
        /// Adds a <see cref="BarItem"/> to this <see cref="Bar"/>'s collection.
        /// </summary>
        /// <param name="element">Value to add. Cannot be <see cref="null"/>.</param>
        /// <exception cref="ArgumentNullException">Element is <see cref="null"/>.</exception>
        /// <exception cref="ArgumentException">Element is already added to another <see cref="Bar"/>.</exception>
        public void Add(BarItem element)
        {
            // An item can belong to one bar only. Its Bar back-reference is set before it is
            // appended.
            if (element is null)
            {
                throw new ArgumentNullException(nameof(element));
            }

            if (element.Bar != null)
            {
                throw new ArgumentException("Elements may not already be assigned to a toolbar.");
            }

            element.Bar = this;
            // The array is replaced rather than changed in place, so a loop already running over
            // the old array is not disturbed.
            _items = _items.Append(element);
            _dirtyLayout = true;
        }

        /// <summary>
        /// Adds a <see cref="Spacer"/> that is initially <b>not expandable</b>,
        /// and enforces a minimum width of <c>5</c> pixels.
        /// </summary>
        /// <param name="chapterName">The chapter with which to associate this spacer.</param>
        /// <param name="sectionName">The section with which to associate this spacer.</param>
        public Spacer AddSpacer(string chapterName = null, string sectionName = null)
        {
            // The spacer has an empty name and information, and a fixed width of 5 pixels, so it
            // never stretches.
            return AddSpacer(new Nomen(string.Empty, string.Empty,
                chapterName, sectionName,
                0, Rank.Normal,
                sortKey: null), 5, 5);
        }

        public Spacer AddSpacer(Nomen nomen, int minimumWidth = 5, int maximumWidth = 5)
        {
            var spacer = new Spacer(nomen, minimumWidth, maximumWidth, false);
            Add(spacer);
            return spacer;
        }

        /// <summary>
        /// Adds a <see cref="RadioToggle"/> to this <see cref="Bar"/>.
        /// </summary>
        /// <param name="icon">Applies a custom icon to the toggle :) otherwise, the button will be drawn totally dumb.</param>
        /// <param name="nomen">Identification information.</param>
        /// <param name="initial">The initial state.</param>
        /// <param name="callback">An optional callback to associate with state changes.</param>
        /// <param name="keys">Sets the keyboard shortcut, if any.</param>
        public RadioToggle AddRadioToggle(IIcon icon, Nomen nomen, bool initial, Action<bool> callback = null, BarShortcut keys = null)
        {
            var toggle = new RadioToggle(icon, nomen, initial, callback)
            {
                KeyCode = keys,
            };

            Add(toggle);
            return toggle;
        }

        /// <summary>
        /// Adds a <see cref="PushButton"/> to this <see cref="Bar"/>.
        /// </summary>
        /// <param name="icon">Applies a custom icon to the toggle :) otherwise, the button will be drawn totally dumb.</param>
        /// <param name="nomen">Identification information.</param>
        /// <param name="callback">An optional callback to associate with activation.</param>
        /// <param name="keys">Sets the keyboard shortcut, if any.</param>
        public PushButton AddPushButton(IIcon icon, Nomen nomen, Action callback = null, BarShortcut keys = null)
        {
            var button = new PushButton(icon, nomen, callback)
            {
                KeyCode = keys,
            };

            Add(button);
            return button;
        }

        /// <summary>
        /// Adds a <see cref="TextField"/> toolbar item.
        /// </summary>
        /// <param name="icon">OPTIONAL icon to show in addition to the placeholder text.</param>
        /// <param name="nomen">Identification information.</param>
        /// <param name="initial">OPTIONAL initial text.</param>
        /// <param name="placeholder">OPTIONAL placeholder text to browse in the absence of other text.</param>
        public TextField AddTextField(IIcon icon, Nomen nomen, string initial, string placeholder)
        {
            var field = new TextField(icon, nomen, initial)
            {
                Placeholder = placeholder,
            };

            Add(field);
            return field;
        }

        public void AddLifeColours(Nomen nomen, Family initial, Action<Family> assignment)
        {
            var spectrum = new Family[]{
                Family.Lime,
                Family.Green,
                Family.Teal,
                Family.Cyan,
            };

            AddColours(nomen, spectrum, initial, assignment);
        }

        public void AddCoolColours(Nomen nomen, Family initial, Action<Family> assignment)
        {
            var spectrum = new Family[]{
                Family.Blue,
                Family.Indigo,
                Family.Violet,
                Family.Grape,
            };

            AddColours(nomen, spectrum, initial, assignment);
        }

        public void AddWarmColours(Nomen nomen, Family initial, Action<Family> assignment)
        {
            var spectrum = new Family[]{
                Family.Pink,
                Family.Red,
                Family.Orange,
                Family.Yellow,
            };

            AddColours(nomen, spectrum, initial, assignment);
        }

        public void AddColours(Nomen nomen, Family[] spectrum, Family initial, Action<Family> assignment)
        {
            // Each toggle gets its own Nomen with every "{family}" replaced by the family name.
            // The callback runs only when a toggle turns on, not when it turns off.
            RadioToggle Build(Family family)
            {
                var newNomen = new Nomen(
                    name: nomen.Name.Replace("{family}", family.ToString()),
                    info: nomen.Info.Replace("{family}", family.ToString()),
                    chapter: nomen.Chapter,
                    section: nomen.Section,
                    slot: nomen.Slot,
                    rank: nomen.Rank,
                    sortKey: nomen.SortKey);

                return new RadioToggle(null, newNomen, family == initial, state =>
                {
                    if (state)
                    {
                        assignment.Invoke(family);
                    }
                })
                {
                    OnText = null,
                    OffText = null,
                    OnColour = OpenColor.Create(family, 7),
                    OffColour = OpenColor.Create(family, 3).Desaturate(0.42f, LuminanceMetric.YCbCrGammaAdjusted),
                };
            }

            foreach (var el in spectrum)
            {
                Add(Build(el));
            }

            // Swatch bars use shorter elements and no chapter labels, and these settings replace
            // whatever style the bar had before.
            ElementHeight = 16;
            Style = Style.WithoutCategories();
        }

        /// <summary>
        /// Creates three <see cref="Bar"/> for picking the three standard colour spectrums, respectively.
        /// They are created in order, outward ⬆ ➡ ⬇.
        /// </summary>
        public static void CreateStandardColourBars(Nomen nomen, Family initial, Action<Family> assignment, out Bar life, out Bar cool, out Bar warm)
        {
            life = new();
            cool = new();
            warm = new();

            life.AddLifeColours(nomen, initial, assignment);
            cool.AddCoolColours(nomen, initial, assignment);
            warm.AddWarmColours(nomen, initial, assignment);

            // Local copies are needed because out parameters cannot be captured in lambdas.
            var life2 = life;
            var cool2 = cool;
            var warm2 = warm;

            // Turning on a swatch in any one of the three bars clears every toggle in the other
            // two, so only one colour is selected across all three.
            foreach (var toggle in AllToggles(life2))
            {
                toggle.StateChanged += (sender, e) =>
                {
                    if (e)
                    {
                        LeaveNone(cool2, warm2);
                    }
                };
            }

            foreach (var toggle in AllToggles(cool2))
            {
                toggle.StateChanged += (sender, e) =>
                {
                    if (e)
                    {
                        LeaveNone(life2, warm2);
                    }
                };
            }

            foreach (var toggle in AllToggles(warm2))
            {
                toggle.StateChanged += (sender, e) =>
                {
                    if (e)
                    {
                        LeaveNone(life2, cool2);
                    }
                };
            }
        }

        /// <summary>
        /// Adds a <see cref="RadioToggle"/> that overrides the state of wall of elements that follow it.
        /// </summary>
        public RadioToggle AddToggle(Nomen nomen, bool initialState, params string[] additionalAffectedSections)
        {
            additionalAffectedSections ??= Array.Empty<string>();
            var icon = new ToggleIcon(initialState);
            var bar = AddRadioToggle(icon, nomen, initialState);

            // The sender is cast without a check, so this handler must only ever be attached to
            // RadioToggle items.
            bar.StateChanged += (sender, args) => OverrideToggle(this, (RadioToggle)sender, args, additionalAffectedSections);
            bar.SetSizeLimits(16, 16);
            bar.OnColour = OpenColor.Gray8;

            return bar;
        }

        /// <summary>
        /// Sets Enabled on the run of items directly after the toggle, up to the first item whose
        /// section does not match. Earlier items are never affected.
        /// </summary>
        private static void OverrideToggle(Bar bar, RadioToggle toggle, bool state, string[] sections)
        {
            bool Matches(string section)
            {
                // The toggle's own section is compared by exact ordinal match, while the
                // additional sections ignore case.
                if (string.Equals(toggle.Nomen.Section, section, StringComparison.Ordinal))
                {
                    return true; // the same section as the RadioToggle, always should be affected
                }

                if (sections is not null)
                {
                    foreach (string s in sections)
                    {
                        if (string.Equals(s, section, StringComparison.OrdinalIgnoreCase))
                        {
                            return true; // additional sections that we want to affect are also okay
                        }
                    }
                }

                return false;
            }

            bool start = false;
            foreach (var item in bar.Elements)
            {
                if (start)
                {
                    if (!Matches(item.Nomen.Section))
                    {
                        break;
                    }

                    item.Enabled = state;
                }
                else if (ReferenceEquals(toggle, item))
                {
                    start = true;
                }
            }

            bar.Invalidate();
        }

        #endregion
        #region Layout

        /// <summary>
        /// Gets or sets this <see cref="Bar"/>'s overall <see cref="Rectangle"/> placement.
        /// </summary>
        public Rectangle Bounds
        {
            get => _bounds;
            set
            {
                // height is immutable, based on settings
                value.Height = Height;

                if (value.Equals(_bounds))
                {
                    return;
                }

                _dirtyLayout = true;
                _bounds = value;

                // The items sit 2 pixels below the top of the bar and are one pixel narrower than
                // it. Any leftover height holds the chapter labels.
                ElementFrame = new Rectangle(Bounds.X,
                    Bounds.Top + 2,
                    Bounds.Width - 1,
                    ElementHeight);
            }
        }

        /// <summary>
        /// Gets the rectangle within this <see cref="Bar"/> (with a separate frame of reference!)
        /// within which <see cref="BarItem"/> elements can be laid out.
        /// </summary>
        private Rectangle ElementFrame { get; set; }

        /// <summary>
        /// Layout is skipped when the bar is empty. A bar too small to lay out stays dirty, so the
        /// layout is tried again on the next call.
        /// </summary>
        public void Layout()
        {
            if (_dirtyLayout)
            {
                _dirtyLayout = false;

                if (Count == 0)
                {
                    return;
                }

                if (_bounds.Width < 2 || _bounds.Height < 2)
                {
                    _dirtyLayout = true; // friendly
                    return;
                }

                LayoutStack();
            }
        }

        /// <summary>
        /// Places the items left to right, each starting at the right edge of the one before. All
        /// share the height of the element frame.
        /// </summary>
        private void LayoutStack()
        {
            var solution = SolveWidths();
            var elementFrame = ElementFrame;
            var x = elementFrame.Left;
            var y = elementFrame.Top;
            for (int i = 0; i < solution.Length; i++)
            {
                var bounds = new Rectangle(x, y, solution[i].Width, elementFrame.Height);
                _items[i].Bounds = bounds;
                x = bounds.Right;
            }
        }

        /// <summary>
        /// Starts every item at its minimum width, then shares the width of the element frame that
        /// is left over. Unbounded items take all of it; otherwise bounded items are grown towards
        /// their maximums.
        /// </summary>
        private ItemLayout[] SolveWidths()
        {
            // init
            var layout = new ItemLayout[_items.Length];
            int remainder = 0;
            for (int i = 0; i < _items.Length; i++)
            {
                layout[i] = new ItemLayout(_items[i]);
                remainder += _items[i].MinimumWidth;
            }

            // subtract minimums
            remainder = ElementFrame.Width - remainder;
            // When the minimums already fill or overflow the frame, items stay at their minimum
            // widths and the row may run past the right edge.
            if (remainder <= 0)
            {
                return layout; // we can't fit this, majestic
            }

            if (LayoutStretchInfinite(remainder, layout))
            {   // luxurious space for everyone?! ok
                return layout;
            }

            LayoutStretchFinite(remainder, layout);
            return layout;
        }

        private static bool LayoutStretchInfinite(int remainder, ItemLayout[] layout)
        {
            int infinities = 0;
            for (int i = 0; i < layout.Length; i++)
            {
                if (layout[i].Infinite)
                {
                    infinities++;
                }
            }

            if (infinities == 0)
            {
                return false;
            }

            // Even split of the spare width over unbounded items; e.g. 10 spare pixels over 3 such
            // items gives 3 each, and the 1 left over goes out in the next loop.
            int bonus = remainder / infinities;
            if (bonus > 0)
            {
                for (int i = 0; i < layout.Length; i++)
                {
                    ItemLayout data = layout[i];
                    if (data.Infinite)
                    {
                        data.Width += bonus;
                        remainder -= bonus;
                        layout[i] = data;
                    }
                }
            }

            // Hands out the leftover of the integer division one pixel at a time, from the
            // leftmost unbounded item on, until the spare width is used up.
            for (int i = 0; i < layout.Length; i++)
            {
                ItemLayout data = layout[i];
                if (data.Infinite)
                {
                    data.Width++;
                    remainder--;
                    layout[i] = data;

                    if (remainder <= 0)
                    {
                        break;
                    }
                }
            }

            // Returns true whenever any item is unbounded, so bounded items keep their minimum
            // widths and never receive extra space in that case.
            return true;
        }

        /// <summary>
        /// Grows every stretchable item by the same step each round. The step is the smallest gap
        /// any of them still has before its maximum, or an even share of what remains if that is
        /// less. Example: 20 spare pixels, gaps of 4 and 30: 4 each (12 left), then the first item
        /// is full and the second takes 12.
        /// </summary>
        private static void LayoutStretchFinite(int remainder, ItemLayout[] layout)
        {
            while (remainder > 0)
            {
                // A long is used so that multiplying by the item count cannot overflow when the
                // gap is very large.
                long min = long.MaxValue;
                int stretchableItemCount = 0;
                for (int i = 0; i < layout.Length; i++)
                {
                    if (layout[i].Stretchable)
                    {
                        stretchableItemCount++;
                        min = Math.Min(min, layout[i].Remainder);
                    }
                }

                // No item can grow any further, so the rest of the width stays unused.
                if (min == long.MaxValue)
                {
                    break;
                }

                // Caps the step so it never hands out more than the remaining width, e.g. 7 pixels
                // over 3 items gives a step of 2.
                if (min * stretchableItemCount > remainder)
                {
                    min = remainder / stretchableItemCount;
                }

                // Fewer pixels remain than there are stretchable items, so the even rounds stop
                // and the loop below places them singly.
                if (min < 1)
                {
                    break;
                }

                for (int i = 0; i < layout.Length; i++)
                {
                    ItemLayout data = layout[i];
                    if (data.Stretchable)
                    {
                        data.Width += (int)min;
                        remainder -= (int)min;
                        layout[i] = data;
                    }
                }
            }

            // Gives the last few pixels one each to the leftmost stretchable items.
            if (remainder > 0)
            {
                for (int i = 0; i < layout.Length; i++)
                {
                    ItemLayout data = layout[i];
                    if (data.Stretchable)
                    {
                        data.Width++;
                        layout[i] = data;
                        remainder--;

                        if (remainder <= 0)
                        {
                            break;
                        }
                    }
                }
            }
        }

        private struct ItemLayout
        {
            public int Width;

            public readonly int Minimum;
            public readonly int Maximum;

            public ItemLayout(BarItem item)
            {
                Minimum = item.MinimumWidth;
                Maximum = item.MaximumWidth;
                Width = Minimum;
            }

            public int Remainder => Maximum - Width;

            public bool Stretchable => Width < Maximum;

            public bool Infinite => Maximum == int.MaxValue;
        }

        #endregion
        #region Painting

        public void Render(Grasshopper2.Eto.Drawing.Context context)
        {
            if (_dirtyLayout)
            {
                this.Layout();
            }

            // The layout can still be dirty at this point, because a tiny bar skips the layout;
            // drawing is also skipped here in that case.
            if (_bounds.Width < 3 || _bounds.Height < 3)
            {
                return; // nothing comfortable to draw here at this size
            }

            DrawElements(context);
            if (Style.Categories)
            {
                DrawLabels(context);
            }
        }

        /// <summary>
        /// Draws all known <see cref="BarItem"/> while also respecting hover/focused Z-order, and which
        /// elements are (not) hitting precedence.
        /// </summary>
        private void DrawElements(Grasshopper2.Eto.Drawing.Context context)
        {
            // A BarItem will be selected to be drawn during these passes to
            // track which elements we've already drawn onto the stack.
            var selection = _items.Duplicate();

            // display-disabled first, assuming by extension they have
            // the lowest possible Z-precedence.
            for (int i = 0; i < selection.Length; i++)
            {
                if (!selection[i].IsEnabled())
                {
                    selection[i].Draw(context);
                    selection[i] = null;
                }
            }

            // mouse-hover draws next to reserve space for it underneath all other
            // elements that don't have a strict Z-precedence specified.
            for (int i = 0; i < selection.Length; i++)
            {
                if (selection[i] is null)
                {
                    continue;
                }

                if (!(selection[i].Hover || selection[i].Focus))
                {
                    selection[i].Draw(context);
                    selection[i] = null;
                }
            }

            // remaining elements have no special display conditions so can go ahead
            // and claim a piece of the Z-order. Focus, though, has the highest precedence
            // of anything.
            foreach (var item in selection)
            {
                item?.Draw(context);
            }
        }

        private void DrawLabels(Grasshopper2.Eto.Drawing.Context context)
        {
            // Groups neighbouring items that share a chapter under one bracket label. Items with
            // an empty chapter get no label. The last item is only labelled as part of a group
            // that starts earlier.
            for (int slot = 0; slot < _items.Length - 1; slot++)
            {
                var item0 = _items[slot];
                var category = item0.Nomen.Chapter;
                if (string.IsNullOrEmpty(category))
                {
                    continue;
                }

                int end = slot;
                // The scan starts at the current slot, so a group is at least one item long.
                // Setting slot to the group's end lets the outer loop resume just past the group.
                for (int j = end; j < _items.Length; j++) // preserve the last value for continuing
                {
                    var item1 = _items[j];
                    var nextCategory = item1.Nomen.Chapter;
                    if (!string.Equals(category, nextCategory, StringComparison.Ordinal))
                    {
                        break;
                    }
                    end = j; // continue expanding
                }

                DrawLabel(context, slot, end);
                slot = end; // skip forward
            }
        }

        private void DrawLabel(Grasshopper2.Eto.Drawing.Context context, int i0, int i1)
        {
            // A reversed range is skipped rather than drawn backwards.
            if (i0 > i1)
            {
                return;
            }

            var banner0 = _items[i0];
            var banner1 = _items[i1];
            // The bracket runs from the bottom centre of the first item to the bottom centre of
            // the last, 2 pixels lower.
            var A = banner0.Bounds.MiddleBottom.Move(0, 2);
            var B = banner1.Bounds.MiddleBottom.Move(0, 2);

            context.Graphics.DrawBracketLabel(OsFonts.Label(8f, FontDecoration.None), Colors.Black.WithA(0.5f),
                A, B, banner0.Nomen.Chapter);
        }

        #endregion
        #region Static bar methods

        /// <summary>
        /// Yields all <see cref="RadioToggle"/> among the active elements of a <see cref="Bar"/>.
        /// </summary>
        internal static IEnumerable<RadioToggle> AllToggles(Bar bar)
        {
            foreach (var item in bar.ActiveElements)
            {
                if (item is RadioToggle toggle)
                {
                    yield return toggle;
                }
            }
        }

        /// <inheritdoc cref="RadioToggle.SetState(bool)"/>
        internal static void LeaveNone(params Bar[] bars)
        {
            foreach (var bar in bars)
            {
                foreach (var toggle in AllToggles(bar))
                {
                    toggle.SetState(false);
                }
                bar.Invalidate();
            }
        }
        #endregion

        #region Nested classes
        internal sealed class ToggleIcon : AbstractIcon
        {
            public ToggleIcon(bool state)
                : base(Icon.IconType.Code)
            {
                // The toggle's state is stored as the icon's value, 1 for on and 0 for off. It is
                // read back below with a threshold of 0.5.
                AddState(state
                    ? new IconState(null, 0.0, 1.0, 1)
                    : new IconState(null, 0.0, 1.0, 0));
            }

            protected override void DrawInternal(IconContext context)
            {
                var line = context.Frame.ToInnerSquare().AdjustSides(-1);
                bool state = FindState(name: null).ValueUx.Value1 > 0.5;
                var fg = context.ResolveSpecialColour(SpecialColour.Foreground);

                if (state)
                {
                    // The on state draws a tick through points B, C and A, with a stroke a quarter
                    // of the square's width.
                    var A = line.PointAt(0.8333334f, 0.16666667f);
                    var B = line.PointAt(0.20833334f, 0.45833334f);
                    var C = line.PointAt(0.4166667f, 0.6666667f);

                    using var pen = new Pen(fg, line.Width / 4.0f);
                    context.Context.Graphics.DrawLines(pen, B, C, A);
                }
                else
                {
                    // The off state draws a cross between the corners of the middle half of the
                    // square.
                    var TR = line.PointAt(0.75f, 0.25f);
                    var TL = line.PointAt(0.25f, 0.25f);
                    var BL = line.PointAt(0.25f, 0.75f);
                    var BR = line.PointAt(0.75f, 0.75f);

                    using var pen = new Pen(fg, line.Width / 4.0f);
                    context.Context.Graphics.DrawLine(pen, TL, BR);
                    context.Context.Graphics.DrawLine(pen, BL, TR);
                }
            }
        }
        #endregion Nested classes
    }
}
