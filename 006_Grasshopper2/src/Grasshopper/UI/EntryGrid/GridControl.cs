/*
 * Shows and edits data as a scrollable grid of rows, built either from a data tree (tree mode: a
 * path row followed by its data rows) or from a flat list such as metadata name and value pairs
 * (list mode). The constructors turn the source into GridEntry rows, add "make" rows through
 * InsertMakeEntries, and assign indices and rectangles in LayoutEntries. Mouse and keyboard
 * handlers then move through a UiMode state machine (selecting, block-selecting text, yanking
 * digits, reordering or dropping rows on the recycle bin) and edit the active row's EditField.
 * After each structural change the grid re-lays its rows, refreshes the meta editor title and
 * raises StateModified, and callers read ModifiedTree or ModifiedMetaData to rebuild the data.
 * Each row's metadata can be edited in a floating form that holds a nested list-mode GridControl,
 * and that grid's StateModified writes the changes back into the row.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper.Data;
using Grasshopper.Data.Meta;
using Grasshopper.Extensions;
using Grasshopper.Parameters;
using Grasshopper.Types.Assistant;
using Grasshopper.UI.Animation;
using Grasshopper.UI.Flex;
using Grasshopper.UI.Icon;
using Grasshopper.UI.Icon.Vector;
using Grasshopper.UI.Tooltip;
using Prose;
using Rhino.Runtime;

namespace Grasshopper.UI.EntryGrid
{
  /// <summary>
  /// All rows live in one list in display order, and each row's own Layout rectangles drive both
  /// hit testing and drawing.
  /// </summary>
  public sealed class GridControl : FlexControl
  {
    /// <summary>
    /// Fixed at construction: Tree mode adds path rows and path-insert buttons, while List mode is
    /// used for metadata and Populate.
    /// </summary>
    private readonly GridMode                                     _mode;
    /// <summary>
    /// Rows in display order, including MakeEntry rows. InsertMakeEntries removes and re-adds those
    /// make rows whenever the structure is rebuilt.
    /// </summary>
    private readonly List<GridEntry>                              _entries= [];
    /// <summary>
    /// Current interaction state. Each Begin* state turns into its active state once the drag
    /// passes 3 px in MouseMovePrimary, and MouseUpPrimary resets every state to None.
    /// </summary>
    private UiMode                                                _uiMode = UiMode.None;
    /// <summary>
    /// Where the last primary press happened. Selection, caret placement and make-row button checks
    /// all test against this point, not the live pointer.
    /// </summary>
    private PointF                                                _mouseDown;
    /// <summary>
    /// Last pointer location, used for drag distances, the drop target and the insertion marker
    /// while reordering.
    /// </summary>
    private PointF                                                _mouseMove;
    /// <summary>
    /// The hovered entry, the digit helper for the digit under the pointer, and the frame around
    /// that digit. The default tuple means no digit is hovered.
    /// </summary>
    private (GridEntry, Yanker?, RectangleF)                      _yanker = (null, null, default);
    /// <summary>
    /// Hovered row index and box, or (-1, None) when the pointer is outside every row.
    /// </summary>
    private (int, LayoutBox)                                      _entryAndBox;
    /// <summary>
    /// Row height in pixels. It is also the width of the icon, pick and meta columns and the height
    /// of the title row.
    /// </summary>
    private const int                                             EntryHeight = 20;
    /// <summary>
    /// Set during drawing by DrawRecycleBin and read on mouse-up to decide whether dragged rows
    /// were dropped on the bin. It is empty while the bin is hidden.
    /// </summary>
    private RectangleF                                            _binFrame;
    /// <summary>
    /// The meta editor form, its nested grid and the row whose metadata it shows. All three are
    /// cleared together when the form closes.
    /// </summary>
    private Form                                                  _metaEditorForm;
    private GridControl                                           _metaEditorGrid;
    private GridEntry                                             _metaEditorEntry;
    private readonly IIcon                                        _iconDrag      = AbstractIcon.FromName("DragEntry");
    private readonly IIcon                                        _iconEdit      = AbstractIcon.FromName("EditItem");
    private readonly IIcon                                        _iconYank      = AbstractIcon.FromName("YankItem");
    private readonly IIcon                                        _iconMake      = AbstractIcon.FromName("InsertItem");
    private readonly IIcon                                        _iconPath      = AbstractIcon.FromName("InsertPath");
    /// <summary>
    /// Time of the last press, key or text input. DrawActiveCaret measures from it to make the
    /// caret blink.
    /// </summary>
    private DateTime                                              _caretTime     = DateTime.UtcNow;
    private readonly IIcon                                        _iconBin       = AbstractIcon.FromName("RecycleBin");
    private readonly IIcon                                        _iconPick      = AbstractIcon.FromName("EntryPick");
    private readonly IIcon                                        _iconMeta      = AbstractIcon.FromName("EntryMeta");
    private readonly IIcon                                        _iconMetaEmpty = AbstractIcon.FromName("EntryMetaEmpty");
    /// <summary>
    /// The icon is chosen per platform so the hint shows the key the user is told to hold for
    /// yanking.
    /// </summary>
    private readonly IIcon                                        _iconScrubberKey = AbstractIcon.FromName(OnMac ? "CommandKeyBalloon" : "ControlKeyBalloon");
    /// <summary>
    /// Bin slide-in animation, from 0 (hidden) to 1 (fully raised). A reorder drag adds 1 and a
    /// drop adds 0.
    /// </summary>
    private Animated<float>                                       _binAnimation = Animators.Finished(0.0f, Duration.Normal, Motion.EaseOut);
    /// <summary>
    /// MouseMovePrimary feeds this 0 when the pointer is over the bin and 1 elsewhere.
    /// DrawRecycleBin uses the animated value as the desaturation amount, so the bin shows full
    /// colour only under the pointer.
    /// </summary>
    private Animated<float>                                       _binFading = Animators.Finished(1.0f, Duration.Fast, Motion.Linear);

    /// <summary>
    /// Shared setup for every public constructor: fonts, focus and all event handlers. The chaining
    /// constructors fill _entries afterwards.
    /// </summary>
    private GridControl(GridMode mode)
    {
      _mode = mode;
      DataFont     = StandardFonts.Mono(FontSize.Normal);
      PathFont     = StandardFonts.Mono(FontSize.Normal, FontStyle.Bold);
      InfoFont     = StandardFonts.Mono(FontSize.Normal, FontStyle.Italic);
      CanFocus     = true;
      Draw             += DrawHandler;
      // Column widths depend on Width, so every resize recomputes all row rectangles.
      SizeChanged      += (_, _) => LayoutEntries();
      MouseDown        += MouseDownHandler;
      MouseMove        += MouseMoveHandler;
      MouseUp          += MouseUpHandler;
      MouseDoubleClick += MouseDoubleClickHandler;
      MouseLeave       += MouseLeaveHandler;
      KeyUp            += KeyUpHandler;
      KeyDown          += KeyDownHandler;
      TextInput        += TextInputHandler;
      MouseHover       += MouseHoverHandler;
      MouseHoverDelay  =  TimeSpan.FromMilliseconds(800);
      // Closes the meta form with the grid. Closing runs MetaFormClosingHandler, which drops the
      // references to the form, its grid and its row.
      UnLoad           += (_, _) => _metaEditorForm?.Close();
    }

    /// <summary>
    /// Convert a <see cref="ITree"/> into a flat <see cref="GridControl"/> feedable
    /// through Eto's control stack.
    /// </summary>
    /// <param name="tree"></param>
    public GridControl(ITree tree, ITypeAssistant assistant = default, IPresets presets = default) : this(GridMode.Tree)
    {
      Presets   = presets;
      // Fallback chain for the assistant: the explicit argument, then the tree's own assistant,
      // then a generic assistant that only formats values with ToString.
      Assistant = assistant ?? tree.TypeAssistant ?? new GenericAssistant(true);
      // Rows added through make rows start with an empty pear.
      NewEntryDelegate = () => new DataEntry(Assistant, presets, Garden.IPearEmpty());
      // Data rows are added first so that InsertMakeEntries can place a make row in front of each
      // later path row.
      _entries.AddRange(TreeToEntries(tree, Assistant, presets));
      InsertMakeEntries();
      LayoutEntries();
      // Subscribes every row, the new make rows included, so any row edit raises StateModified.
      foreach (var putative in _entries)
        putative.Modified += (_, _) => OnModified();
      Width        = 200;
      // Height shows at most 30 rows plus 100 px. For example, one path with three items gives 4
      // rows plus 1 make row, so 5 * 20 + 100 = 200.
      Height       = Math.Min(_entries.Count, 30) * EntryHeight + 100;
    }

    /// <summary>
    /// Metadata editor grid in list mode. Rows added by the user start as a Comment name with a
    /// Null value.
    /// </summary>
    public GridControl(MetaData data) : this(MetaToEntries(data),
      makeNew: () => new MetaEntry(StandardNames.Record.Comment, MetaValue.Null))
    {
    }

    /// <summary>
    /// List-mode constructor shared by the metadata constructor and Populate. It runs the same
    /// fill, make-row and layout steps as the tree constructor.
    /// </summary>
    private GridControl(IEnumerable<GridEntry> entries, Func<GridEntry> makeNew) : this(GridMode.List)
    {
      NewEntryDelegate = makeNew;
      _entries.AddRange(entries);
      InsertMakeEntries();
      LayoutEntries();
      foreach (var putative in _entries)
        putative.Modified += (_, _) => OnModified();
      Width  = 300;
      Height = Math.Min(_entries.Count, 30) * EntryHeight + 100;
    }

    /// <summary>
    /// Generic factory for any GridEntry subtype. A Func&lt;T&gt; converts to Func&lt;GridEntry&gt;
    /// because delegate return types are covariant for reference types.
    /// </summary>
    public static GridControl Populate<T>(IEnumerable<T> entries, Func<T> makeNew) where T : GridEntry
      => new GridControl(entries, makeNew);

    /// <summary>
    /// Swaps the meta editor's rows for another entry's metadata without rebuilding the control or
    /// its form, repeating the constructor's fill, make-row and layout steps.
    /// </summary>
    private void LoadNewMeta(MetaData data)
    {
      _entries.Clear();
      _entries.AddRange(MetaToEntries(data));
      InsertMakeEntries();
      LayoutEntries();
      foreach (var putative in _entries)
        putative.Modified += (_, _) => OnModified();
      Invalidate();
    }

    /// <summary>
    /// Lazily yields, for each branch, one PathEntry and then one DataEntry per pear in that
    /// branch's twig.
    /// </summary>
    static IEnumerable<GridEntry> TreeToEntries(ITree tree, ITypeAssistant fallBackAssistant, IPresets presets)
    {
      for (int i = 0; i < tree.PathCount; i++)
      {
        yield return new PathEntry(tree.Paths[i]);
        foreach (IPear pear in tree.Twigs[i].Pears)
        {
          // Don't be too fancy: just get the assistant for the type of this item, and
          // then dig out type specific modules for validation and formatting.
          var assistant = fallBackAssistant;
          // An empty pear has no type to look up, so it keeps the fallback assistant. Lookups that
          // find nothing also fall back.
          if (!pear.IsEmpty) assistant = TypeAssistantServer.FindByType(pear.Type) ?? assistant;
          yield return new DataEntry(assistant, presets, pear);
        }
      }
    }

    /// <summary>
    /// One MetaEntry per name, in the order Names() returns them. Null or empty metadata yields
    /// nothing.
    /// </summary>
    static IEnumerable<GridEntry> MetaToEntries(MetaData data)
    {
      if (data.IsNullOrEmpty()) yield break;
      foreach (MetaName name in data.Names())
      {
        MetaValue value = data[name];
        yield return new MetaEntry(name, value);
      }
    }


    /// <summary>
    /// Returns the control's desired size, based on its original contents.
    /// </summary>
    public Size IdealSize
    {
      // Height is rows * 20 + 200, clipped to 200..1000; for example, 5 rows give 300. Width is
      // the widest row's text plus 20 px for each extra column, then 100 px more, clipped to
      // 300..1000.
      get
      {
        int height = (_entries.Count * EntryHeight + 200).Clip(200, 1000);

        int width = 0;
        foreach (var entry in _entries)
        {
          int thisWidth = 0;
          if (entry.HasName) thisWidth += (int) DataFont.MeasureString(entry.NameText.Text).Width;
          if (entry.HasItem) thisWidth += (int) DataFont.MeasureString(entry.ItemText.Text).Width;
          // Leaves room for the arrow drawn between the name and the item.
          if (entry.HasName && entry.HasItem) thisWidth = thisWidth + EntryHeight;
          if (entry.Icon   != null)           thisWidth += EntryHeight;
          if (entry.HasPick)                  thisWidth += EntryHeight;
          if (entry.HasMeta)                  thisWidth += EntryHeight;
          width = Math.Max(width, thisWidth);
        }
        width += 100; // A little more expansion would be nice.

        return new Size(width.Clip(300, 1000), height);
      }
    }

    /// <summary>
    /// Used to pick the platform's key name and icon for the yank hint.
    /// </summary>
    private static bool OnMac => HostUtils.RunningOnOSX;

    /// <summary>
    /// Yanking needs the control modifier held at the moment it is checked, so the cursor and hints
    /// change as soon as the key state changes.
    /// </summary>
    private static bool CanYank => Keyboard.Modifiers.HasControl();

    #region Meta editing and display

    /// <summary>
    /// Shows tooltips for the title row first, then by row kind and box. The order of the checks
    /// decides which tooltip wins, and the first match returns.
    /// </summary>
    void MouseHoverHandler(object sender, MouseHoverEventArgs e)
    {
      if (!string.IsNullOrEmpty(TitleText))
      {
        // The title occupies the top EntryHeight pixels only when TitleText is set, matching the
        // offset used in LayoutEntries.
        if (e.ContentPoint.Y <= EntryHeight)
        {
          if (!string.IsNullOrWhiteSpace(TitleTooltip))
            Frame.Show(null, TitleText, TitleTooltip);
          return;
        }
      }

      (int index, LayoutBox box) = EntryAt(e.ContentPoint);
      if (index < 0) return;
      GridEntry entry = _entries[index];

      switch (entry)
      {
        case MakeEntry makeEntry:
        {
          if (box == LayoutBox.Name)
          {
            Frame.Show(_iconMake, "Add New Item", "Add a new value to the end of this list.");
            return;
          }
          // On a make row, the meta box is the "{+}" add-path button drawn by DrawMakeEntry.
          if (box == LayoutBox.Meta && makeEntry.HasMeta)
          {
            Frame.Show(_iconPath, "Add New Path", "Begin a new list of values here by inserting a path.");
            return;
          }
        } break;
        default:
          if (entry.Layout.IndexBounds.Contains(e.ContentPoint))
          {
            Frame.Show(_iconDrag, "Drag Entry", "Select and drag this entry to a new location.");
            return;
          }
          if (entry.Layout.NameBounds.Contains(e.ContentPoint))
          {
            if (entry.HasName)
            {
              if (entry.CanEditName)
              {
                // A parse failure replaces the hint with the failure message, shown sticky so it
                // stays readable.
                if (entry.NameText.Failure is null)
                  Frame.Show(_iconDrag, "Edit Name", "Edit the textual representation of this name.");
                else Frame.Show(_iconDrag, "Edit Name", entry.NameText.Failure!.Message, sticky: true);
                return;
              }
              Frame.Show(_iconEdit, "Select Name", "Select the text in the entry name.");
              return;
            }
          }

          if (entry.Layout.ItemBounds.Contains(e.ContentPoint))
          {
            if (entry.HasItem)
            {
              if (entry.CanEditItem)
              {
                // A non-null yanker means the pointer is over a digit of an editable item, so the
                // tooltip offers yanking and names the step for that digit.
                var yanker = entry.DigitYanker(DataFont, e.ContentPoint.X);
                if (yanker is not null)
                {
                  Frame.Show(_iconYank, "Yank Value", $"Hold the {(OnMac ? "Command ⌘" : "Ctrl")} key to drag the digits of this number directly.",
                    new LazyStrings((LazyString)$"Increment at current digit equals ±{yanker.Increment}", null));
                  return;
                }
                if (entry.ItemText.Failure is null)
                  Frame.Show(_iconDrag, "Edit Value", "Edit the textual representation of this value.");
                else Frame.Show(_iconDrag, "Edit Value", entry.ItemText.Failure!.Message, sticky: true);
                return;
              }
              Frame.Show(_iconEdit, "Select Value", "Select the text in the entry value.");
              return;
            }
          }

          if (entry.Layout.IconBounds.Contains(e.ContentPoint))
          {
            IIcon icon = entry.Icon;
            if (icon is not null)
            {
              Frame.Show(icon, entry.IconTitle, entry.IconMessage);
              return;
            }
          }

          if (entry.Layout.PickBounds.Contains(e.ContentPoint))
          {
            if (entry.HasPick && entry.CanPick)
            {
              Frame.Show(_iconPick, "Pick Value", "Pick a new value via a custom interface.");
              return;
            }
          }

          if (entry.Layout.MetaBounds.Contains(e.ContentPoint))
          {
            if (entry.HasMeta && entry.CanEditMeta)
            {
              Frame.Show(_iconMeta, "Edit Meta", "Edit the meta data for this value.");
              return;
            }
          }

          break;
      }
    }

    /// <summary>
    /// A null entry closes the editor. Entries without editable metadata are ignored, the nested
    /// grid is created once and then reloaded, and the form is created only if none is open.
    /// </summary>
    void ShowMetaEditor(GridEntry entry)
    {
      if (entry is null)
      {
        _metaEditorForm?.Close();
        return;
      }
      if (!entry.HasMeta) return;
      if (!entry.CanEditMeta) return;
      // Compared by reference, so clicking the same row's meta button again does not reload its
      // rows.
      if (entry == _metaEditorEntry) return; // Already showing this entry.
      _metaEditorEntry = entry;

      if (_metaEditorGrid is null)
      {
        _metaEditorGrid = new GridControl(entry.MetaData);
        // Edits in the nested grid flow back to the row through MetaGridStateHandler.
        _metaEditorGrid.StateModified += MetaGridStateHandler;
      }
      else _metaEditorGrid.LoadNewMeta(entry.MetaData);
      UpdateMetaEditorLabel();

      if (_metaEditorForm is null)
      {
        var newForm = _metaEditorForm = new Form
        {
          ShowInTaskbar = false,
          Title         = "Entry meta data",
          Content       = _metaEditorGrid,
          ShowActivated = true
        };
        _metaEditorForm.Owner = ParentWindow;
        // Hooked so that closing the form by any means clears the editor fields and lets the next
        // ShowMetaEditor build a fresh form.
        _metaEditorForm.Closing += MetaFormClosingHandler;
        newForm.Owner = ParentWindow;
        _metaEditorForm.Show();
      }
    }

    /// <summary>
    /// On each nested-grid change, rebuilds the metadata from the nested grid and stores it on the
    /// row. It does this only while the row is still in this grid and still allows meta edits.
    /// </summary>
    private void MetaGridStateHandler(object sender, EventArgs e)
    {
      var grid = _metaEditorGrid;
      var assigned = _metaEditorEntry;
      if (grid is null || assigned is null) return;
      if (!_entries.Contains(assigned)) return; // Source entry no longer exists.
      if (!assigned.HasMeta) return;
      if (!assigned.CanEditMeta) return;
      assigned.MetaData = grid.ModifiedMetaData;
      Invalidate();
    }

    /// <summary>
    /// Unhooks both handlers and clears all three fields, so the next ShowMetaEditor starts over
    /// with a new grid and form.
    /// </summary>
    void MetaFormClosingHandler(object sender, EventArgs e)
    {
      if (_metaEditorForm is not null)
        _metaEditorForm.Closing -= MetaFormClosingHandler;
      if (_metaEditorGrid is not null)
        _metaEditorGrid.StateModified -= MetaGridStateHandler;
      _metaEditorForm  = null;
      _metaEditorGrid  = null;
      _metaEditorEntry = null;
    }

    /// <summary>
    /// Walks the rows in order, remembering the text of the latest path row, until it reaches the
    /// edited row. In list mode no path row exists, so the path stays "{undefined}".
    /// </summary>
    private void UpdateMetaEditorLabel()
    {
      var grid = _metaEditorGrid;
      var entry = _metaEditorEntry;
      if (grid is null) return;

      if (entry is null)
      {
        grid.SetTitle("Missing entry!", "The entry associated with this meta data is no longer available.");
        return;
      }

      string path = "{undefined}";
      foreach (var putative in _entries)
        {
        if (putative is PathEntry pathEntry)
          path = pathEntry.CurrentItem.Data?.ToString() ?? path;
        else if (putative == entry)
          {
          // Indices are zero based, so the tooltip names (Index + 1) as an English ordinal.
          grid.SetTitle($"Item {entry.Index} at {path}",
            $"This meta data is associated with the {(entry.Index + 1).ToEnglishOrdinal()} item under path {path}.");
          return;
        }
      }
      // Reached when the row was removed, for example by dropping it on the recycle bin.
      grid.SetTitle("Missing entry!", "The entry associated with this meta data is no longer available.");
    }
    #endregion

    #region Pointing handling

    private (GridEntry, Yanker, RectangleF) Yanker
    {
      get => _yanker;
      // Redraws only when the triple changes: a different entry, a different frame, or a digit
      // helper that is not equal.
      set
      {
        if (value.Item1 == _yanker.Item1)
        {
          if (value.Item3.Equals(_yanker.Item3))
          {
            if (value.Item2 == null && _yanker.Item2 == null) return;
            if (value.Item2.Equals(_yanker.Item2)) return;
          }
        }
        _yanker = value;
        Invalidate();
      }
    }

    (int, LayoutBox) MouseElement
    {
      get => _entryAndBox;
      // Clears HoverBox on every row and sets it only on the hovered row, and only for editable
      // meta (5), usable pick (4), or a make row's name or meta button. HoverBox holds LayoutBox
      // values as ints for DrawEntryContent to compare.
      set
      {
        (int, LayoutBox) old = _entryAndBox;
        (int, LayoutBox) nyu = value;
        if (nyu.Item1 == old.Item1 && nyu.Item2 == old.Item2) return;

        foreach (var entry in _entries) entry.HoverBox = -1;
        // Item2 >= 0 filters out LayoutBox.None (-1). The Index box (0) passes here but never gets
        // a highlight.
        if (value.Item1 >= 0 && value.Item2 >= 0)
        {
          var test = _entries[value.Item1];
          if (test.HasMeta && test.CanEditMeta && value.Item2 == LayoutBox.Meta)
          {
            test.HoverBox = 5;
          }
          else if (test.HasPick && test.CanPick && value.Item2 == LayoutBox.Pick)
          {
            test.HoverBox = 4;
          }
          else if (test is MakeEntry)
          {
            if (value.Item2 == LayoutBox.Name) test.HoverBox = (int) LayoutBox.Name;
            else if (value.Item2 == LayoutBox.Meta && test.HasMeta) test.HoverBox = 5;
          }
        }

        _entryAndBox = value;
        Invalidate();
      }
    }

    void MouseDownHandler(object sender, MouseEventArgs e)
    {
      // Only exactly one of Primary or Alternate is handled; presses with combined buttons do
      // nothing.
      if (e.Buttons == MouseButtons.Primary) { MouseDownPrimary(e);   return;}
      if (e.Buttons == MouseButtons.Alternate) { MouseDownAlternate(e); }
    }

    /// <summary>
    /// Resets the caret blink, records the press and updates the hover. It then chooses: outside
    /// rows clears selection and editing, the index column changes selection, a make row inserts a
    /// row, and anywhere else starts editing.
    /// </summary>
    void MouseDownPrimary(MouseEventArgs e)
    {
      _caretTime = DateTime.UtcNow;
      _mouseDown = e.Location;
      e.Handled  = true;

      (int index, LayoutBox box) = EntryAt(e.Location);
      MouseElement = (index, box);

      if (index < 0)
      {
        HandleNullSelection();
        Invalidate();
        return;
      }

      var entry = _entries[index];
      if (HandleEntrySelection(entry))
      {
        Invalidate();
        return;
      }

      if (entry is MakeEntry make)
        HandleMouseDownMakeEntry(index, make);
      else HandleMouseDownEntry(entry);
      Invalidate();
    }

    /// <summary>
    /// Always ends editing, but clears the selection only in Promote mode. It returns whether any
    /// row was deselected.
    /// </summary>
    bool HandleNullSelection()
    {
      ActiveEntry?.Deactivate();
      _uiMode = UiMode.None;
      if (this.SelectionMode() != SelectionMode.Promote) return false;
      return DeselectAll();
    }

    /// <summary>
    /// True if at least one entry was deselected.
    /// </summary>
    /// <returns></returns>
    bool DeselectAll()
    {
      int count = 0;
      foreach (var entry in _entries)
      {
        if (entry.Selected)
        {
          entry.Selected = false;
          count++;
        }
      }
      return count > 0;
    }

    /// <summary>
    /// Returns true iff a selection event occurred, and further mouse clicking
    /// should be ignored.
    /// </summary>
    /// <param name="entry"></param>
    /// <returns></returns>
    bool HandleEntrySelection(GridEntry entry)
    {
      if (entry is MakeEntry) return false; // We do not select make entries.
      if (!entry.Layout.IndexBounds.Contains(_mouseDown)) return false;

      switch (this.SelectionMode())
      {
        // Pressing an already selected row keeps the whole group, so that group can be dragged
        // together. Pressing an unselected row selects it alone first.
        case SelectionMode.Promote:
          // Initiate selection drag.
          _uiMode = UiMode.BeginReorder;
          if (!entry.Selected)
          {
            // Promote the selection to just this entry.
            foreach (var putative in _entries) putative.Selected = putative == entry;
          }
          break;

        case SelectionMode.Include:
          entry.Selected = true;
          break;

        case SelectionMode.Exclude:
          entry.Selected = false;
          break;

        case SelectionMode.Inverse:
          entry.Selected = !entry.Selected;
          break;
      }
      // True for every selection mode that reaches here, so the caller skips the make-row and edit
      // handling.
      return true;
    }

    /// <summary>
    /// List mode inserts a new row from NewEntryDelegate only when the make row's name box was
    /// pressed. Tree mode adds a data row from the name box or a path row from the "{+}" meta box.
    /// Each new row goes in at the make row's index, so it lands just above that make row.
    /// </summary>
    void HandleMouseDownMakeEntry(int index, MakeEntry make)
    {
      ActiveEntry?.Deactivate();
      _uiMode = UiMode.None;
      if (_mode == GridMode.List)
      {
        if (!make.Layout.NameBounds.Contains(_mouseDown)) return;
        // Make entry for a new list.
        var nyu = NewEntryDelegate();
        nyu.Modified += (_, _) => OnModified();
        nyu.ActivateName();
        // A block of int.MaxValue stretches the selection from the start to the end of the text,
        // so typing replaces the new row's default name.
        nyu.EditField = nyu.EditField.WithCaret(0).WithBlock(int.MaxValue);
        _entries.Insert(index, nyu);
      }
      else switch (_mode)
      {
        case GridMode.Tree:
          GridEntry nyu = null;
          if (make.Layout.NameBounds.Contains(_mouseDown))
          {
            // Make entry for data item.
            bool insertPath = true;
            // Looks for any path row at or above the make row. Data rows are only valid under a
            // path.
            for (int i = index; i >= 0; i--)
              if (_entries[i] is PathEntry)
              {
                insertPath = false;
                break;
              }

            if (insertPath)
            {
              // We need to insert a path entry at the start of this tree.
              var path = new PathEntry(Path.Zero);
              path.Modified += (_, _) => OnModified();
              _entries.Insert(0, path);
              // For example, in an empty tree the make row is at 0. Path {0} is inserted at 0, the
              // make row moves to 1, and the new data row then goes in at 1, between them.
              index++; // Offset assumed tree insertion point.
            }
            nyu = new DataEntry(Assistant, Presets, Garden.IPearEmpty());
          }
          else
          {
            if (make.Layout.MetaBounds.Contains(_mouseDown))
            {
              // Make entry for path item.
              Path path = Grasshopper.Data.Path.Zero;
              // The new path follows the nearest path row above, through Increment. With no path
              // above, or a null one, it is Path.Zero.
              for (int i = index - 1; i >= 0; i--)
                if (_entries[i] is PathEntry last)
                {
                  path = last.CurrentItem.Data;
                  if (path is null) path = Path.Zero;
                  else path                = path.Increment();
                  break;
                }

              nyu = new PathEntry(path);
            }
          }

          // A press on any other part of a tree make row adds nothing.
          if (nyu is null) return;
          nyu.Modified += (_, _) => OnModified();
          nyu.ActivateItem();
          _entries.Insert(index, nyu);
          break;
      }
      _uiMode = UiMode.None;
      // Re-layout renumbers the rows and gives the new row its rectangles before the meta title
      // and listeners are refreshed.
      LayoutEntries();
      UpdateMetaEditorLabel();
      OnModified();
      Invalidate();
    }

    /// <summary>
    /// Checks the name (with its box extended 4 px downward), then the item, pick and meta boxes.
    /// The first box containing the press wins.
    /// </summary>
    void HandleMouseDownEntry(GridEntry entry)
    {
      Invalidate();
      if (entry != ActiveEntry) ActiveEntry?.Deactivate();
      DeselectAll();
      if (entry.HasName)
      {
        if (entry.Layout.NameBounds.AdjustSides(left: 0, top: 0, right: 0, bottom: 4).Contains(_mouseDown))
        {
          entry.ActivateName();
          // Uses the font the text is drawn with, so the caret lands on the character that was
          // clicked.
          entry.SetCaret(entry.CanEditName ? DataFont : InfoFont, _mouseDown.X);
          Yanker  = default;
          _uiMode = UiMode.BeginBlock;
          return;
        }
      }
      if (entry.HasItem)
      {
        if (entry.Layout.ItemBounds.Contains(_mouseDown))
        {
          entry.ActivateItem();
          entry.SetCaret(entry.CanEditItem? DataFont : InfoFont, _mouseDown.X);
          // Yanker is set only by hovering in MouseMoveNone. A yank therefore needs the pointer to
          // rest on a digit of this row, with the modifier held, before the press.
          if (entry == Yanker.Item1 && entry.CanEditItem  && CanYank)
          {
            _uiMode = UiMode.BeginYank;
          }
          else
          {
            Yanker = default;
            _uiMode = UiMode.BeginBlock;
          }
          return;
        }
      }
      if (entry.HasPick)
        if (entry.Layout.PickBounds.Contains(_mouseDown))
          if (entry.CanPick)
          {
            entry.RunPick();
            return;
          }
      if (entry.HasMeta && entry.CanEditMeta)
        if (entry.Layout.MetaBounds.Contains(_mouseDown))
          ShowMetaEditor(entry);
    }

    void MouseDownAlternate(MouseEventArgs e)
    {
    }

    /// <summary>
    /// Hover and drag are told apart by exact button state; other button combinations only update
    /// _mouseMove.
    /// </summary>
    void MouseMoveHandler(object sender, MouseEventArgs e)
    {
      _mouseMove = e.Location;
      if (e.Buttons == MouseButtons.None) MouseMoveNone(e);
      else if (e.Buttons == MouseButtons.Primary) MouseMovePrimary(e);
    }

    /// <summary>
    /// Updates the hover highlight only while idle, then sets the cursor: a pointer over make-row
    /// buttons, an I-beam over text, and a split cursor over a digit while the yank modifier is
    /// held.
    /// </summary>
    void MouseMoveNone(MouseEventArgs e)
    {
      (int index, LayoutBox box) = EntryAt(e.Location);
      if (_uiMode == UiMode.None) MouseElement = (index, box);
      if (index < 0)
      {
        Cursor = Cursors.Default;
        return;
      }

      var entry = _entries[index];
      var layout = entry.Layout;
      if (entry is MakeEntry)
      {
        if (layout.NameBounds.Contains(e.Location) || layout.PickBounds.Contains(e.Location))
          Cursor = Cursors.Pointer;
        else Cursor = Cursors.Default;
        Yanker = default;
        return;}
      if (entry.HasName)
      {
        if (layout.NameBounds.Contains(e.Location))
        {
          Yanker = default;
          Cursor = Cursors.IBeam;
          return;
        }
      }

      if (entry.HasItem)
        if (layout.ItemBounds.Contains(e.Location))
        {
          // Yanker is recomputed on every move over an editable item, so its frame always matches
          // the digit now under the pointer.
          if (entry.CanEditItem)
            Yanker = FindYanker(e.Location, entry);
          else Yanker = default;
          if (Yanker.Item1 != null  && CanYank)
            Cursor = Cursors.VerticalSplit;
          else Cursor = Cursors.IBeam;
          return;
        }

      Yanker = default;
      Cursor = Cursors.Default;
    }

    /// <summary>
    /// A 3 px threshold turns Begin* states into active ones. A press at (10,10) followed by a move
    /// to (12,12) is about 2.8 px and keeps BeginBlock; a move to (13,12) is about 3.6 px and
    /// switches to Blocking.
    /// </summary>
    void MouseMovePrimary(MouseEventArgs e)
    {
      if (_mouseDown.Distance(_mouseMove) > 3)
      {
        if (_uiMode == UiMode.BeginBlock)   _uiMode = UiMode.Blocking;
        else if (_uiMode == UiMode.BeginReorder) {
          _uiMode    = UiMode.Reordering;
          // Raises the recycle bin once a reorder drag really starts.
          _binAnimation += 1.0f;
        }
        else if (_uiMode == UiMode.BeginPan) _uiMode   = UiMode.Panning;
        else if (_uiMode == UiMode.BeginYank)_uiMode   = UiMode.Yanking;
      }

      switch (_uiMode)
      {
        case UiMode.Blocking:
          if (HandleBlockDrag()) Invalidate();
          break;
        case UiMode.Reordering:
          // Colours the bin only while the pointer is over it.
          _binFading += _binFrame.Contains(_mouseMove)? 0.0f : 1.0f;
          Invalidate();
          break;
        case UiMode.Yanking:
          var (entry, yanker, _) = Yanker;
          if (entry != null && yanker != null)
          {
            Cursor = Cursors.VerticalSplit;
            // Every 5 px of horizontal travel from the press point is one step, with the result
            // truncated toward zero: 23 px gives 4 and -7 px gives -1. Yank gets the total step
            // count on each move.
            int increment = (int) ((_mouseMove.X - _mouseDown.X) / 5);
            string text      = yanker.Yank(increment);
            // Selects the changed digits between the unchanged prefix and suffix. For example,
            // yanked text "12.7" with prefix "12." and an empty suffix gives a block starting at 3
            // with length 1.
            int bStart       = yanker.Prefix.Length;
            int bEnd         = text.Length - yanker.Suffix.Length;
            if (entry.EntryMode != EntryMode.Item) entry.ActivateItem();
            entry.EditField = new TextWithCaret(text, bStart, bEnd - bStart);
          }
          else
          {
            // Once the yanked entry or digit is gone, the drag falls back to no action.
            _uiMode = UiMode.None;
          }
          Invalidate();
          break;
      }
    }

    /// <summary>
    /// Extends the active field's block from the caret to the character boundary under the pointer,
    /// using the font the text is drawn with. Returns false when the block did not change, so the
    /// caller skips a redraw.
    /// </summary>
    bool HandleBlockDrag()
    {
      var entry = ActiveEntry;
      if (entry is null) return false;

      Font font = null;
      switch (entry)
      {
        // Path rows always measure with the bold path font, whichever field is active.
        case PathEntry:          font = PathFont;                   break;
        case _ when entry.EntryMode == EntryMode.Name:
          font = entry.CanEditName ? DataFont : InfoFont; break;
        case _ when entry.EntryMode == EntryMode.Item:
          font = entry.CanEditItem ? DataFont : InfoFont; break;
      }
      int caret = entry.EntryMode == EntryMode.Name
        ? entry.NameCharBoundaryAt(font, _mouseMove.X)
        : entry.ItemCharBoundaryAt(font, _mouseMove.X);
      // The length can be negative for leftward drags. A caret at 5 with the pointer at boundary 2
      // gives WithBlock(-3).
      var nyu = entry.EditField.WithBlock(caret - entry.EditField.Caret);
      if (nyu.BlockStart == entry.EditField.BlockStart && nyu.BlockEnd == entry.EditField.BlockEnd) return false;
      entry.EditField = nyu;
      return true;
    }

    /// <summary>
    /// Get the entry and frame that contains the digit at a given location.
    /// Will return the null tuple if no digit is at that location.
    /// </summary>
    /// <param name="point"></param>
    /// <returns></returns>
    (GridEntry, Yanker, RectangleF) FindYanker(PointF point, GridEntry entry)
    {
      if (!entry.HasItem)                      return default;
      if (!entry.CanEditItem)                  return default;
      if (!entry.Layout.ItemBounds.Contains(point)) return default;
      var yanker = entry.DigitYanker(DataFont, point.X);
      if (yanker is null)                      return default;

      float preWidth    = DataFont.MeasureString(yanker.Prefix).Width;
      float targetWidth = DataFont.MeasureString(yanker.Infix).Width;
      var frame       = RectangleF.FromSides(
        entry.Layout.ItemBounds.Left + preWidth, entry.Layout.ItemBounds.Top + 3,
        entry.Layout.ItemBounds.Left + preWidth + targetWidth, entry.Layout.ItemBounds.Bottom - 3
        );
      return (entry, yanker, frame);
    }

    void MouseUpHandler(object sender, MouseEventArgs e)
    {
      if (e.Buttons == MouseButtons.Primary) { MouseUpPrimary(e);   return;}
      if (e.Buttons == MouseButtons.Alternate) { MouseUpAlternate(e); }
    }

    /// <summary>
    /// Ends every interaction mode. Only a finished reorder changes the rows, after which make
    /// rows, layout, the meta title and listeners are all refreshed.
    /// </summary>
    void MouseUpPrimary(MouseEventArgs e)
    {
      switch (_uiMode)
      {
        case UiMode.BeginBlock:
        case UiMode.Blocking:
          _uiMode = UiMode.None;
          break;

        case UiMode.BeginPan:
        case UiMode.Panning:
          _uiMode = UiMode.None;
          break;

        case UiMode.BeginYank:
        case UiMode.Yanking:
          Yanker  = default;
          _uiMode = UiMode.None;
          break;

        case UiMode.BeginReorder:
          _uiMode = UiMode.None;
          break;

        case UiMode.Reordering:
          // We are reordering, now we need to drop the collected items.
          // First see if they were (ey!) dropped on the recycle bin!
          if (_binFrame.Contains(_mouseMove))
          {
            // Walks backward so each RemoveAt leaves the indices still to be visited unchanged.
            for (int i = _entries.Count - 1; i >= 0; i--)
              if (_entries[i].Selected) _entries.RemoveAt(i);
          }
          else
          {
            // A drop below every row moves nothing, but the rows are still re-laid and listeners
            // notified.
            if (InsertionIndexAt(_mouseMove, out int insert, out float y))
            {
              // First of all remove the selected entries.
              var remove = new List<GridEntry>();
              for (int i = _entries.Count - 1; i >= 0; i--)
              {
                if (_entries[i].Selected)
                {
                  // Remove this entry.
                  if (i < insert) insert--;
                  remove.Add(_entries[i]);
                  _entries.RemoveAt(i);
                }
              }
              // The rows were collected bottom-up, so reversing restores their original
              // top-to-bottom order.
              remove.Reverse();
              _entries.InsertRange(insert, remove);
            }
          }
          // Moving path rows changes where branches end, so make rows are rebuilt before layout.
          InsertMakeEntries();
          LayoutEntries();
          UpdateMetaEditorLabel();
          OnModified();
          Invalidate();
          _uiMode     = UiMode.None;
          // Lowers the bin and resets its fading for the next drag.
          _binAnimation += 0.0f;
          _binFading  += 1.0f;
          break;

        case UiMode.Button:
          _uiMode = UiMode.None;
          break;
      }
      Invalidate();
    }

    void MouseUpAlternate(MouseEventArgs e)
    {
    }

    private void MouseLeaveHandler(object sender, EventArgs e)
    {
      // Clearing the hovered element removes every hover highlight.
      MouseElement = (-1, LayoutBox.None);
    }

    /// <summary>
    /// Double-clicking a name or item activates that field and block-selects the word under the
    /// pointer. Make rows and empty boxes are ignored.
    /// </summary>
    void MouseDoubleClickHandler(object sender, MouseEventArgs e)
    {
      (int index, LayoutBox box) = EntryAt(e.Location);
      if (index < 0) return;
      GridEntry entry = _entries[index];
      if (entry is MakeEntry) return;
      if (box == LayoutBox.Name)
      {
        if (!entry.HasName) return;
        if (entry != ActiveEntry) ActiveEntry?.Deactivate();
        Font font = null;
        switch (entry)
        {
          case PathEntry:          font = PathFont; break;
          default:                 font = entry.CanEditName ? DataFont : InfoFont; break;
        }
        entry.ActivateName();
        entry.SetWordBlock(font, e.Location.X);
        Invalidate();
        e.Handled = true;
      }
      else if (box == LayoutBox.Item)
      {
        if (!entry.HasItem) return;
        if (entry != ActiveEntry) ActiveEntry?.Deactivate();
        Font font = null;
        switch (entry)
        {
          case PathEntry:          font = PathFont; break;
          default:                 font = entry.CanEditName ? DataFont : InfoFont; break;
        }
        entry.ActivateItem();
        entry.SetWordBlock(font, e.Location.X);
        Invalidate();
        e.Handled = true;
      }
    }

    /// <summary>
    /// Resets the caret blink and refreshes the yank cursor even when nothing is being edited.
    /// Control-modified keys go to the shortcut handler, and navigation and editing keys act on the
    /// active row.
    /// </summary>
    void KeyDownHandler(object sender, KeyEventArgs e)
    {
      _caretTime = DateTime.UtcNow;
      UpdateScrubbingMode(e.Key);
      var entry = ActiveEntry;
      if (entry is null) return;

      if (Keyboard.Modifiers.IsControl())
      {
        if (HandleShortcutKeyPress(e, entry)) { Invalidate(); e.Handled = true;}
        return;
      }

      switch (e.Key)
      {
        case Keys.Up:
        case Keys.Down:
        case Keys.Left:
        case Keys.Right:
          e.Handled = true;
          HandleArrowKeys(e, entry);
          return;
        case Keys.Delete:
          e.Handled = true;
          if (entry.EntryMode != EntryMode.None) entry.EditField = entry.EditField.DeleteAfter();
          Invalidate();
          return;
        case Keys.Backspace:
          e.Handled = true;
          if (entry.EntryMode != EntryMode.None) entry.EditField = entry.EditField.DeleteBefore();
          Invalidate();
          return;
        case Keys.Enter:
          e.Handled = true;
          // Enter may create a new row through a make row, while Tab only moves on.
          HandleEnterKey(entry, true);
          Invalidate();
          return;
        case Keys.Tab:
          e.Handled = true;
          HandleEnterKey(entry, false);
          Invalidate();
          return;
      }
    }

    /// <summary>
    /// Returns true when the key was handled, so the caller redraws and marks the event handled.
    /// EntryText returns the selected block text in either edit mode.
    /// </summary>
    bool HandleShortcutKeyPress(KeyEventArgs e, GridEntry entry)
    {
      void EntryText(out string text)
      {
        if (entry.EntryMode == EntryMode.Name) text = entry.EditField?.SelectedText;
        else                                   { text = entry.EditField?.SelectedText; }
      }

      switch (e.Key)
      {
        case Keys.C: // Copy entry data to clipboard.
          EntryText(out string copy);
          if (!string.IsNullOrEmpty(copy))
          {
            Clipboard.Instance.Text = copy;
            return true;
          }
          return false;

        case Keys.V: // Paste clipboard text into entry data.
          if ((entry.EntryMode == EntryMode.Name && entry.CanEditName) ||
            entry.EntryMode == EntryMode.Item && entry.CanEditItem)
          {
            if (Clipboard.Instance.ContainsText)
            {
              var text = Clipboard.Instance.Text;
              if (!string.IsNullOrEmpty(text))
              {
                entry.EditField = entry.EditField.Insert(text, true, true);
                return true;
              }
            }
          }
          return false;

        case Keys.X: // Cut entry data to clipboard.
          if ((entry.EntryMode == EntryMode.Name && entry.CanEditName) ||
            entry.EntryMode == EntryMode.Item && entry.CanEditItem)
          {
            EntryText(out var text);
            if (!string.IsNullOrEmpty(text))
            {
              Clipboard.Instance.Text = text;
              entry.EditField = entry.EditField.ReplaceBlock(string.Empty, true, false);
              return true;
            }
            return false;
          }
          // When the field cannot be edited, cut becomes a copy by replaying the key as C.
          return HandleShortcutKeyPress(new KeyEventArgs(Keys.C, e.KeyEventType, 'c'), entry);
        case Keys.A: // Select all.
          if (entry.EntryMode != EntryMode.None) entry.EditField = entry.EditField.SelectAll(false);
          // Select-all reports handled even when no field is active.
          return true;
        case Keys.Z: // Undo
          return entry.Undo();
        case Keys.Y: // Redo
          return entry.Redo();
        default:
          return false;
      }
    }

    /// <summary>
    /// Left and Right move the caret, and Shift alone extends the block. When the caret cannot move
    /// further, focus crosses to the neighbouring field: backward from a name to the previous row,
    /// backward from an item to its own name first, and forward from a name to its own item or from
    /// an item to the next row.
    /// </summary>
    void HandleArrowKeys(KeyEventArgs e, GridEntry entry)
    {
      if (entry.EntryMode == EntryMode.None) return;
      switch (e.Key)
      {
        case Keys.Left:
          if (e.Modifiers == Keys.Shift) entry.EditField = entry.EditField.ShiftCaretLeft();
          else
          {
            var mooved = entry.EditField.MoveCaretLeft();
            // Edit fields are replaced, not changed. Getting the same instance back means the
            // caret was already at the start.
            if (!ReferenceEquals(mooved, entry.EditField)) entry.EditField = mooved;
            else
            {
              switch (entry.EntryMode)
              {
                case EntryMode.Name:
                  {
                    var  prev        = entry.Prev(_entries);
                    if (prev is null)  break;
                    entry.Deactivate();
                    if (!prev.TryActivateItem(false))
                      prev.TryActivateName(false);
                    break;
                  }
                case EntryMode.Item:
                  if (!entry.TryActivateName(false))
                  {
                    var  prev        = entry.Prev(_entries);
                    if (prev is null)  break;
                    entry.Deactivate();
                    if (!prev.TryActivateItem(false))
                      prev.TryActivateName(false);
                  }
                  break;
              }
            }
          }
          Invalidate();
          break;
        case Keys.Right:
          if (e.Modifiers == Keys.Shift) entry.EditField = entry.EditField.ShiftCaretRight();
          else
          {
            var mooved = entry.EditField.MoveCaretRight();
            if (!ReferenceEquals(mooved, entry.EditField)) entry.EditField = mooved;
            else
            {
              switch (entry.EntryMode)
              {
                case EntryMode.Name:
                  entry.TryActivateItem(true);
                  break;
                case EntryMode.Item:
                  var next = entry.Next(_entries);
                  if (next is null) break;
                  entry.Deactivate();
                  if (!next.TryActivateName(true))
                    next.TryActivateItem(true);
                  break;
              }
            }
          }
          Invalidate();
          break;
        case Keys.Up:
          {
            var  prev        = entry.Prev(_entries);
            if (prev is not null)
            {
              // Moves to the same field in the neighbouring row at the same caret position. The
              // caret is read from this row before it is deactivated.
              if (entry.EntryMode == EntryMode.Name)
                prev.TryActivateName(entry.EditField.Caret);
              else if (entry.EntryMode == EntryMode.Item)
                prev.TryActivateItem(entry.EditField.Caret);
              entry.Deactivate();
            }
            Invalidate();
          } break;
        case Keys.Down:
          {
            var next = entry.Next(_entries);
            if (next is not null)
            {
              if (entry.EntryMode == EntryMode.Name)
                next.TryActivateName(entry.EditField.Caret);
              else if (entry.EntryMode == EntryMode.Item)
                next.TryActivateItem(entry.EditField.Caret);
              entry.Deactivate();
            }
            Invalidate();
          } break;
      }
    }

    /// <summary>
    /// Advances only when the block ends at the end of the text, for example with the caret at the
    /// end: from a name to its own item, or from an item to the next row. The target field gets its
    /// whole text selected.
    /// </summary>
    void HandleEnterKey(GridEntry entry, bool allowCreate)
    {
      if (entry.EntryMode == EntryMode.Name)
      {
        if (entry.EditField.BlockEnd == entry.EditField.Text.Length)
        {
          if (entry.HasItem)
          {
            entry.ActivateItem();
            entry.EditField = entry.EditField.WithCaret(0).WithBlock(entry.EditField.Text.Length);
          }
        }
      }
      else if (entry.EntryMode == EntryMode.Item)
      {
        if (entry.EditField.BlockEnd == entry.EditField.Text.Length)
        {
          var next = entry.Next(_entries, true);
          if (next is null) return;
          entry.Deactivate();
          if (next is MakeEntry make && allowCreate)
          {
            // Fakes a press at the make row's name centre so HandleMouseDownMakeEntry takes its
            // add-item path, exactly as a click would.
            _mouseDown = next.Layout.NameBounds.Center;
            HandleMouseDownMakeEntry(_entries.IndexOf(make), make);
            return;
          }

          if (next.HasName)
          {
            next.ActivateName();
            next.EditField = next.EditField.WithCaret(0).WithBlock(next.EditField.Text.Length);
          }
          else if (next.HasItem)
          {
            next.ActivateItem();
            next.EditField = next.EditField.WithCaret(0).WithBlock(next.EditField.Text.Length);
          }
        }
      }
    }

    private void KeyUpHandler(object sender, KeyEventArgs e)
    {
      UpdateScrubbingMode(e.Key);
    }

    /// <summary>
    /// Runs only for control keys. It refreshes the yank cursor when the pointer is over the
    /// hovered digit's frame, and redraws so the scrubber hint appears or disappears as the
    /// modifier changes.
    /// </summary>
    void UpdateScrubbingMode(Keys key)
    {
      if (!key.IsControl()) return;
      var pt = PointFromScreen(Mouse.Position);


      if (Yanker.Item1 != null && Yanker.Item2 != null)
        if (Yanker.Item3.AdjustSides(0, 4).Contains(pt))
          Cursor = CanYank ? Cursors.VerticalSplit : Cursors.IBeam;
      Invalidate();
    }

    /// <summary>
    /// Inserts typed text into the active field if it is editable. The event is always cancelled
    /// while a row is active, so the text never reaches other handling.
    /// </summary>
    void TextInputHandler(object sender, TextInputEventArgs e)
    {
      _caretTime = DateTime.UtcNow;
      var entry = ActiveEntry;
      if (entry is null) return;
      if (entry.EntryMode == EntryMode.Name && entry.CanEditName)
      {
        entry.EditField = entry.EditField.Insert(e.Text, true, false);
        // Name edits re-lay the grid because the name column width follows the longest name.
        LayoutEntries();
      }
      else if (entry.EntryMode == EntryMode.Item && entry.CanEditItem)
        entry.EditField = entry.EditField.Insert(e.Text, true, false);
      e.Cancel = true;
      Invalidate();
    }
    #endregion

    #region Events

    /// <summary>
    /// Raised when there's been a modification to the data this grid contains.
    /// Use <see cref="ModifiedTree"/> to retrieve new data.
    /// </summary>
    public event EventHandler StateModified;

    /// <summary>
    /// Callers learn what changed by reading ModifiedTree or ModifiedMetaData after this fires.
    /// </summary>
    void OnModified() => StateModified?.Invoke(this, new EventArgs());

    #endregion

    #region Getters

    public string TitleText    { get; private set; }
    public string TitleTooltip { get; private set; }
    /// <summary>
    /// Re-lays the grid because a non-empty title pushes every row down by one EntryHeight.
    /// </summary>
    public void   SetTitle(string title, string tooltip)
    {
      TitleText    = title;
      TitleTooltip = tooltip;
      LayoutEntries();
      Invalidate();
    }

    Font                DataFont          { get; }
    Font                PathFont          { get; }
    Font                InfoFont          { get; }
    /// <summary>
    /// The first row with a non-null EditField counts as the one being edited; null means no row is
    /// being edited.
    /// </summary>
    GridEntry           ActiveEntry       { get
    {
      foreach (var putative in _entries) if (putative.EditField is not null) return putative;
      return null;
    }}


    /// <summary>
    /// Builds the row a list-mode make row inserts.
    /// </summary>
    Func<GridEntry>     NewEntryDelegate  { get; }

    public ITypeAssistant Assistant { get; }
    public IPresets      Presets   { get; }

    /// <summary>
    /// Enumerates a snapshot, so callers can change the grid while iterating. Make rows are left
    /// out.
    /// </summary>
    public IEnumerable<GridEntry> Entries
    {
      get
      {
        var snapshot = _entries.ToArray(); // Snapshot in case of disaster.
        foreach (var entry in snapshot) if (entry is not MakeEntry) yield return entry;
      }
    }

    /// <summary>
    /// Data rows collect pears, and each path row flushes the pears gathered so far into the
    /// previous path's twig. Rows before the first path go to Path.Zero only if there are any. A
    /// path that appears twice merges its twigs in row order, so {0} a, {1} b, {0} c gives {0}: a,c
    /// and {1}: b. A path row with no items still yields an empty twig.
    /// </summary>
    public ITree ModifiedTree
    {
      get
      {
        if (_mode != GridMode.Tree) return null;

        var dic = new Dictionary<Path, ITwig>();
        Path path = null;
        var pears = new List<IPear>();
        // Handler for the accumulated content.
        void Merge()
        {
          var twig = Garden.ITwigFromPears(pears);
          if (path is null)
          {
            if (pears.Count > 0) dic.Add(Grasshopper.Data.Path.Zero, twig);
          }
          else
          {
            if (dic.TryGetValue(path, out var existing))
            {
              dic.Remove(path);
              dic.Add(path, Garden.MergeTwigs([existing, twig]));
            }
            else dic.Add(path, twig);
          }
        }

        foreach (var entry in Entries)
        {
          if (entry is DataEntry data)            { pears.Add(data.CurrentItem.Data); continue; }
          if (entry is PathEntry pathEntry)
          {
            Merge();
            // A path row with null data counts as Path.Zero.
            path = pathEntry.CurrentItem.Data ?? Path.Zero;
            pears.Clear();
            continue;
          }
          // Ignore all unknown entries.
        }
        Merge();
        var keys = dic.Keys.ToArrayUnsafe();
        var twigs= dic.Values.ToArrayUnsafe();
        // Sorts the twigs along with their keys so the tree's branches come out in path order.
        Array.Sort(keys, twigs);
        return Garden.ITreeFromITwigs(new Paths(keys), twigs);
      }
    }

    /// <summary>
    /// Builds the metadata from the rows in order. If a name appears more than once, only the first
    /// row's value is kept. Returns null outside list mode.
    /// </summary>
    public MetaData ModifiedMetaData
    {
      get
      {
        if (_mode != GridMode.List) return null;
        var dict = ImmutableDictionary<MetaName, MetaValue>.Empty;
        foreach (var entry in _entries)
        {
          if (entry is MetaEntry meta)
            if (!dict.ContainsKey(meta.CurrentName.Data))
              dict = dict.Add(meta.CurrentName.Data, meta.CurrentItem.Data);
        }
        return new MetaData(dict);
      }
    }

    /// <summary>
    /// The largest row index, but never below 99, so the index column always fits at least two
    /// digits. LayoutEntries only measures the text.
    /// </summary>
    private string               LongestIndexString
    {
      get
      {
        int index = 99; // For 2 digits at least.
        foreach (var entry in _entries)
          index = Math.Max(index, entry.Index);
        return index.ToString();
      }
    } // For index column

    /// <summary>
    /// Longest name by character count, using the placeholder when a name is empty. DataFont is
    /// monospaced, so character count tracks width. Tree mode has no name column.
    /// </summary>
    private string               LongestNameString
    {
      get
      {
        if (_mode == GridMode.Tree) return string.Empty;
        string max = string.Empty;
        foreach (var entry in _entries)
        {
          var name = entry.NameText?.Text;
          if (string.IsNullOrEmpty(name)) name = entry.NamePlaceholder ?? string.Empty;
          if (name.Length > max.Length)   max = name;
        }
        return max;
      }
    }

    /// <summary>
    /// A 48 x 72 bin, 5 px from the right edge, that rises by animation * 76 px from the bottom.
    /// With Height 300 and a fully raised bin, its top is 302 - 76 = 226. The frame is empty while
    /// the animation is at or below zero.
    /// </summary>
    private RectangleF BinFrame(Context context)
    {
      float animation = context.Animate(_binAnimation);
      if (animation <= 0) return RectangleF.Empty;
      const int width = 48;
      const int height = 72;
      return new RectangleF(
        Width  - width - 5, 
        Height + 2 - animation * (height + 4), 
        width, 
        height
      );
    }

    /// <summary>
    /// Figure out which entry contains location.
    /// returns (-1, -1) for null selection.
    /// </summary>
    /// <param name="location"></param>
    /// <returns></returns>
    (int, LayoutBox) EntryAt(PointF location)
    {
      // Rows are in increasing Y order, so the loop stops once a row starts below the point.
      // Within a row the boxes are tested in a fixed order, and zero-width or iconless boxes are
      // skipped.
      for (int i = 0; i < _entries.Count; i++)
      {
        Layout layout = _entries[i].Layout;
        if (layout.EntryBounds.Y > location.Y)
          break;
        if (layout.EntryBounds.Contains(location))
        {
          // The index box is widened by 8 px to the right, taking in the gap before the name
          // column.
          if (layout.IndexBounds.AdjustSides(right: 8).Contains(location))
            return (i, LayoutBox.Index);
          if (layout.NameBounds.Contains(location))
            return (i, LayoutBox.Name);
          if (layout.IconBounds.Contains(location) && _entries[i].Icon != null)
            return (i, LayoutBox.Icon);
          if (layout.ItemBounds.Width > 1)
            if (layout.ItemBounds.Contains(location))
              return (i, LayoutBox.Item);
          if (layout.PickBounds.Width > 1)
            if (layout.PickBounds.AdjustSides(-1).Contains(location))
              return (i, LayoutBox.Pick);
          if (layout.MetaBounds.Width > 1)
            if (layout.MetaBounds.AdjustSides(-1).Contains(location))
              return (i, LayoutBox.Meta);
          return (i, LayoutBox.None);
        }
      }
      return (-1, LayoutBox.None);
    }

    /// <summary>
    /// Skips selected rows and places the marker above a row when the point is in its upper half,
    /// below it in its lower half. If row 3 spans 60 to 80, y=65 gives index 3 at 60 and y=75 gives
    /// index 4 at 80. The index counts the selected rows too; MouseUpPrimary adjusts for them.
    /// </summary>
    bool InsertionIndexAt(PointF location, out int index, out float y)
    {
      for (int i = 0; i < _entries.Count; i++)
      {
        GridEntry entry = _entries[i];
        if (entry.Selected) continue;
        if (location.Y < entry.Layout.EntryBounds.MiddleY)
        {
          index = i;
          y     = entry.Layout.EntryBounds.Top;
          return true;
        }
        if (location.Y < entry.Layout.EntryBounds.Bottom)
        {
          index = i + 1;
          y     = entry.Layout.EntryBounds.Bottom;
          return true;
        }
      }
      // A point below every unselected row finds no insertion place, so the drop does nothing.
      index = 0;
      y = 0;
      return false;
    }

    /// <summary>
    /// Fallback assistant for values with no registered assistant. It copies by returning the same
    /// instance and formats with ToString, or "null".
    /// </summary>
    internal sealed class GenericAssistant : TypeAssistant<object>
    {
      public GenericAssistant(bool nonsenseArgumentToPreventAutomaticConstruction) : base("data")
      {
      }

      public override object Copy(object instance) => instance;

      public override Prose.Text Text(object instance)
      {
        if (instance is null) return (Prose.Text)"null";
        return (Prose.Text)instance.ToString();
      }

      public override string DescribePrimary(Pear<object> pear)
      {
        if (pear.IsEmpty) return "null";
        return pear.Item.ToString();
      }
    }

    /// <summary>
    /// Values double as HoverBox ints in MouseElement and DrawEntryContent, so changing them breaks
    /// those comparisons.
    /// </summary>
    enum LayoutBox
    {
      None = -1, Index =0, Name = 1, Item = 2, Icon = 3, Pick = 4, Meta = 5
    }

    /// <summary>
    /// Begin* states wait for the 3 px drag threshold before turning into their active
    /// counterparts.
    /// </summary>
    enum UiMode
    {
      None, BeginReorder, Reordering, BeginPan, Panning, BeginBlock, Blocking, BeginYank, Yanking, Button
    }
    #endregion

    #region Layout

    /// <summary>
    /// Removes every make row, then inserts one before each path row not at position 0, which
    /// closes the previous branch, and appends a final one. P1 a P2 b becomes P1 a M P2 b M.
    /// </summary>
    void InsertMakeEntries()
    {
      _entries.RemoveAll(e => e is MakeEntry);
      for (int i = 1; i < _entries.Count; i++)
      {
        if (_entries[i] is PathEntry) // Only for tree mode, but we check anyway.
        {
          _entries.Insert(i, new MakeEntry(true));
          // Skips the path row that was just shifted right, so it is not processed again.
          i++; // Continue at next entry.
        }
      }
      _entries.Add(new MakeEntry(_mode == GridMode.Tree)); // End-of-list way.
    }

    /// <summary>
    /// Numbers the rows with a running counter. A row with IndexOverride takes that value and
    /// restarts the counter from it, clipped to at least 0. A row overriding -1 shows -1, and the
    /// rows after it are numbered 0, 1, 2. Only counted rows affect maxIndex.
    /// </summary>
    void LayoutEntries()
    {
      int calculated = 0;
      int maxIndex = -1;
      foreach (var entry in _entries)
      {
        int? specified = entry.IndexOverride;
        if (specified.HasValue)
        {
          entry.Index = specified.Value;
          calculated = entry.Index.Clip(0, int.MaxValue);
        }
        else
        {
          entry.Index = calculated++;
          maxIndex    = Math.Max(maxIndex, entry.Index);
        }
      }

      bool anyNames = false;
      if (_mode == GridMode.List)
        foreach (var entry in _entries)
          if (entry is not MakeEntry)
            if (entry.HasName)
            {
              anyNames = true;
              break;
            }

      // Desired values.
      int width             = Math.Max(Width, 150);
      int entryHeight       = EntryHeight;
      int titleHeight       = string.IsNullOrEmpty(TitleText) ? 0 : entryHeight;
      // Index column width is the measured widest index, or EntryHeight when no row was counted.
      int minimumIndexWidth = maxIndex >= 0? (int) Math.Ceiling(InfoFont.MeasureString(LongestIndexString).Width) : entryHeight;
      // A name column exists only in list mode when some non-make row has a name, and it is at
      // least EntryHeight wide for the arrow.
      int minimumNameWidth = anyNames ? (int) Math.Ceiling(DataFont.MeasureString(LongestNameString).Width) : 0;
      if (anyNames)
        minimumNameWidth = Math.Max(minimumNameWidth, EntryHeight); // We need space to draw an arrow anyway.
      
      foreach (var entry in _entries)
      {
        // We recalculate essentially everything here, to be sure it's up to date.
        if (entry is MakeEntry)
        {
          // The make row's label box spans the value area. With a width of 300 and a 20 px index
          // column, it is 300 - 20 - 40 - 12 = 228 px.
          int valueWidth = width - minimumIndexWidth - 2 * entryHeight - 12;
          if (_mode == GridMode.Tree)
          {
            // Tree make rows get a 2 * EntryHeight meta box for the "{+}" add-path button, and
            // list make rows get none.
            entry.Layout = new Layout(new RectangleF(0, titleHeight, width, entryHeight), minimumIndexWidth, valueWidth, iconWidth: 0, 0, 2*entryHeight);
          }
          else
            entry.Layout = new Layout(new RectangleF(0, titleHeight, width, entryHeight), minimumIndexWidth, valueWidth, iconWidth: 0, 0, 0);
        }
        else
        {
          int   pickWidth = (entry.HasPick ? entryHeight : 0);
          int   metaWidth = (entry.HasMeta ? entryHeight : 0);
          int   iconWidth = entry.Icon != null ? entryHeight : 0;
          entry.Layout = new Layout(new RectangleF(0, titleHeight, width, entryHeight), minimumIndexWidth, minimumNameWidth, iconWidth, pickWidth, metaWidth);
        }

        // Each row sits directly below the previous one, and the running value ends as the total
        // content height.
        titleHeight += entryHeight;
      }

      ContentBounds = new RectangleF(0, 0, width, titleHeight);
    }
    #endregion

    #region Drawing

    /// <summary>
    /// Draw order matters: the bin and the dragged rows come last so they sit on top. While a row
    /// is being edited, a redraw every 100 ms keeps the caret blinking.
    /// </summary>
    void DrawHandler(object sender, ControlDrawEventArgs e)
    {
      var c = e.Graphics.Content;

      DrawTitle(c);
      DrawFixedEntries(c);
      DrawPaperGrid(c);
      DrawScrubberHint(e.Graphics.ContentContext);
      DrawRecycleBin(e.Graphics.ContentContext);
      DrawDraggingEntries(c);

      if (ActiveEntry is not null)
        e.Control.ScheduleRedraw(TimeSpan.FromMilliseconds(100));
    }

    private void DrawTitle(Graphics g)
    {
      if (string.IsNullOrWhiteSpace(TitleText)) return;
      var bounds = new RectangleF(0, 0, Width, EntryHeight);
      // The title is centred over the span from the first row's name column to its right edge.
      if (_entries.Count > 0)
        bounds = RectangleF.FromSides(_entries[0].Layout.NameBounds.Left, 0, _entries[0].Layout.EntryBounds.Right, 20);
      g.DrawTextInFrame(InfoFont, BackgroundColor.Contrast(0.8f), TitleText, bounds, TextAlignment.Center);
    }

    /// <summary>
    /// While reordering, hatches the selected rows' original places. Then draws ruled paper with a
    /// divider 4 px right of the index column. The first row always exists because a make row is
    /// always appended.
    /// </summary>
    void DrawPaperGrid(Graphics g)
    {
      if (_uiMode == UiMode.Reordering)
      {
        foreach (var entry in _entries)
        {
          float bottom = entry.Layout.EntryBounds.Bottom;
          if (bottom < -1) continue;
          if (bottom > Height + 1) break;
          if (!entry.Selected) continue;
          g.FillMotif(entry.Layout.EntryBounds, 
            new Motif(MotifFlavour.Lines, width: 0.5f, 
              foreground: Colors.Black.WithA(0.3f),
              background: Colors.White.WithA(0.3f))
          );
        }
      }

      float divider = _entries[0].Layout.IndexBounds.Right + 4;
      g.DrawRuledPaper(new RectangleF(0, 0, Width, Height), left: divider, top: EntryHeight, bottom: EntryHeight);
    }

    /// <summary>
    /// Stores the bin frame for the mouse-up hit test, so the bin only counts as a drop target
    /// after it has been drawn.
    /// </summary>
    void DrawRecycleBin(Context context)
    {
      _binFrame = BinFrame(context);
      if (_binFrame.IsEmpty) return;
      var icon    = new IconContext(context, _binFrame, BackgroundColor);
      float fading  = context.Animate(_binFading);
      icon = icon.WithFilter( c => c.Desaturate(fading, LuminanceMetric.YCbCrGammaAdjusted));
      _iconBin.Draw(icon);
    }

    /// <summary>
    /// Rows being dragged are left out here and drawn at the pointer instead. Drawing stops at the
    /// first row starting below the visible height.
    /// </summary>
    void DrawFixedEntries(Graphics g)
    {
      foreach (var entry in _entries)
      {
        if (_uiMode == UiMode.Reordering && entry.Selected) continue;
        var bounds = entry.Layout.EntryBounds;
        if (bounds.Bottom < 0) continue;
        if (bounds.Top    > Height) return;
        DrawEntry(g, entry);
      }
    }

    /// <summary>
    /// Draws an insertion line with end ticks, then redraws the selected rows stacked from 10 px up
    /// and left of the pointer, framed with a shadow and outline.
    /// </summary>
    void DrawDraggingEntries(Graphics g)
    {
      if (_uiMode != UiMode.Reordering) return;
      // First of all display an insertion marker.
      if (InsertionIndexAt(_mouseMove, out int index, out float y))
      {
        // Display insertion index.
        var line = new LineF(3, y, Width - 3, y);
        using (var pen = new Pen(SystemColors.ControlText, 3))
        {
          g.DrawLine(pen, line);
          g.DrawLine(pen, line.Start.Move(0, -3), line.Start.Move(0, +3));
          g.DrawLine(pen, line.End.Move(0,   -3), line.End.Move(0,   +3));
        }
      }

      // Now draw the selected entries as if they were dragged and dropped.
      // First we need to know the extents.
      var bounds = RectangleF.Empty;
      var where = _mouseMove.Move(-10, -10);

      foreach (var entry in _entries)
      {
        if (entry.Selected)
        {
          // We have found one.
          var oldLayout = entry.Layout;
          // The layout is swapped only for drawing and restored right after, so hit testing still
          // sees the rows in their real places.
          entry.Layout = oldLayout.Rebase(where);
          if (bounds.IsEmpty) bounds = entry.Layout.EntryBounds;
          else bounds.Union(entry.Layout.EntryBounds);
          where.Y += oldLayout.EntryBounds.Height;
          DrawEntry(g, entry);
          entry.Layout = oldLayout;
        }
      }

      if (!bounds.IsEmpty)
      {
        g.DrawOutsideShadow(bounds, 6, alpha: 0.2f);
        g.DrawRectangle(SystemColors.ControlText, bounds);
      }
    }

    /// <summary>
    /// Selected rows get a yellow background. Make rows are drawn with a foreground faded halfway
    /// toward the background.
    /// </summary>
    void DrawEntry(Graphics g, GridEntry entry)
    {
      var background = BackgroundColor;
      var foreground = SystemColors.ControlText;
      if (entry.Selected)
      {
        background = OpenColor.Yellow4;
        foreground = SystemColors.ControlText;
      }
      if (entry is MakeEntry make)
      {
        DrawMakeEntry(g, make, background, foreground.MoveTo(background, 0.5f, true));
        return;
      }

      DrawEntryContent(g, entry, background, foreground);
    }

    /// <summary>
    /// Draws the index (a speech-bubble glyph for negative indices), the arrow between name and
    /// item, then each field in this order: hover box, selection block, error squiggle, text or
    /// placeholder, and caret.
    /// </summary>
    void DrawEntryContent(Graphics g, GridEntry entry, Color background, Color foreground)
    {
      g.FillRectangle(background, entry.Layout.EntryBounds);
      if (entry.Index < 0)
        g.DrawTextInFrame(DataFont, foreground, "💬", entry.Layout.IndexBounds, TextAlignment.Center);
      else
        g.DrawTextInFrame(InfoFont, foreground.WithA(0.4f), $"{entry.Index}", entry.Layout.IndexBounds, TextAlignment.Right);
      if (entry.HasName && entry.HasItem)
      {
        var bounds = entry.Layout.NameBounds;
        var start  = bounds.MiddleRight.Move(4,0);
        var tip    = start.Move(6,0);
        using (var pen = new Pen(foreground.MoveTo(background, 0.5f, true), 2))
        {
          g.DrawLine(pen, start, tip.Move(-1, 0));
          g.DrawLines(pen, tip.Move(-3, -3), tip, tip.Move(-3, 3));
        }
      }

      if (entry.HasName)
      {
        if (entry.HoverBox == 1) DrawHoverBox(g, entry.Layout.NameBounds);
        var nameFont = entry.CanEditName ? DataFont : InfoFont;
        if (entry.EntryMode == EntryMode.Name) DrawActiveBlock(g, entry, nameFont);
        DrawNameErrorSquiggle(g, entry, nameFont);
        if (string.IsNullOrWhiteSpace(entry.NameText.Text) && !string.IsNullOrWhiteSpace(entry.NamePlaceholder))
            g.DrawTextInFrame(InfoFont, foreground.WithA(0.5f), entry.NamePlaceholder, entry.Layout.NameBounds, TextAlignment.Center);
        else
          g.DrawTextInFrame(nameFont, foreground, entry.NameText.Text, entry.Layout.NameBounds, entry.ItemAlignment);
        if (entry.EntryMode == EntryMode.Name) DrawActiveCaret(g, entry, nameFont);
      }
      if (entry.HasItem)
      {
        var icon = entry.Icon;
        if (icon is null)
        {
          // The icon column is added or dropped while drawing, so IconBounds follows whether the
          // entry currently has an icon.
          if (entry.Layout.IconBounds.Width > 1) entry.Layout = entry.Layout.WithoutIcon();
        }
        else
        {
          if (entry.Layout.IconBounds.Width < 1) entry.Layout = entry.Layout.WithIcon();
          var drawAt = entry.Layout.IconBounds;
          IconContext context = new IconContext(Context.CreateFromGraphics(g), drawAt, background);
          icon.Draw(context);
        }
        var itemBounds = entry.Layout.ItemBounds;
        if (entry.HoverBox == 2) DrawHoverBox(g, itemBounds);
        var itemFont = entry.CanEditItem ? DataFont : InfoFont;
        if (entry.EntryMode == EntryMode.Item) DrawActiveBlock(g, entry, itemFont);
        DrawItemErrorSquiggle(g, entry, itemFont);
        if (string.IsNullOrWhiteSpace(entry.ItemText.Text) && !string.IsNullOrWhiteSpace(entry.ItemPlaceholder))
            g.DrawTextInFrame(InfoFont, foreground.WithA(0.5f), entry.ItemPlaceholder, itemBounds, TextAlignment.Center);
        else
          g.DrawTextInFrame(itemFont, foreground, entry.ItemText.Text, itemBounds, entry.ItemAlignment);
        if (entry.EntryMode == EntryMode.Item) DrawActiveCaret(g, entry, itemFont);
      }
      if (entry.HasPick)
      {
        var icon = new IconContext(Context.CreateFromGraphics(g), entry.Layout.PickBounds, background);
        if (entry.HoverBox == 4)
        {
          DrawHoverBox(g, entry.Layout.PickBounds);
          icon = icon.Modify(colour: OpenColor.Blue3);
        }
        if (!entry.CanPick) icon = icon.WithDisabledFilter();
        _iconPick.Draw(icon);
      }
      // The meta icon is disabled when it cannot be edited and greyed when the row has no
      // metadata.
      if (entry.HasMeta)
      {
        var icon = new IconContext(Context.CreateFromGraphics(g), entry.Layout.MetaBounds, background);
        if (entry.HoverBox == 5)
        {
          DrawHoverBox(g, entry.Layout.MetaBounds);
          icon = icon.Modify(colour: OpenColor.Blue3);
        }
        if (!entry.CanEditMeta) icon = icon.WithDisabledFilter();
        else if (entry.MetaData.IsNullOrEmpty()) icon = icon.WithGreyscaleFilter();
        _iconMeta.Draw(icon);
      }
    }

    /// <summary>
    /// The label uses Index + 1 as a lowercase ordinal, so a make row with Index 2 offers the third
    /// item. Only tree mode shows its index.
    /// </summary>
    void DrawMakeEntry(Graphics g, MakeEntry entry, Color background, Color foreground)
    {
      g.FillRectangle(background, entry.Layout.EntryBounds);
      if (_mode == GridMode.Tree)
        g.DrawTextInFrame(InfoFont, foreground, entry.Index.ToString(), entry.Layout.IndexBounds, TextAlignment.Right);

      if (entry.Layout.NameBounds.Width > 1)
      {
        string text = "add " + (entry.Index+1).ToEnglishOrdinal().ToLowerInvariant() + " item";
        if (entry.HoverBox == 1)
        {
          DrawHoverBox(g, entry.Layout.NameBounds);
          g.DrawTextInFrame(InfoFont, OpenColor.Blue9, text, entry.Layout.NameBounds, TextAlignment.Center);
        }
        else
          g.DrawTextInFrame(InfoFont, foreground, text, entry.Layout.NameBounds, TextAlignment.Center);
      }
      if (entry.Layout.MetaBounds.Width > 1)
      {
        if (entry.HoverBox == 5)
        {
          DrawHoverBox(g, entry.Layout.MetaBounds);
          g.DrawTextInFrame(InfoFont, OpenColor.Blue9, "{+}", entry.Layout.MetaBounds, TextAlignment.Center);
        }
        else
          g.DrawTextInFrame(InfoFont, foreground, "{+}", entry.Layout.MetaBounds, TextAlignment.Center);
      }
    }

    /// <summary>
    /// Shared highlight: a rounded rectangle one pixel off the box, filled light blue with a dark
    /// blue edge.
    /// </summary>
    void DrawHoverBox(Graphics g, RectangleF box)
    {
      using (var path = box.AdjustSides(-1).ToRoundedRectangle(2))
      {
        g.FillPath(OpenColor.Blue3, path);
        g.DrawPath(OpenColor.Blue9, path);
      }
    }

    /// <summary>
    /// Shown only while a digit is hovered and the yank modifier is not held. It centres the key
    /// icon just above the digit frame and draws a bracket over the digit. A frame centred at 120.4
    /// with an 18 px icon gives x = 120 - 9 = 111.
    /// </summary>
    void DrawScrubberHint(Context context)
    {
      if (CanYank) return;
      if (Yanker.Item1 == null)  return;
      var frame = Yanker.Item3;
      if (frame.IsEmpty) return;
      var size  = new Size(18, 18);
      if (_iconScrubberKey is VectorIcon vector)  size = vector.Size;
      int x     = (int) Math.Round(frame.MiddleX) - size.Width / 2;
      int y     = (int) Math.Round(frame.Top) - size.Height - 1;
      var icon       = new IconContext(context, new RectangleF(new PointF(x, y), size), BackgroundColor);
      _iconScrubberKey.Draw(icon);
      using var pen  = new Pen(BackgroundColor.Contrast(0.8f), 2f);
      context.Graphics.DrawLines(pen, frame.TopLeft.Move(-1,1), frame.TopLeft.Move(-1, -1), frame.TopRight.Move(1,-1), frame.TopRight.Move(1,1));
    }

    /// <summary>
    /// A zigzag with a 4 px period between y-3 and y-1, at least 6 px wide. Calling it with x0=10
    /// and x1=12 widens to 16 and gives points (10,y-3), (12,y-1), (14,y-3), (16,y-1).
    /// </summary>
    void DrawErrorSquiggle(Graphics g, float x0, float x1, float y)
    {
      x1 = Math.Max(x1, x0 + 6);
      float yh  = y - 3;
      float yl  = yh + 2;
      var points = new List<PointF>(40);
      for (float x = x0; x <= x1; x+=4)
      {
        points.Add(new PointF(x   , yh));
        points.Add(new PointF(x+2 , yl));
      }
      using var pen = new Pen(OpenColor.Red7, 1);
      g.DrawLines(pen, points);
    }

    /// <summary>
    /// Clamps the failure range to the text, and uses the boundary after the last character so the
    /// squiggle covers that character.
    /// </summary>
    void DrawNameErrorSquiggle(Graphics g, GridEntry entry, Font font)
    {
      if (entry.NameText?.Failure is not null)
      {
        var characters = entry.NameCharacters(font);
        int first = Math.Max(entry.NameText.Failure.FirstChar, 0);
        int last  = Math.Min(entry.NameText.Failure.LastChar, characters.Length - 1);
        DrawErrorSquiggle(g, X(characters, first), X(characters, last + 1), entry.Layout.EntryBounds.Bottom);
      }
    }

    void DrawItemErrorSquiggle(Graphics g, GridEntry entry, Font font)
    {
      if (entry.ItemText?.Failure is not null)
      {
        var characters = entry.ItemCharacters(font);
        int first = Math.Max(entry.ItemText.Failure.FirstChar, 0);
        int last  = Math.Min(entry.ItemText.Failure.LastChar, characters.Length - 1);
        DrawErrorSquiggle(g, X(characters, first), X(characters, last + 1), entry.Layout.EntryBounds.Bottom);
      }
    }

    /// <summary>
    /// Fills a translucent blue rectangle between the block's start and end character boundaries in
    /// the active field.
    /// </summary>
    void DrawActiveBlock(Graphics g, GridEntry entry, Font font)
    {
      if (entry.EntryMode == EntryMode.None) return;
      if (entry.EditField.Block == 0) return;
      var characters  = entry.EntryMode == EntryMode.Name? entry.NameCharacters(font) : entry.ItemCharacters(font);
      float left      = X(characters, entry.EditField.BlockStart);
      float right     = X(characters, entry.EditField.BlockEnd);
      var bounds      = entry.EntryMode == EntryMode.Name ? entry.Layout.NameBounds : entry.Layout.ItemBounds;
      g.FillRectangle(OpenColor.Blue9.WithA(0.3f), RectangleF.FromSides(left, bounds.Top+ 0.5f, right, bounds.Bottom - 0.5f));
    }

    /// <summary>
    /// Milliseconds is the sub-second part of the time since the last input. The caret therefore
    /// shows for the first 600 ms of each second and hides for the rest, which makes it blink with
    /// the 100 ms redraws.
    /// </summary>
    void DrawActiveCaret(Graphics g, GridEntry entry, Font font)
    {
      var span = DateTime.UtcNow - _caretTime;
      if (span.Milliseconds > 600) return;
      var edit = entry.EditField;
      if (edit == null) return;
      var characters = entry.EntryMode == EntryMode.Name ? entry.NameCharacters(font) : entry.ItemCharacters(font);

      float x  = X(characters, edit.Caret);
      void Draw(float x)
      {
        using var pen = new Pen(BackgroundColor.Contrast(1f), 2f);
        g.DrawLine(pen, x, entry.Layout.EntryBounds.Top + 0.5f, x, entry.Layout.EntryBounds.Bottom - 0.5f);
      }

      Draw(x);
    }

    /// <summary>
    /// Gives the left edge of the character at index, or the right edge of the last character when
    /// index is past the end. For "abc", index 3 gives the right edge of 'c'.
    /// </summary>
    static float X(RectangleF[] boxes, int index)
    {
      if (index >= boxes.Length) return boxes.Last().Right;
      return boxes[index].Left;
    }

    #endregion
  }
}
