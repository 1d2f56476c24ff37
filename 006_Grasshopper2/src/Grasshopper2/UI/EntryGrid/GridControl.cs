/*
 * A drawable Eto control that shows tree data, meta data or any list of grid entries as editable
 * rows. It hands content, layout, hit-testing, text editing and drawing to a GridEntries instance
 * it owns. Mouse, key and dwell events become hits on that collection and changes to its UI mode.
 * Each armed Begin mode turns into an active select, reorder or yank only after the pointer moves
 * more than 3 units from the press. ModifiedTree and ModifiedMetaData rebuild results from each
 * entry's last valid state. A single entry's meta data is edited in a separate owned form that
 * hosts a nested list-mode GridControl, and its changes are written back to that entry.
 */
using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Parsing;
using Grasshopper2.Types;
using Grasshopper2.Types.Assistant;
using Grasshopper2.UI.Flex;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI.Tooltip;
using Rhino.Runtime;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Grasshopper2.UI.EntryGrid
{
    /// <summary>
    /// Provides methods for inspecting and modifying tree data.
    /// </summary>
    public sealed class GridControl : FlexControl
    {
        /// <summary>
        /// Holds content, layout, selection, caret, hover, yanker and the current interaction mode;
        /// handlers change it and then call Invalidate so the next paint reflects the new state.
        /// </summary>
        private readonly GridEntries _entries;
        /// <summary>
        /// Location of the last primary press; MouseMovePrimary measures the distance from here to
        /// _mouseMove to tell a click from a drag.
        /// </summary>
        private PointF _mouseDown;
        private PointF _mouseMove;
        private readonly IIcon _iconDrag = AbstractIcon.FromName(@"DragEntry");
        private readonly IIcon _iconEdit = AbstractIcon.FromName(@"EditItem");
        private readonly IIcon _iconYank = AbstractIcon.FromName(@"YankItem");
        private readonly IIcon _iconMake = AbstractIcon.FromName(@"InsertItem");
        private readonly IIcon _iconPath = AbstractIcon.FromName(@"InsertPath");
        /// <summary>
        /// Meta editor state: the form, the nested grid inside it and the entry being edited are
        /// set together in ShowMetaEditor and cleared together in MetaFormClosingHandler, so at
        /// most one editor form exists per control.
        /// </summary>
        private Form? _metaEditorForm;
        private GridControl? _metaEditorGrid;
        private GridEntry? _metaEditorEntry;

        /// <summary>
        /// Shared constructor that every public constructor chains to, so event wiring happens once
        /// per instance; the mode chooses tree editing (paths plus values) or flat list editing.
        /// </summary>
        private GridControl(GridMode mode)
        {
            // All three fonts are monospaced; DataFont is also used to measure character boxes
            // when hover tooltips locate a parse error under the pointer.
            _entries = new GridEntries(mode)
            {
                DataFont = StandardFonts.Mono(FontSize.Normal, FontStyle.None),
                PathFont = StandardFonts.Mono(FontSize.Normal, FontStyle.Bold),
                InfoFont = StandardFonts.Mono(FontSize.Normal, FontStyle.Italic)
            };

            // Focus is needed for KeyDown and TextInput to arrive, and DrawHandler only paints the
            // caret while the control has focus.
            CanFocus = true;

            Draw += DrawHandler;
            SizeChanged += (sender, e) =>
            {
                // Layout never goes below 100 by 20, so a control collapsed to width 0 is still
                // laid out as if it were 100 wide.
                _entries.Width = Math.Max(Width, 100);
                _entries.Height = Math.Max(Height, 20);
                _entries.PerformLayout();
            };

            MouseDown += MouseDownHandler;
            MouseMove += MouseMoveHandler;
            MouseUp += MouseUpHandler;
            MouseDoubleClick += MouseDoubleClickHandler;
            MouseLeave += (_, e) =>
            {
                // Hover and yanker are cleared only when no button or modifier is held, so leaving
                // the control mid-drag or while holding a key keeps that state.
                if (e.Buttons == 0 && e.Modifiers == 0)
                {
                    // The non-short-circuit | makes both clear calls run; with || the yanker would
                    // stay when the hover had already been cleared.
                    if (_entries.ClearHover() | _entries.ClearYanker())
                        Invalidate();
                }
            };
            KeyDown += KeyDownHandler;
            TextInput += TextInputHandler;
            MouseDwell += MouseDwellHandler; MouseDwellDelay = TimeSpan.FromMilliseconds(800);

            // Every content change reported by the collection repaints the control and is
            // forwarded to StateModified subscribers.
            _entries.Modified += (_, __) =>
            {
                Invalidate();
                OnModified();
            };
            UnLoad += (sender, e) =>
            {
                // Closes the meta editor form, if one is open, when this control is unloaded.
                _metaEditorForm?.Close();
            };
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GridControl"/> class to edit tree data.
        /// </summary>
        public GridControl(ITree tree, ITypeAssistant? assistant = null, IPresets? presets = null)
            : this(GridMode.Tree)
        {
            // Presets is assigned before LoadContent; the assistant is the explicit one, else the
            // tree's own, else a new GenericAssistant.
            Presets = presets;
            Assistant = assistant ?? tree.TypeAssistant ?? new GenericAssistant(true);
            _entries.LoadContent(tree, Assistant, presets);
            // Supplies the entry whenever the collection asks for a new one; new values share this
            // grid's assistant and presets.
            _entries.CreateEntry += (_, e) =>
            {
                e.Entry = new DataEntry(Assistant, Presets, null);
            };

            // Lays out at a provisional width of 200, then uses the resulting IdealSize as the
            // control's starting size.
            _entries.Width = 200;
            _entries.PerformLayout();
            Width = _entries.IdealSize.Width;
            Height = _entries.IdealSize.Height;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GridControl"/> class to edit meta data.
        /// </summary>
        public GridControl(MetaData data)
            : this(GridMode.List)
        {
            _entries.LoadContent(data);
            _entries.CreateEntry += (_, e) =>
            {
                // New meta rows start as a Comment record with a null value.
                e.Entry = new MetaEntry(StandardNames.Record.Comment, MetaValue.Null);
            };

            _entries.Width = 300;
            _entries.PerformLayout();
            Width = _entries.IdealSize.Width;
            Height = _entries.IdealSize.Height;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GridControl"/> class to edit meta data.
        /// </summary>
        public GridControl(IEnumerable<GridEntry> entries, Func<GridEntry>? createNew)
            : this(GridMode.List)
        {
            _entries.LoadContent(entries);
            // The CreateEntry handler is attached only when a factory is given.
            if (createNew != null)
            {
                _entries.CreateEntry += (_, e) =>
                {
                    e.Entry = createNew();
                };
            }

            _entries.Width = 300;
            _entries.PerformLayout();
            Width = _entries.IdealSize.Width;
            Height = _entries.IdealSize.Height;
        }

        /// <summary>
        /// Reuses an existing nested grid for another entry's meta data; the client size only grows
        /// to fit, e.g. a 300x200 client with an ideal size of 250x260 becomes 300x260.
        /// </summary>
        internal void LoadNewMeta(MetaData data)
        {
            _entries.LoadContent(data);
            _entries.PerformLayout();
            ClientSize = Size.Max(ClientSize, _entries.IdealSize);
        }

        /// <summary>
        /// True while the command modifier is held, read from the live keyboard state rather than
        /// from event arguments, so hover cursors and press handling see the same value.
        /// </summary>
        private static bool CanYank => Keyboard.Modifiers.HasCommand();

        private void MouseDwellHandler(object? sender, MouseDwellEventArgs e)
        {
            // The top 20 units count as the title band only when a title exists; otherwise that
            // area is hit-tested like any other.
            if (!string.IsNullOrEmpty(_entries.Title))
            {
                if (e.ContentPoint.Y <= 20)
                {
                    if (!string.IsNullOrWhiteSpace(_entries.TitleTooltip))
                    {
                        Frame.Show(null, _entries.Title, _entries.TitleTooltip, false, false);
                    }
                    // Returns even when the title tooltip is blank, so dwelling on the title never
                    // falls through to an entry below it.
                    return;
                }
            }

            var hit = _entries.HitAt(e.ContentPoint);
            if (hit.Index < 0)
                return;

            // On a MakeEntry only the Name part (add item) and, when HasMeta, the Meta part (add
            // path) show tooltips; other parts show nothing.
            if (hit.Entry is MakeEntry make)
            {
                if (hit.Part == EntryPart.Name)
                {
                    Frame.Show(_iconMake, "Add New Item", "Add a new value to the end of this list.");
                    return;
                }
                if (hit.Part == EntryPart.Meta && make.HasMeta)
                {
                    Frame.Show(_iconPath, "Add New Path", "Begin a new list of values here by inserting a path.");
                    return;
                }
            }
            else
            {
                // Part None on a data entry is the drag handle, matching MouseDownPrimary where a
                // press there selects and arms reordering.
                if (hit.Part == EntryPart.None)
                {
                    Frame.Show(_iconDrag, "Drag Entry", "Select and drag this entry to a new location.");
                    return;
                }
                if (hit.Part == EntryPart.Name)
                {
                    MouseHoverName(hit.Entry, e.ContentPoint.X);
                    return;
                }
                if (hit.Part == EntryPart.Item)
                {
                    MouseHoverItem(hit.Entry, e.ContentPoint.X);
                    return;
                }
                if (hit.Part == EntryPart.Icon)
                {
                    Frame.Show(hit.Entry.Icon, hit.Entry.IconTitle, hit.Entry.IconMessage);
                    return;
                }
                if (hit.Part == EntryPart.Pick)
                {
                    Frame.Show(null, "Pick Value", "Pick a new value for this entry.");
                    return;
                }
                if (hit.Part == EntryPart.Meta)
                {
                    Frame.Show(null, "Edit Meta", "Edit the meta data for this value.");
                    return;
                }
            }
        }

        /// <summary>
        /// Tooltip precedence for mutable names: a parse error under the pointer, then the yank
        /// hint when a yanker exists, then the plain edit hint; immutable names get the select
        /// hint.
        /// </summary>
        private void MouseHoverName(GridEntry entry, float mouseX)
        {
            if (entry.Name.Mutable)
            {
                if (!entry.Name.CurrentState.Success)
                {
                    var boxes = entry.NameCharacters(_entries.DataFont);
                    // The error span is clamped to the text, e.g. with 5 character boxes, Start -1
                    // and After 9 give start 0 and end 4, so left is boxes[0].Left and right is
                    // X(boxes, 5), the right edge of the last box.
                    int start = Math.Max(entry.Name.CurrentState.Start, 0);
                    int end = Math.Min(entry.Name.CurrentState.After, boxes.Length - 1);
                    float left = X(boxes, start);
                    float right = X(boxes, end + 1);
                    if (mouseX >= left && mouseX <= right)
                    {
                        Frame.Show(StandardIcons.Delete(null), "Incorrect Name", entry.Name.CurrentState.Error, false, true);
                        return;
                    }
                }
                // The yanker is set by CreateYanker during plain mouse moves, so this hint follows
                // the last hover position.
                if (_entries.Yanker is not null)
                {
                    Frame.Show(_iconYank, "Yank Value", $"Hold the {(HostUtils.RunningOnOSX ? "Command ⌘" : "Ctrl")} key to drag the digits of this number directly.", new LazyStrings($"Increment at current digit equals ±{_entries.Yanker.Increment}"));
                    return;
                }
                else
                {
                    Frame.Show(_iconDrag, "Edit Name", "Edit the textual representation of this name.");
                    return;
                }
            }
            else
            {
                Frame.Show(_iconEdit, "Select Name", "Select the text in the entry name.");
            }
        }

        /// <summary>
        /// Same precedence as MouseHoverName, except an immutable item shows no tooltip at all.
        /// </summary>
        private void MouseHoverItem(GridEntry entry, float mouseX)
        {
            if (entry.Item.Mutable)
            {
                if (!entry.Item.CurrentState.Success)
                {
                    var boxes = entry.ItemCharacters(_entries.DataFont);
                    int start = Math.Max(entry.Item.CurrentState.Start, 0);
                    int end = Math.Min(entry.Item.CurrentState.After, boxes.Length - 1);
                    float left = X(boxes, start);
                    float right = X(boxes, end + 1);
                    if (mouseX >= left && mouseX <= right)
                    {
                        Frame.Show(StandardIcons.Delete(null), "Incorrect Notation", entry.Item.CurrentState.Error, false, true);
                        return;
                    }
                }
                if (_entries.Yanker is not null)
                {
                    Frame.Show(_iconYank, "Yank Value", $"Hold the {(HostUtils.RunningOnOSX ? "Command ⌘" : "Ctrl")} key to drag the digits of this number directly.", new LazyStrings($"Increment at current digit equals ±{_entries.Yanker.Increment}"));
                    return;
                }
                else
                {
                    Frame.Show(_iconDrag, "Edit Value", "Edit the textual representation of this value.");
                    return;
                }
            }
        }

        private void MouseDownHandler(object? sender, MouseEventArgs e)
        {
            // Only single-button states are handled; a press with several buttons down matches
            // neither branch.
            if (e.Buttons == MouseButtons.Primary)
            {
                MouseDownPrimary(e);
            }
            else if (e.Buttons == MouseButtons.Alternate)
            {
                MouseDownAlternate(e);
            }
        }

        private void MouseDownPrimary(MouseEventArgs e)
        {
            // Stored so a later move can measure the drag distance from the press.
            _mouseDown = e.Location;
            e.Handled = true;

            var hit = _entries.HitAt(e.Location);

            // A press outside every entry ends any interaction mode; when the control's selection
            // mode is Promote, it also clears both row and text selection, and the single | makes
            // both clears run.
            if (hit.Index < 0)
            {
                _entries.UI = InterfaceMode.None;
                if (this.SelectionMode() == SelectionMode.Promote && (_entries.DeselectAllEntries() | _entries.DeselectAllText()))
                {
                    Invalidate();
                }
                return;
            }
            // A press on the drag handle updates row selection using the click's modifiers;
            // reordering is only armed here and starts in MouseMovePrimary once the pointer passes
            // the threshold.
            if (hit.Part == EntryPart.None)
            {
                if (_entries.SelectOneEntry(hit.Entry, e.SelectionMode()))
                    Invalidate();
                if (_entries.SelectedCount > 0 && e.SelectionMode() == SelectionMode.Promote)
                {
                    Cursor = Cursors.Move;
                    _entries.UI = InterfaceMode.BeginReorder;
                }
                return;
            }
            else if (hit.Entry is MakeEntry)
            {
                HandleMouseDownMakeEntry(hit);
            }
            else
            {
                HandleMouseDownDataEntry(hit, e);
            }
            Invalidate();
        }

        private void HandleMouseDownMakeEntry(GridEntries.Hit hit)
        {
            // On a MakeEntry the Name part inserts a data item and the Meta part inserts a path,
            // both at the hit's index.
            if (hit.Part == EntryPart.Name)
            {
                _entries.MakeDataEntry(hit.Index);
            }
            else if (hit.Part == EntryPart.Meta)
            {
                _entries.MakePathEntry(hit.Index);
            }
        }

        private void HandleMouseDownDataEntry(GridEntries.Hit hit, MouseEventArgs e)
        {
            // Row selection is dropped before any text, pick or meta action on a data entry.
            _entries.DeselectAllEntries();

            if (hit.Part == EntryPart.Name || hit.Part == EntryPart.Item)
            {
                // Yanking is armed only if a yanker exists and the command modifier is held;
                // otherwise the press places the caret at the clicked character and arms text
                // selection.
                if (_entries.Yanker is not null && CanYank)
                {
                    _entries.UI = InterfaceMode.BeginYank;
                }
                else
                {
                    var field = GridEntries.Field.None;
                    if (hit.Part == EntryPart.Name)
                        field = GridEntries.Field.Name;
                    else if (hit.Part == EntryPart.Item)
                        field = GridEntries.Field.Item;
                    if (field != GridEntries.Field.None)
                    {
                        var pos = new GridEntries.Pos(hit.Index, field, hit.Character);
                        _entries.PlaceCaret(pos, e.SelectionMode());
                        _entries.UI = InterfaceMode.BeginSelect;
                    }
                }
            }
            else if (hit.Part == EntryPart.Pick)
            {
                if (hit.Entry.CanPick)
                {
                    hit.Entry.RunPick();
                }
            }
            else if (hit.Part == EntryPart.Meta)
            {
                // Opens the owned meta editor, or retargets it at this entry.
                ShowMetaEditor(hit.Entry);
            }
            Invalidate();
        }

        private void MouseDownAlternate(MouseEventArgs e)
        {
        }

        private void MouseMoveHandler(object? sender, MouseEventArgs e)
        {
            // Recorded on every move, even with no button down, because MouseMovePrimary compares
            // it to _mouseDown.
            _mouseMove = e.Location;
            if (e.Buttons == MouseButtons.None)
            {
                MouseMoveNone(e);
            }
            else if (e.Buttons == MouseButtons.Primary)
            {
                MouseMovePrimary(e);
            }
        }

        private void MouseMoveNone(MouseEventArgs e)
        {
            // Hover pass: the yanker is refreshed while over any entry and cleared elsewhere;
            // hover state and cursor then follow the hit part.
            var hit = _entries.HitAt(e.Location);

            if (hit.Entry != null)
            {
                if (_entries.CreateYanker(e.Location))
                    Invalidate();
            }
            else
            {
                if (_entries.ClearYanker())
                    Invalidate();
            }
            if (hit.Entry == null)
            {
                Cursor = Cursors.Default;
                if (_entries.ClearHover())
                    Invalidate();
            }
            else
            {
                if (_entries.UpdateHover(e.Location))
                    Invalidate();

                // Cursor map: make-entry buttons get a pointer, drag handles a move cursor, text
                // an I-beam, or a vertical split when yanking is possible.
                if (hit.Entry is MakeEntry)
                {
                    if (hit.Part == EntryPart.Name || hit.Part == EntryPart.Meta)
                    {
                        Cursor = Cursors.Pointer;
                    }
                    else
                    {
                        Cursor = Cursors.Default;
                    }
                }
                else if (hit.Part == EntryPart.None)
                {
                    Cursor = Cursors.Move;
                }
                else if (hit.Part == EntryPart.Name || hit.Part == EntryPart.Item)
                {
                    if (_entries.Yanker is not null && CanYank)
                    {
                        Cursor = Cursors.VerticalSplit;
                    }
                    else
                    {
                        Cursor = Cursors.IBeam;
                    }
                }
                else
                {
                    Cursor = Cursors.Default;
                }
            }
        }

        private void MouseMovePrimary(MouseEventArgs e)
        {
            e.Handled = true;
            // Promotion happens once the pointer is more than 3 units from the press; e.g. a press
            // at (10,10) and a move to (12,12) is about 2.83 and stays armed, while (13,13) is
            // about 4.24 and promotes.
            if (_mouseDown.Distance(_mouseMove) > 3)
            {
                if (_entries.UI == InterfaceMode.BeginSelect)
                {
                    _entries.UI = InterfaceMode.Selecting;
                }
                else if (_entries.UI == InterfaceMode.BeginReorder)
                {
                    // For the switch below to keep the drag going, BeginEntryDrag and BeginYank
                    // must move UI into Reordering or Yanking.
                    _entries.BeginEntryDrag(e.Location);
                }
                else if (_entries.UI == InterfaceMode.BeginPan)
                {
                    _entries.UI = InterfaceMode.Panning;
                }
                else if (_entries.UI == InterfaceMode.BeginYank)
                {
                    _entries.BeginYank(e.Location);
                }
            }

            // Continues the active mode on this and every later move; each continue call reports
            // whether a repaint is needed.
            switch (_entries.UI)
            {
                case InterfaceMode.Selecting:
                    if (HandleBlockSelection(e))
                        Invalidate();
                    break;
                case InterfaceMode.Reordering:
                    if (_entries.ContinueEntryDrag(e.Location))
                        Invalidate();
                    break;
                case InterfaceMode.Yanking:
                    if (_entries.ContinueYank(e.Location))
                        Invalidate();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Extends the text selection to the character under the pointer with Include mode; it
        /// returns true every time, so each selecting move repaints even when the pointer is over
        /// neither field.
        /// </summary>
        private bool HandleBlockSelection(MouseEventArgs e)
        {
            var hit = _entries.HitAtText(e.Location);
            if (hit.Part == EntryPart.Name)
            {
                var p = new GridEntries.Pos(hit.Index, GridEntries.Field.Name, hit.Character);
                _entries.PlaceCaret(p, SelectionMode.Include);
            }
            else if (hit.Part == EntryPart.Item)
            {
                var p = new GridEntries.Pos(hit.Index, GridEntries.Field.Item, hit.Character);
                _entries.PlaceCaret(p, SelectionMode.Include);
            }
            Invalidate();
            return true;
        }

        private void MouseUpHandler(object? sender, MouseEventArgs e)
        {
            if (e.Buttons == MouseButtons.Primary)
            {
                MouseUpPrimary(e);
            }
            else if (e.Buttons == MouseButtons.Alternate)
            {
                MouseUpAlternate(e);
            }
        }

        private void MouseUpPrimary(MouseEventArgs e)
        {
            // Every mode returns to None on release; only yanking and reordering have extra work
            // before that.
            switch (_entries.UI)
            {
                case InterfaceMode.BeginSelect:
                case InterfaceMode.Selecting:
                    _entries.UI = InterfaceMode.None;
                    break;

                case InterfaceMode.BeginPan:
                case InterfaceMode.Panning:
                    _entries.UI = InterfaceMode.None;
                    break;
                case InterfaceMode.BeginYank:
                case InterfaceMode.Yanking:
                    // After the yank ends, the yanker is rebuilt at the release point so the hover
                    // hint matches the changed value.
                    _entries.EndYank();
                    _entries.CreateYanker(e.Location); // refresh
                    _entries.UI = InterfaceMode.None;
                    ReleaseMouseCapture();
                    break;
                case InterfaceMode.BeginReorder:
                    _entries.UI = InterfaceMode.None;
                    break;
                case InterfaceMode.Reordering:
                    // The cursor and mode are reset before EndEntryDrag drops the dragged entries
                    // at the release location.
                    Cursor = Cursors.Default;
                    _entries.UI = InterfaceMode.None;
                    _entries.EndEntryDrag(e.Location);
                    Invalidate();
                    break;
                case InterfaceMode.Button:
                    _entries.UI = InterfaceMode.None;
                    break;
            }
            Invalidate();
        }

        private void MouseUpAlternate(MouseEventArgs e)
        {
        }

        private void MouseDoubleClickHandler(object? sender, MouseEventArgs e)
        {
            // Selects the word under a double-click and marks the event handled.
            if (_entries.SelectWord(e.Location))
                Invalidate();
            e.Handled = true;
        }

        private void KeyDownHandler(object? sender, KeyEventArgs e)
        {
            // Repaints after every key press, whether or not the collection used it; text input
            // below repaints only when HandleTextInput reports a change.
            _entries.HandleKeyPress(e);
            Invalidate();
        }

        private void TextInputHandler(object? sender, TextInputEventArgs e)
        {
            if (_entries.HandleTextInput(e))
            {
                Invalidate();
            }
        }

        /// <summary>
        /// Occurs when the content has changed and may need to be retrieved again.
        /// </summary>
        public event EventHandler? StateModified;
        private void OnModified()
        {
            // Raised both for changes inside this grid's collection and when edits in the meta
            // editor are written back to an entry.
            StateModified?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Gets the title for this instance.
        /// </summary>
        public string TitleText => _entries.Title;

        /// <summary>
        /// Gets the title tooltip for this instance.
        /// </summary>
        public string TitleTooltip => _entries.TitleTooltip;

        /// <summary>
        /// Sets a new title for this instance.
        /// </summary>
        public void SetTitle(string? title, string? tooltip)
        {
            // Title and tooltip affect layout (the title band checked in MouseDwellHandler), so
            // layout is redone before the repaint.
            _entries.Title = title;
            _entries.TitleTooltip = tooltip;
            _entries.PerformLayout();
            Invalidate();
        }

        /// <summary>
        /// Gets the presets manager. This may be null.
        /// </summary>
        public IPresets? Presets { get; }

        /// <summary>
        /// Gets the type assistant. This is null unless <see cref="GridControl"/>
        /// was initialized with an <see cref="ITree"/> instance.
        /// </summary>
        public ITypeAssistant? Assistant { get; }

        /// <summary>
        /// Gets or sets the switch that when set to true, will reveal buttons those values containing presets.
        /// </summary>
        public bool ShowPickButtons
        {
            get => _entries.ShowPickButtons;
            set
            {
                // An unchanged value returns early, so no layout or repaint is done.
                if (_entries.ShowPickButtons == value)
                    return;
                _entries.ShowPickButtons = value;
                _entries.PerformLayout();
                Invalidate();
            }
        }

        /// <summary>
        /// Gets or sets the switch that when set to true, will reveal meta buttons for all data.
        /// </summary>
        public bool ShowMetaButtons
        {
            get => _entries.ShowMetaButtons;
            set
            {
                if (_entries.ShowMetaButtons == value)
                    return;
                _entries.ShowMetaButtons = value;
                _entries.PerformLayout();
                Invalidate();
            }
        }

        /// <summary>
        /// Gets the ideal size at which to show this instance.
        /// </summary>
        public Size IdealSize => _entries.IdealSize;

        /// <summary>
        /// Gets all entries contained by this instance.
        /// </summary>
        public IEnumerable<GridEntry> Entries => _entries.Entries;

        /// <summary>
        /// Gets a tree of all data associated with this instance. This may be null.
        /// Use the <see cref="Entries"/> property to inspect the modified entries.
        /// </summary>
        public ITree? ModifiedTree
        {
            get
            {
                // Entries are walked in order: data entries collect values, and each path entry
                // closes the current group under the previous path and starts a new one. Values
                // before the first path go under Path.Zero, but only if there are any. A path with
                // nothing after it still yields an empty twig.
                if (_entries.Mode != GridMode.Tree)
                    return null;
                var dic = new Dictionary<Path, ITwig>();
                Path? path = null;
                var pears = new List<IPear>();
                void Merge()
                {
                    var twig = Garden.ITwigFromPears(pears);
                    if (path is null)
                    {
                        if (pears.Count > 0)
                        {
                            dic.Add(Path.Zero, twig);
                        }
                    }
                    else
                    {
                        // A repeated path is merged rather than added twice, e.g. [a, b, P, c, P,
                        // d] gives Path.Zero holding a and b, and P holding the merge of twig(c)
                        // and twig(d).
                        if (dic.TryGetValue(path, out var other))
                        {
                            dic.Remove(path);
                            dic.Add(path, Garden.MergeTwigs([other, twig]));
                        }
                        else
                        {
                            dic.Add(path, twig);
                        }
                    }
                }
                foreach (var existing in _entries.Entries)
                {
                    if (existing is DataEntry data)
                    {
                        // LastValidState is used, so an entry whose text does not currently parse
                        // contributes its previous valid value.
                        var state = data.ItemT.LastValidState;
                        IPear? pear = state.Value;
                        var text = state.Underlying;
                        if (pear != null && data.IncludeUserText)
                        {
                            // When IncludeUserText is set, the entry's underlying text is stored
                            // on the value as a UserText meta record.
                            var modified = pear.Meta + (StandardNames.Record.UserText, (MetaValue)text);
                            pear = pear.WithMeta(modified);
                        }
                        pears.Add(pear);
                    }
                    else if (existing is PathEntry pathEntry)
                    {
                        Merge();
                        var state = pathEntry.ItemT.LastValidState;
                        // A path entry with no valid value groups the values after it under
                        // Path.Zero.
                        path = state.Value ?? Path.Zero;
                        pears.Clear();
                    }
                }
                Merge();
                var paths = dic.Keys.ToArrayUnsafe();
                var twigs = dic.Values.ToArrayUnsafe();
                // Array.Sort with keys and items sorts the paths and keeps each twig aligned with
                // its path.
                Array.Sort(paths, twigs);
                return Garden.ITreeFromITwigs(new Paths(paths), twigs);
            }
        }

        public MetaData? ModifiedMetaData
        {
            get
            {
                // Only list-mode grids produce meta data, and entries that are not MetaEntry are
                // skipped.
                if (_entries.Mode != GridMode.List)
                    return null;
                var dic = new List<(MetaName, MetaValue)>(_entries.Count);
                var names = new HashSet<MetaName>();
                foreach (var existing in _entries.Entries)
                {
                    if (existing is MetaEntry meta)
                    {
                        var state = meta.NameT.LastValidState;
                        // The first record with a given name wins and order is kept, e.g. (A,1),
                        // (B,2), (A,3) yields (A,1), (B,2).
                        if (names.Add(state.Value))
                        {
                            dic.Add((state.Value, meta.ItemT.LastValidState.Value));
                        }
                    }
                }
                return new MetaData(dic.ToArray());
            }
        }

        private void DrawHandler(object? sender, ControlDrawEventArgs e)
        {
            // Layers are painted in order, each over the previous, so dragged entries end up on
            // top; a new palette is built on every paint.
            var palette = new GridPalette();

            _entries.DrawTitle(e.Graphics.ContentContext, palette);

            _entries.DrawFixedEntries(e.Graphics.ContentContext, palette);

            _entries.DrawGridLines(e.Graphics.ContentContext, palette);

            if (HasFocus)
                _entries.DrawCaret(e.Graphics.ContentContext, palette);

            _entries.DrawYanker(e.Graphics.ContentContext, palette);

            _entries.DrawBin(e.Graphics.ContentContext, palette);

            _entries.DrawDraggedEntries(e.Graphics.ContentContext, palette);
        }

        /// <summary>
        /// Returns the left edge of a character box; an index past the end maps to the last box's
        /// right edge and a negative one to the first box's left edge, e.g. with 3 boxes X(boxes,
        /// 3) is boxes[2].Right.
        /// </summary>
        private static float X(RectangleF[] boxes, int index)
        {
            if (index >= boxes.Length)
                return boxes.Last().Right; // after everything
            if (index < 0)
                return boxes[0].Left; // before anything
            return boxes[index].Left;
        }

        private void ShowMetaEditor(GridEntry entry)
        {
            // A null entry closes the editor; entries without editable meta, or the entry already
            // shown, change nothing.
            if (entry is null)
            {
                _metaEditorForm?.Close();
                return;
            }
            if (!entry.HasMeta)
                return;
            if (!entry.CanEditMeta)
                return;
            if (entry == _metaEditorEntry)
                return;

            _metaEditorEntry = entry;
            // The nested grid is built once per editor lifetime; later calls reload it with the
            // new entry's meta data.
            if (_metaEditorGrid == null)
            {
                _metaEditorGrid = new GridControl(entry.MetaData);
                // Edits in the nested grid are written back through MetaGridStateHandler.
                _metaEditorGrid.StateModified += MetaGridStateHandler;
            }
            else
            {
                _metaEditorGrid.LoadNewMeta(entry.MetaData);
            }
            UpdateMetaEditorLabel();

            // An existing form stays open and simply shows the retargeted grid and title.
            if (_metaEditorForm == null)
            {
                _metaEditorForm = new Form()
                {
                    ShowInTaskbar = false,
                    ShowActivated = true,
                    Title = "Entry meta data",
                    Content = _metaEditorGrid
                };
                _metaEditorForm.Owner = ParentWindow;
                _metaEditorForm.Closing += MetaFormClosingHandler;
                _metaEditorForm.Owner = ParentWindow;
                _metaEditorForm.Show();
            }
        }

        private void MetaGridStateHandler(object? sender, EventArgs e)
        {
            // The entry is checked again before writing because it may have been removed, or its
            // meta made read-only, while the editor stayed open.
            var grid = _metaEditorGrid;
            var entry = _metaEditorEntry;
            if (grid == null)
                return;
            if (entry == null)
                return;
            if (!_entries.Contains(entry, out _))
                return;
            if (!entry.HasMeta)
                return;
            if (!entry.CanEditMeta)
                return;
            // Copies the nested grid's whole rebuilt meta data onto the entry, then notifies
            // subscribers and repaints.
            entry.MetaData = grid.ModifiedMetaData;
            OnModified();
            Invalidate();
        }

        private void MetaFormClosingHandler(object? sender, EventArgs e)
        {
            // Unsubscribes and clears all editor state, so the next ShowMetaEditor builds a fresh
            // grid and form.
            if (_metaEditorForm != null)
            {
                _metaEditorForm.Closing -= MetaFormClosingHandler;
            }
            if (_metaEditorGrid != null)
            {
                _metaEditorGrid.StateModified -= MetaGridStateHandler;
            }
            _metaEditorForm = null;
            _metaEditorGrid = null;
            _metaEditorEntry = null;
        }

        private void UpdateMetaEditorLabel()
        {
            // Builds the editor title from the nearest path entry above the edited entry.
            var grid = _metaEditorGrid;
            var entry = _metaEditorEntry;
            if (grid == null)
                return;
            if (entry == null)
            {
                grid.SetTitle(@"Missing entry!", @"The entry associated with this meta data is no longer available.");
                return;
            }

            // If the edited entry is not found among this grid's entries, the title falls back to
            // "Missing entry!".
            var currentPath = @"{undefined}";
            foreach (var existing in _entries.Entries)
            {
                if (existing is PathEntry path)
                {
                    // Uses the path's current state; if that state or its value is null, the
                    // previous label is kept.
                    currentPath = path.ItemT.CurrentState?.Value?.ToString() ?? currentPath;
                }
                else if (existing == entry)
                {
                    // The tooltip uses a one-based ordinal, e.g. an entry with Index 2 is
                    // described as the third item.
                    grid.SetTitle($@"Item {entry.Index} at {currentPath}", $"This meta data is associated with the {(entry.Index + 1).ToEnglishOrdinal()} item under path {currentPath}.");
                    return;
                }
            }
            grid.SetTitle(@"Missing entry!", @"The entry associated with this meta data is no longer available.");
        }
    }
}
