/*
 * Holds the ordered list of entries shown by an editable grid and runs everything done to them:
 * layout, hit testing, text caret and selection, keyboard editing, clipboard, drag reordering,
 * number scrubbing and drawing. Content comes in through one of the LoadContent overloads. After
 * any change to the list's structure, UpdateMakeEntries puts the "add" placeholder entries back in
 * place, and OnModified re-runs PerformLayout, which numbers the entries and gives each its Layout
 * rectangles; hit testing and every Draw method read those rectangles later. Caret and Block are
 * shared positions (entry index, field, grapheme offset) that nearly every edit reads and
 * rewrites. CaretTracker snapshots the entries they point at so both can be remapped by identity
 * after the list is reshuffled. DrawBin must run during a drag, because the drop code tests
 * against the frame it stores.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper2.Data.Meta;
using Grasshopper2.Extensions;

namespace Grasshopper2.UI.EntryGrid;

using Eto = global::Eto;

/// <summary>
/// Mode is fixed at construction and decides between tree-style content (path entries with data
/// under them) and flat list content. UI records which pointer interaction is in progress and is
/// changed by the drag, reorder and yank methods.
/// </summary>
internal sealed class GridEntries
{
  /// <summary>
  /// Read only by OnModified. While true, the layout pass still runs but the Modified event is not
  /// raised.
  /// </summary>
  private bool _suspendModifiedEvent;
  /// <summary>
  /// Caret is the moving end of the text selection and Block is its anchor. When they are equal
  /// there is no selected text. Both index into _list and count characters in graphemes. A default
  /// Pos has Field.None and is therefore invalid.
  /// </summary>
  public Pos Caret;
  public Pos Block;
  /// <summary>
  /// Set on every DrawBin call from the animated bin position. ContinueEntryDrag and EndEntryDrag
  /// test the pointer against the most recently drawn frame, so it is empty until the bin has been
  /// drawn at least once.
  /// </summary>
  private Eto.Drawing.RectangleF _binFrame;
  /// <summary>
  /// Latest pointer position during a reorder drag. DrawDraggedEntries reads it to place the
  /// insertion line and the dragged copies. It is reset to default when a drag ends or is cancelled
  /// with Escape.
  /// </summary>
  private Eto.Drawing.PointF _dragPoint;
  /// <summary>
  /// The button part under the pointer, as filtered by UpdateHover. A default Hit has a null Entry,
  /// which means nothing is hovered.
  /// </summary>
  private Hit _hover;
  /// <summary>
  /// Mixes path entries, data or meta entries and MakeEntry placeholders in display order.
  /// Pos.Entry, Hit.Index and YankerIndex are all indices into this list, so any insert or remove
  /// shifts them unless a CaretTracker remaps them.
  /// </summary>
  private readonly List<GridEntry> _list = new List<GridEntry>();

  public bool ShowPickButtons { get; set; } = true;
  public bool ShowMetaButtons { get; set; } = true;

  /// <summary>
  /// Starts finished at 0, which keeps the bin hidden. BeginEntryDrag applies += 1 and the end of a
  /// drag applies += 0. BinFrame reads the animated fraction: 0 or less gives no frame, and 1 lifts
  /// the bin fully into view.
  /// </summary>
  private Grasshopper2.UI.Animation.Animated<float> _binAnimation = Grasshopper2.UI.Animation.Animators.Finished(0.0f, Grasshopper2.UI.Animation.Duration.Normal, Grasshopper2.UI.Animation.Motion.EaseOut);
  /// <summary>
  /// Its animated value is passed to Desaturate in DrawBin. ContinueEntryDrag feeds it 0 while the
  /// pointer is over the bin and 1 elsewhere, and each drag end feeds it 1.
  /// </summary>
  private Grasshopper2.UI.Animation.Animated<float> _binFading = Grasshopper2.UI.Animation.Animators.Finished(1.0F, Grasshopper2.UI.Animation.Duration.Fast, Grasshopper2.UI.Animation.Motion.Linear);
  /// <summary>
  /// Reset on every key press. DrawCaret measures the time since then to run its blink cycle.
  /// </summary>
  private DateTime _caretTime = DateTime.UtcNow;

  private readonly Grasshopper2.UI.Icon.IIcon _iconBin = Grasshopper2.UI.Icon.AbstractIcon.FromName("RecycleBin");
  private readonly Grasshopper2.UI.Icon.IIcon _iconPick = Grasshopper2.UI.Icon.AbstractIcon.FromName("EntryPick");
  private readonly Grasshopper2.UI.Icon.IIcon _iconMetaValue = Grasshopper2.UI.Icon.AbstractIcon.FromName("EntryMeta");
  private readonly Grasshopper2.UI.Icon.IIcon _iconMetaEmpty = Grasshopper2.UI.Icon.AbstractIcon.FromName("EntryMetaEmpty");
  /// <summary>
  /// On macOS the scrub hint shows the Command key balloon; on other platforms it shows the Control
  /// key balloon.
  /// </summary>
  private readonly Grasshopper2.UI.Icon.IIcon _iconScrubberKey = Grasshopper2.UI.Icon.AbstractIcon.FromName(Rhino.Runtime.HostUtils.RunningOnOSX ? "CommandKeyBalloon" : "ControlKeyBalloon");

  #region Constructors

  /// <summary>
  /// UI starts at None, so no drag, reorder or yank is active until one of the Begin methods is
  /// called.
  /// </summary>
  public GridEntries(GridMode mode)
  {
    this.Mode = mode;
    this.UI = InterfaceMode.None;
  }

  #endregion

  #region Properties

  public GridMode Mode { get; }
  public InterfaceMode UI { get; set; }

  public string? Title { get; set; }
  public string? TitleTooltip { get; set; }

  public int Width { get; set; }
  public int Height { get; set; }
  /// <summary>
  /// Written only by PerformLayout. It is the size the grid would like to have, clipped to
  /// 250..1000 pixels wide and 300..800 pixels tall.
  /// </summary>
  public Eto.Drawing.Size IdealSize { get; private set; }

  public Eto.Drawing.Font? PathFont { get; set; }
  public Eto.Drawing.Font? InfoFont { get; set; }
  public Eto.Drawing.Font? DataFont { get; set; }

  #endregion

  #region Grid entry enumeration

  /// <summary>
  /// Each font left null falls back to a normal-size monospace default: italic for info text and
  /// regular for data text. Throughout the file a field whose text is Mutable is measured and drawn
  /// with the data font and any other field with the info font, so hit testing and drawing agree on
  /// character positions.
  /// </summary>
  private void GetFonts(out Eto.Drawing.Font infoFont, out Eto.Drawing.Font dataFont)
  {
    infoFont = this.InfoFont ?? Grasshopper2.Eto.Drawing.StandardFonts.Mono(Grasshopper2.Eto.Drawing.FontSize.Normal, Eto.Drawing.FontStyle.Italic);
    dataFont = this.DataFont ?? Grasshopper2.Eto.Drawing.StandardFonts.Mono(Grasshopper2.Eto.Drawing.FontSize.Normal, Eto.Drawing.FontStyle.None);
  }

  /// <summary>
  /// Adds the path font, which defaults to bold monospace and is used to measure path entries and
  /// the title.
  /// </summary>
  private void GetFonts(out Eto.Drawing.Font infoFont, out Eto.Drawing.Font dataFont, out Eto.Drawing.Font pathFont)
  {
    GetFonts(out infoFont, out dataFont);
    pathFont = this.PathFont ?? Grasshopper2.Eto.Drawing.StandardFonts.Mono(Grasshopper2.Eto.Drawing.FontSize.Normal, Eto.Drawing.FontStyle.Bold);
  }

  /// <summary>
  /// Count and the indexer cover the whole list, MakeEntry placeholders included, so their indices
  /// match Pos.Entry.
  /// </summary>
  public int Count => _list.Count;
  public GridEntry this[int index] => _list[index];
  /// <summary>
  /// Reads the list by index on each step rather than through its enumerator, skipping MakeEntry
  /// placeholders. Callers see only real content entries.
  /// </summary>
  public IEnumerable<GridEntry> Entries
  {
    get
    {
      for (int i = 0; i < _list.Count; i++)
      {
        var entry = _list[i];
        if (entry is MakeEntry)
          continue;
        yield return entry;
      }
    }
  }

  /// <summary>
  /// Rules enforced: no make entry at the start; every PathEntry after the first position has a
  /// make entry directly before it; a make entry that is not followed by a path entry is removed;
  /// and the list ends with exactly one make entry. For example [Path, D, Path, D] becomes [Path,
  /// D, Make, Path, D, Make]. An empty list becomes a single make entry, so the list is never empty
  /// after this runs. Running it again on its own result changes nothing.
  /// </summary>
  private void UpdateMakeEntries()
  {
    // Delay caret and block repositioning until we are done mucking about
    IDisposable? tracker = null;

    bool IsMakeEntry(int index)
    {
      if (index < 0 || index >= _list.Count)
        return false;
      return _list[index] is MakeEntry;
    }

    bool IsPathEntry(int index)
    {
      if (index < 0 || index >= _list.Count)
        return false;
      return _list[index] is PathEntry;
    }

    // The tracker is created just before the first change to the list. If no change is needed,
    // Caret and Block are left untouched.
    void EnsureTracker()
    {
      if (tracker is null)
        tracker = new CaretTracker(this);
    }

    // Remove first make entry if it is not required
    while (IsMakeEntry(0))
    {
      EnsureTracker();
      _list.RemoveAt(0);
    }

    // But interior boundaries use VSCode style make buttons
    for (int i = 1; i < _list.Count; i++)
    {
      // After an insert, i is bumped past the new make entry so the same path entry is not visited
      // twice. After a removal, i is stepped back because the following entries have shifted down
      // by one.
      bool thisIsPath = IsPathEntry(i);
      bool prevIsMake = IsMakeEntry(i - 1);
      if (thisIsPath && (!prevIsMake))
      {
        EnsureTracker();
        _list.Insert(i, new MakeEntry(true));
        i++;
      }
      else if ((!thisIsPath) && prevIsMake)
      {
        EnsureTracker();
        _list.RemoveAt(i - 1);
        i--;
      }
    }

    // IsMakeEntry(-1) returns false on an empty list, so this also adds the single make entry an
    // empty list needs.
    if (!IsMakeEntry(_list.Count - 1))
    {
      EnsureTracker();
      _list.Add(new MakeEntry(this.Mode == GridMode.Tree));
    }

    // Disposing the tracker maps Caret and Block back onto the entries they referred to before the
    // inserts and removals.
    tracker?.Dispose();
  }

  /// <summary>
  /// Matches by reference through object casts, so any overloaded equality on GridEntry is
  /// bypassed. Returns false with index -1 when the entry is not in the list.
  /// </summary>
  public bool Contains(GridEntry entry, out int index)
  {
    for (int i = 0; i < _list.Count; i++)
    {
      if (((object)_list[i]) == ((object)entry))
      {
        index = i;
        return true;
      }
    }
    index = -1;
    return false;
  }

  /// <summary>
  /// Result of a hit test. Index is -1 with a null Entry when the point misses every entry.
  /// Character is a boundary offset for Name and Item hits and -1 for every other part.
  /// </summary>
  public readonly struct Hit : IEquatable<Hit>
  {
    public readonly int Index;
    public readonly GridEntry? Entry;
    public readonly EntryPart Part;
    public readonly int Character;

    public Hit(int index, GridEntry? entry, EntryPart part, int character)
    {
      this.Index = index;
      this.Entry = entry;
      this.Part = part;
      this.Character = character;
    }

    public override int GetHashCode() => this.Index * 3019 + ((int)this.Part * 4933) + (this.Character * 7307);
    public override string ToString() => $"{this.Index}.{this.Part}[{this.Character}]";

    public override bool Equals(object? obj) => (obj is Hit b) && (this.Equals(b));
    /// <summary>
    /// Equality and hashing use only Index, Part and Character; the Entry reference is left out, so
    /// hits on the same spot compare equal whatever entry object sits there.
    /// </summary>
    public bool Equals(Hit other) => this.Index == other.Index && this.Part == other.Part && this.Character == other.Character;
  }

  /// <summary>
  /// The entry is found by a binary search on vertical bounds, which works because PerformLayout
  /// stacks entries top to bottom in list order. Inside the entry, parts are tested in a fixed
  /// order: index (with 8 pixels of slack to its right), icon, pick, meta, name, item. A button
  /// therefore wins wherever it overlaps text. A column narrower than one pixel has been laid out
  /// as absent and is skipped. A point inside the entry that matches no part still returns the
  /// entry, with EntryPart.None.
  /// </summary>
  public Hit HitAt(Eto.Drawing.PointF location)
  {
    // Clicking outside the grid
    if (location.X < 0.0f || location.X > this.Width || location.Y < 0.0f || location.Y > this.Height)
      return new Hit(-1, null, EntryPart.None, -1);

    // Exact hits
    int index = _list.BinarySearch(x => {
      Layout layout = x.Layout;
      if (layout.EntryBounds.Bottom < location.Y)
        return -1;
      if (layout.EntryBounds.Top > location.Y)
        return +1;
      return 0;
    });
    // A negative search result means no entry covers the Y coordinate, for example in the empty
    // space below the last entry.
    if (index < 0)
      return new Hit(-1, null, EntryPart.None, -1);
    GridEntry entry = _list[index];
    Layout l = entry.Layout;

    // Index, including a bit of empty space to the right of it
    if (l.IndexBounds.AdjustSides(0, 0, 8, 0).Contains(location))
      return new Hit(index, entry, EntryPart.Index, -1);

    // Icon button takes precedence
    if (l.IconBounds.Width > 1.0f)
    {
      var icon = entry.Icon;
      if (l.IconBounds.Contains(location) && icon is not null)
        return new Hit(index, entry, EntryPart.Icon, -1);
    }

    // Pick button takes precedence
    if (l.PickBounds.Width > 1.0f)
    {
      // The pick and meta boxes are shrunk by one pixel on each side, and they only register when
      // the entry allows the action. Otherwise the point falls through to the name and item tests.
      bool pickEnabled = entry.CanPick;
      if (l.PickBounds.AdjustSides(-1).Contains(location) && pickEnabled)
        return new Hit(index, entry, EntryPart.Pick, -1);
    }

    // Meta button takes precedence
    if (l.MetaBounds.Width > 1.0f)
    {
      bool metaEnabled = entry.CanEditMeta;
      if (l.MetaBounds.AdjustSides(-1).Contains(location) && metaEnabled)
        return new Hit(index, entry, EntryPart.Meta, -1);
    }

    // Name takes presedence over item
    if (l.NameBounds.Width > 1.0f)
    {
      if (l.NameBounds.Contains(location) && entry.Name is not null)
      {
        GetFonts(out var infoFont, out var dataFont);
        var font = (entry.Name.Mutable) ? dataFont : infoFont;

        // Returns a boundary between characters rather than the character under the point, which
        // is what caret placement and drag selection need.
        int chr = entry.NameCharBoundaryAt(font, location.X);
        return new Hit(index, entry, EntryPart.Name, chr);
      }
    }
    if(l.ItemBounds.Width > 1.0f)
    {
      if (l.ItemBounds.Contains(location) && entry.Item is not null)
      {
        GetFonts(out var infoFont, out var dataFont);
        var font = (entry.Item.Mutable) ? dataFont : infoFont;

        int chr = entry.ItemCharBoundaryAt(font, location.X);
        return new Hit(index, entry, EntryPart.Item, chr);
      }
    }
    return new Hit(index, entry, EntryPart.None, -1);
  }

  /// <summary>
  /// Used for text hit testing while dragging: a Y above the first entry clamps to entry 0 and a Y
  /// below the last entry clamps to the last one, so a drag past either edge keeps selecting. It
  /// reads _list[0] and the last entry, so it needs at least one entry, which UpdateMakeEntries
  /// provides once content has been loaded.
  /// </summary>
  public Hit HitAtText(Eto.Drawing.PointF location)
  {
    // Hits either name or item
    int index;
    if (location.Y < _list[0].Layout.EntryBounds.Bottom)
      index = 0;
    else if (location.Y > _list.Last().Layout.EntryBounds.Top)
      index = _list.Count - 1;
    else
      index = _list.BinarySearch(x => {
        Layout layout = x.Layout;
        if (layout.EntryBounds.Bottom < location.Y)
          return -1;
        if (layout.EntryBounds.Top > location.Y)
          return +1;
        return 0;
      });
    if (index < 0)
      return new Hit(-1, null, EntryPart.None, -1);
    GridEntry entry = _list[index];
    Layout layout2 = entry.Layout;

    // Horizontally, anything left of the name's right edge belongs to the name. Everything else,
    // including space beyond the item's own bounds, goes to the item, so the end of a line counts
    // as the end of the text.
    if (entry.Name is not null)
    {
      if (layout2.NameBounds.Width > 1.0f)
      {
        // Text's line end is the end of the entry for hit testing
        if (location.X < layout2.NameBounds.Right)
        {
          GetFonts(out var infoFont, out var dataFont);
          var font = (entry.Name?.Mutable ?? false) ? dataFont : infoFont;

          int chr = entry.NameCharBoundaryAt(font, location.X);
          return new Hit(index, entry, EntryPart.Name, chr);
        }
      }
    }
    if (entry.Item is not null)
    {
      if (layout2.ItemBounds.Width > 1.0f)
      {
        GetFonts(out var infoFont, out var dataFont);
        var font = (entry.Item.Mutable) ? dataFont : infoFont;

        int chr = entry.ItemCharBoundaryAt(font, location.X);
        return new Hit(index, entry, EntryPart.Item, chr);
      }
    }
    return new Hit(index, entry, EntryPart.None, -1);
  }

  /// <summary>
  /// Runs in three passes: number the entries, measure the columns, then give each entry a 20 pixel
  /// row and collect the width the widest row needs. IdealSize is derived from that width. Hit
  /// testing and drawing rely on the rows being stacked in list order.
  /// </summary>
  public void PerformLayout()
  {
    int index = 0;
    int lowestIndex = -1;
    foreach (var entry in _list)
    {
      // An override sets the entry's index and restarts automatic counting at the override clipped
      // to zero or more, without advancing past it. An override of -1 therefore gives that entry
      // -1 and numbers the following entries 0, 1, 2 and so on. lowestIndex holds the largest
      // automatically assigned index, or -1 if there is none.
      if (entry.IndexOverride is int indexOverride)
      {
        entry.Index = indexOverride;
        index = entry.Index.Clip(0, int.MaxValue);
      }
      else
      {
        entry.Index = index++;
        lowestIndex = Math.Max(lowestIndex, entry.Index);
      }
    }

    // Names only get a column in list mode, and only if at least one entry has a name
    bool hasName = false;
    // The name column exists only in List mode, and only if some non-make entry has a name.
    // LongestNameString returns an empty string in Tree mode anyway.
    if (this.Mode == GridMode.List)
    {
      foreach (var entry in _list)
      {
        if (entry.Name is not null && entry is not MakeEntry)
        {
          hasName = true;
          break;
        }
      }
    }

    const int entryHeight = 20;
    const int minWidth = 150;
    int dataWidth = Math.Max(this.Width, minWidth);

    GetFonts(out var infoFont, out var dataFont, out var pathFont);
    // The index column is measured on max(10, lowestIndex), so it is always at least two digits
    // wide. With no automatic indices at all it falls back to the 20 pixel row height.
    float pixelLowest = infoFont.MeasureString(Math.Max(10, lowestIndex).ToString()).Width;
    float pixelLongestName = dataFont.MeasureString(this.LongestNameString(dataFont)).Width;

    int indexWidth = (lowestIndex >= 0) ? (int)Math.Ceiling(pixelLowest) : entryHeight;
    int nameWidth = hasName ? (int)Math.Ceiling(pixelLongestName) : 0;
    if (hasName)
      nameWidth = Math.Max(nameWidth, 20);

    // A title needs its own width plus 40 pixels of margin and takes the first 20 pixel row, so
    // the entries start at Y = 20 instead of 0.
    float requiredWidth = string.IsNullOrEmpty(this.Title) ? 0.0f : pathFont.MeasureString(this.Title!).Width + 2 * entryHeight;
    int thisY = string.IsNullOrEmpty(this.Title) ? 0 : entryHeight;
    foreach (var entry in _list)
    {
      if (entry is MakeEntry)
      {
        // Make entries put the rest of the row width into the name slot of the Layout, where
        // DrawMakeEntry writes its "add ... value" text. In Tree mode they also get a 40 pixel
        // meta slot that holds the "{+}" button. With Width 300 and an index column of 16, the
        // text slot is 300 - 16 - 40 - 12 = 232 pixels.
        int itemWidth = dataWidth - indexWidth - 2 * entryHeight - 12;
        if (this.Mode == GridMode.Tree)
          entry.Layout = new Layout(new Eto.Drawing.RectangleF(0, thisY, dataWidth, entryHeight), indexWidth, itemWidth, 0, 0, 2 * entryHeight);
        else
          entry.Layout = new Layout(new Eto.Drawing.RectangleF(0, thisY, dataWidth, entryHeight), indexWidth, itemWidth, 0, 0, 0);
      }
      else
      {
        // Each button column is one row height (20 pixels) wide when shown and zero when absent. A
        // zero width is what makes the Width > 1 tests in HitAt and the drawing code skip it.
        int pickWidth = ((entry.HasPick) && (this.ShowPickButtons)) ? entryHeight : 0;
        int metaWidth = ((entry.HasMeta) && (this.ShowMetaButtons)) ? entryHeight : 0;
        int iconWidth = (entry.Icon is not null) ? entryHeight : 0;

        entry.Layout = new Layout(new Eto.Drawing.RectangleF(0, thisY, dataWidth, entryHeight), indexWidth, nameWidth, iconWidth, pickWidth, metaWidth);

        // Required space for item
        var itemText = entry.Item!.Text;
        // An empty item is measured by its placeholder, so the grid is sized to show the hint
        // text. Non-make entries are assumed to have an Item here.
        if (string.IsNullOrEmpty(itemText))
          itemText = entry.Item!.Placeholder ?? string.Empty;
        var thisFont = (entry is PathEntry) ? pathFont : (entry.Item!.Mutable) ? dataFont : infoFont;
        float itemPixels = (itemText.Length == 0) ? 0.0f : thisFont.MeasureString(itemText).Width;
        // The 13 pixel allowance makes room for the arrow drawn between name and item, and is only
        // counted when the name column exists. Together with 8 pixels after the index and 4 after
        // the item, an entry with index width 16 and a 100 pixel item needs 128 pixels.
        int operatorWidth = (nameWidth == 0) ? 0 : 13;

        // Set our component sizes
        requiredWidth = Math.Max(requiredWidth, indexWidth + 8 + nameWidth + operatorWidth + itemPixels + 4 + iconWidth + pickWidth + metaWidth);
      }

      thisY += entryHeight;
    }

    // Adds 60 pixels of slack to the width and 40 to the height before clipping. A 128 pixel
    // requirement becomes 188 and is clipped up to 250; ten rows without a title give 200 + 40 =
    // 240, which is clipped up to 300.
    int width = (int)Math.Ceiling(requiredWidth) + 3 * entryHeight;
    int height = thisY + 2 * entryHeight;
    this.IdealSize = new Eto.Drawing.Size(width.Clip(250, 1000), height.Clip(300, 800));
  }

  /// <summary>
  /// Returns the name string whose measured width in the given font is largest, not the one with
  /// the most characters. An empty name is measured by its placeholder. Path and make entries are
  /// ignored.
  /// </summary>
  private string LongestNameString(Eto.Drawing.Font font)
  {
    if (this.Mode == GridMode.Tree)
      return string.Empty;
    var result = string.Empty;
    float width = 0.0f;
    foreach (var entry in _list)
    {
      if (entry is MakeEntry || entry is PathEntry)
        continue;
      var name = entry.Name?.Text;
      if (string.IsNullOrEmpty(name))
        name = entry.Name?.Placeholder ?? string.Empty;
      float currentWidth = font.MeasureString(name).Width;
      if (currentWidth > width)
      {
        width = currentWidth;
        result = name;
      }
    }

    return result;
  }

  #endregion

  #region Listen to entry modified events

  public event EventHandler? Modified;
  /// <summary>
  /// The layout always runs before listeners are told, so a Modified handler sees current layouts
  /// and IdealSize.
  /// </summary>
  private void OnModified()
  {
    this.PerformLayout();
    if (!_suspendModifiedEvent)
      this.Modified?.Invoke(this, EventArgs.Empty);
  }

  private void EntryModifiedHandler(object? sender, EventArgs e) => this.OnModified();

  /// <summary>
  /// Removing the handler before adding it makes repeated calls for the same entry leave exactly
  /// one subscription.
  /// </summary>
  private void ListenTo(GridEntry? entry)
  {
    if (entry is null)
      return;

    entry.Modified -= EntryModifiedHandler;
    entry.Modified += EntryModifiedHandler;
  }
  #endregion

  #region Loading and management of entry lists
  /// <summary>
  /// A CreateEntry handler fills in Entry. Leaving it null tells MakeDataEntry that no entry can be
  /// made.
  /// </summary>
  public sealed class CreateEntryEventArgs : EventArgs
  {
    public GridEntry? Entry { get; set; }
    public CreateEntryEventArgs() : base() { }
  }
  public event EventHandler<CreateEntryEventArgs>? CreateEntry;

  /// <summary>
  /// If both the list and the new tree are empty, the inner overload returns early. The
  /// UpdateMakeEntries call here is then what adds the lone make entry, and Modified is not raised.
  /// Otherwise the inner call has already normalised the list and this one finds nothing to change.
  /// </summary>
  public void LoadContent(Data.ITree tree, Types.Assistant.ITypeAssistant? fallbackAssistant, Parameters.IPresets? presets)
  {
    this.LoadContent(TreeToEntries(tree, fallbackAssistant, presets));
    this.UpdateMakeEntries();
  }

  /// <summary>
  /// Produces, for each path in order, a PathEntry followed by one DataEntry per pear in its twig.
  /// The sequence is lazy and is read once by the ToArray in LoadContent.
  /// </summary>
  private static IEnumerable<GridEntry> TreeToEntries(Data.ITree tree, Types.Assistant.ITypeAssistant? fallBackAssistant, Parameters.IPresets? presets)
  {
    for (int i = 0; i < tree.PathCount; i++)
    {
      yield return new PathEntry(tree.Paths[i]);

      foreach (var pear in tree.Twigs[i].Pears)
      {
        // A fallback assistant, when given, is used for every pear. Otherwise one is looked up
        // from each pear's type, and a null pear keeps a null assistant.
        var assistant = fallBackAssistant;
        if (assistant is null && pear is not null)
          assistant = Types.Assistant.TypeAssistantServer.FindByType(pear.Type);
        yield return new DataEntry(assistant, presets, pear);
      }
    }
  }

  public void LoadContent(Data.Meta.MetaData data)
  {
    this.LoadContent(MetaToEntries(data));
    this.UpdateMakeEntries();
  }

  private static IEnumerable<GridEntry> MetaToEntries(Data.Meta.MetaData data)
  {
    if (data.IsNullOrEmpty())
      yield break;

    // Names and values come back as parallel arrays, and entry i pairs names[i] with values[i].
    data.GetNamesAndValues(out Data.Meta.MetaName[] names, out Data.Meta.MetaValue[] values);
    for (int i = 0; i < names.Length; i++)
      yield return new MetaEntry(names[i], values[i]);
  }

  /// <summary>
  /// The incoming sequence is read exactly once. Reloading an empty list with empty content does
  /// nothing at all, not even raise Modified. Any other load replaces the list, subscribes to the
  /// new entries, restores the make entries and raises Modified.
  /// </summary>
  public void LoadContent(IEnumerable<GridEntry> entries)
  {
    var array = entries.ToArray();

    if ((_list.Count == 0) && (array.Length == 0))
      return;
    _list.Clear();
    _list.AddRange(array);

    foreach (var entry in array)
      this.ListenTo(entry);

    this.UpdateMakeEntries();
    this.OnModified();
  }

  // Insert a new entry at the index position
  // Inserted entry is selected and caret set to the first text field in the entry
  public bool MakeDataEntry(int index)
  {
    // Can't create entries!
    if (this.CreateEntry is null)
      return false;

    // The event is invoked synchronously, and the handler's choice is read back from the args
    // right after.
    var args = new CreateEntryEventArgs();
    this.CreateEntry?.Invoke(this, args);
    var entry = args.Entry;

    // We were asked for an entry but are unwilling to provide one
    if (entry is null)
      return false;

    // Create a new path entry in case we have none and we need to insert before
    if (this.Mode == GridMode.Tree)
    {
      // In Tree mode a data entry must sit under a path. If the first path entry is at or after
      // the insertion point, a PathEntry with Path.Zero is put at position 0 and the target shifts
      // down by one. For a tree list holding only [Make], MakeDataEntry(0) produces [Path, New,
      // Make].
      int idx = _list.FindIndex(e => e is PathEntry);
      if ((idx < 0) || (idx >= index))
      {
        var pathEntry = new PathEntry(Data.Path.Zero);
        this.ListenTo(pathEntry);
        _list.Insert(0, pathEntry);
        index++;
      }
    }

    _list.Insert(index, entry);
    this.ListenTo(entry);

    // The caret goes to the end of the new entry's first text field and the block to its start, so
    // the whole text is selected and typing replaces it. UpdateMakeEntries runs afterwards and
    // remaps both if the make entries shift.
    if (entry.Name is not null)
    {
      this.Caret = new Pos(index, Field.Name, entry.Name.Text.GraphemeCount());
      this.Block = new Pos(index, Field.Name, 0);
    }
    else if (entry.Item is not null)
    {
      this.Caret = new Pos(index, Field.Item, entry.Item.Text.GraphemeCount());
      this.Block = new Pos(index, Field.Item, 0);
    }

    this.UpdateMakeEntries();
    this.OnModified();
    return true;
  }

  // Insert a new path entry at the index position
  // Inserted entry is selected and caret set to the first text field in the entry
  public bool MakePathEntry(int index)
  {
    // You cannot create path entries in list mode
    if (this.Mode != GridMode.Tree)
      return false;

    // Find a suitable path by looking at neighbouting path entries. Just pick the prior one
    Data.Path path = Data.Path.Zero;
    // Searches backwards for the closest earlier PathEntry and uses its path's Increment().
    // Path.Zero is used when there is none, or when that entry's current value is null.
    for (int i = index - 1; i >= 0; i--)
    {
      if (_list[i] is not PathEntry pathEntry)
        continue;
      path = pathEntry.ItemT.CurrentState.Value;
      if (path is null)
        path = Data.Path.Zero;
      else
        path = path.Increment();
      break;
    }

    // Insert the new path entry
    var entry = new PathEntry(path);
    // The caret goes to the end of the new path text and the block to its start, selecting it for
    // immediate retyping.
    _list.Insert(index, entry);
    this.ListenTo(entry);

    // Update caret and block and select the new stuff
    if (entry.Item is not null)
    {
      this.Caret = new Pos(index, Field.Item, entry.Item.Text.GraphemeCount());
      this.Block = new Pos(index, Field.Item, 0);
    }

    this.UpdateMakeEntries();
    this.OnModified();
    return true;
  }

  /// <summary>
  /// Returns (null, -1) when no earlier entry passes the filters. The defaults skip both path and
  /// make entries; the caret movement code passes false for paths so that path text can be reached.
  /// </summary>
  public (GridEntry? entry, int index) PrevEntry(int index, bool omitPathEntries = true, bool omitMakeEntries = true)
  {
    for (int i = index - 1; i >= 0; --i)
    {
      if (omitPathEntries && (_list[i] is PathEntry))
        continue;
      if (omitMakeEntries && (_list[i] is MakeEntry))
        continue;
      return (_list[i], i);
    }
    return (null, -1);
  }

  /// <summary>
  /// Mirror of PrevEntry searching forward, with the same filters and the same (null, -1) result
  /// when nothing qualifies.
  /// </summary>
  public (GridEntry? entry, int index) NextEntry(int index, bool omitPathEntries = true, bool omitMakeEntries = true)
  {
    for (int i = index + 1; i < _list.Count; ++i)
    {
      if (omitPathEntries && (_list[i] is PathEntry))
        continue;
      if (omitMakeEntries && (_list[i] is MakeEntry))
        continue;

      return (_list[i], i);
    }
    return (null, -1);
  }

  /// <summary>
  /// Uses HitAt only to find the entry, then tests the name and item bounds directly. The offset
  /// comes from NameCharAt or ItemCharAt, so it is the character under the point rather than the
  /// nearest boundary. A point over a button or the index gives an invalid Pos.
  /// </summary>
  public Pos PosAt(Eto.Drawing.PointF location)
  {
    var hit = this.HitAt(location);
    if (hit.Index < 0)
      return new Pos(-1, Field.None, -1);

    var entry = hit.Entry!;
    if (entry.Name is not null)
    {
      if (entry.Layout.NameBounds.Contains(location))
      {
        GetFonts(out var infoFont, out var dataFont);
        var font = (entry.Name.Mutable) ? dataFont : infoFont;
        int chr = entry.NameCharAt(font, location.X);
        return new Pos(hit.Index, Field.Name, chr);
      }
    }
    if (entry.Item is not null)
    {
      if (entry.Layout.ItemBounds.Contains(location))
      {
        GetFonts(out var infoFont, out var dataFont);
        var font = (entry.Item.Mutable) ? dataFont : infoFont;
        int chr = entry.ItemCharAt(font, location.X);
        return new Pos(hit.Index, Field.Item, chr);
      }
    }
    return new Pos(-1, Field.None, -1);
  }

  /// <summary>
  /// Guards list indexing: the Pos must have a field and point at an existing entry.
  /// </summary>
  private bool InRange(Pos pos) => pos.IsValid && pos.Entry >= 0 && pos.Entry < _list.Count;

  public enum Field { None, Name, Item }
  /// <summary>
  /// Ordered by entry, then by field (None before Name before Item), then by character. This puts a
  /// name ahead of the item of the same entry, matching reading order.
  /// </summary>
  public readonly struct Pos : IEquatable<Pos>, IComparable<Pos>
  {
    public readonly int Entry;
    public readonly Field Field;
    public readonly int Char;

    public Pos(int index, Field field, int character)
    {
      // Sanity check and value adjustment
      if (index < -1)
        throw new IndexOutOfRangeException("The index may not be less than -1.");
      // An entry index of -1 is allowed only with Field.None. A character of -1 is allowed but
      // stored as 0, so new Pos(-1, Field.None, -1) has Entry -1 and Char 0. Any other negative
      // value throws.
      if (character < -1)
        throw new IndexOutOfRangeException("The character may not be less than -1.");
      if (index == -1 && field != Field.None)
        throw new IndexOutOfRangeException("The field may not be set when the index is unset.");

      this.Entry = index;
      this.Field = field;
      this.Char = Math.Max(0, character);
    }

    public static bool operator ==(Pos a, Pos b) => a.Equals(b);
    public static bool operator !=(Pos a, Pos b) => !a.Equals(b);

    public bool IsValid => this.Field != Field.None;
    public override int GetHashCode() => (this.Entry * 4339 + 3)          ^ ((int)this.Field * 5334 + 17) ^ (this.Entry * 7001 + 59);
    public override string ToString() => $"{this.Entry},{this.Field}@{this.Char}";

    public override bool Equals(object? obj) => obj is Pos p && this.Equals(p);
    public bool Equals(Pos other) => this.Entry == other.Entry && this.Field == other.Field && this.Char == other.Char;

    public int CompareTo(Pos other)
    {
      int result = this.Entry.CompareTo(other.Entry);
      if (result == 0)
      {
        result = this.Field.CompareTo(other.Field);
        if (result == 0)
          result = this.Char.CompareTo(other.Char);
      }
      return result;
    }

    /// <summary>
    /// Afterwards a is not after b. If only one is valid, both take its value; if neither is, a
    /// takes b's value. Callers can therefore use a..b as a range without checking validity
    /// separately.
    /// </summary>
    public static void Sort(ref Pos a, ref Pos b)
    {
      if (a.IsValid)
      {
        if (b.IsValid)
        {
          if (a.CompareTo(b) > 0)
            Maths.Swap(ref a, ref b);
        }
        else
          b = a;
      }
      else
        a = b;
    }
  }

  /// <summary>
  /// Records Caret and Block together with the entry objects they point at. On Dispose each
  /// position is rebuilt at its entry's new index with the same field and character. For example, a
  /// caret on entry 3 becomes entry 5 after two entries are inserted above it.
  /// </summary>
  private sealed class CaretTracker : IDisposable
  {
    private readonly GridEntries Owner;
    private readonly Pos Caret;
    private readonly Pos Block;
    private readonly GridEntry? CaretEntry;
    private readonly GridEntry? BlockEntry;

    /// <summary>
    /// A position outside the list records no entry, so Dispose will treat it as lost.
    /// </summary>
    public CaretTracker(GridEntries owner)
    {
      this.Owner = owner;
      this.Caret = owner.Caret;
      this.Block = owner.Block;

      if (this.Caret.Entry >= 0 && this.Caret.Entry < owner._list.Count)
        this.CaretEntry = owner._list[this.Caret.Entry];
      if (this.Block.Entry >= 0 && this.Block.Entry < owner._list.Count)
        this.BlockEntry = owner._list[this.Block.Entry];
    }

    public void Dispose()
    {
      bool foundCaret = false;
      for (int i = 0; i < this.Owner._list.Count; i++)
      {
        if (((object)this.Owner._list[i]) == ((object)this.CaretEntry))
        {
          foundCaret = true;
          this.Owner.Caret = new Pos(i, this.Caret.Field, this.Caret.Char);
          break;
        }
      }
      // If the caret's entry is gone, both positions become the default, invalid Pos, which clears
      // the text selection completely.
      if (!foundCaret)
      {
        this.Owner.Caret = default;
        this.Owner.Block = default;
        return;
      }

      bool foundBlock = false;
      for (int i = 0; i < this.Owner._list.Count; i++)
      {
        if (((object)this.Owner._list[i]) == ((object)this.BlockEntry))
        {
          foundBlock = true;
          this.Owner.Block = new Pos(i, this.Block.Field, this.Block.Char);
          break;
        }
      }
      // If only the block's entry is gone, the selection collapses onto the caret instead of being
      // cleared.
      if (!foundBlock)
      {
        this.Owner.Block = this.Owner.Caret;
        return;
      }
    }
  }

  #endregion

  #region Selection

  public int SelectedCount
  {
    get
    {
      int result = 0;
      foreach (var entry in _list)
      {
        if (entry.Selected)
          result++;
      }
      return result;
    }
  }

  /// <summary>
  /// Returns true only if at least one entry changed state. DeselectAllEntries follows the same
  /// rule.
  /// </summary>
  public bool SelectAllEntries()
  {
    bool result = false;
    foreach (var entry in _list)
    {
      if (!entry.Selected)
      {
        entry.Selected = true;
        result = true;
      }
    }
    return result;
  }

  public bool DeselectAllEntries()
  {
    bool result = false;
    foreach (var entry in _list)
    {
      if (entry.Selected)
      {
        entry.Selected = false;
        result = true;
      }
    }
    return result;
  }

  /// <summary>
  /// Returns whether any selection flag changed. Promote makes the entry the only selected one, but
  /// does nothing if it is already selected, so other selected entries stay selected in that case.
  /// Include and Exclude touch only the given entry. Inverse toggles it and reports a change
  /// whenever the entry is in the list.
  /// </summary>
  public bool SelectOneEntry(GridEntry entry, Grasshopper2.Extensions.SelectionMode mode)
  {
    bool result = false;
    switch (mode)
    {
      case Grasshopper2.Extensions.SelectionMode.Promote:
        if (!entry.Selected)
        {
          foreach (var other in _list)
          {
            if (other == entry)
            {
              if (!other.Selected)
              {
                result = true;
                other.Selected = true;
              }
            }
            else
            {
              if (other.Selected)
              {
                result = true;
                other.Selected = false;
              }
            }
          }
        }
        break;
      case Grasshopper2.Extensions.SelectionMode.Include:
        foreach (var other in _list)
        {
          if (other == entry && !other.Selected)
          {
            result = true;
            other.Selected = true;
          }
        }
        break;
      case Grasshopper2.Extensions.SelectionMode.Exclude:
        foreach (var other in _list)
        {
          if (other == entry && other.Selected)
          {
            result = true;
            other.Selected = false;
          }
        }
        break;
      case Grasshopper2.Extensions.SelectionMode.Inverse:
        foreach (var other in _list)
        {
          if (other == entry)
          {
            result = true;
            other.Selected = !other.Selected;
          }
        }
        break;
    }
    return result;
  }

  #endregion

  #region Selection of text

  /// <summary>
  /// A double-click style word selection. Caret goes to the end of the word and Block to its start.
  /// A miss, a make entry or a non-text part sets both to an invalid position, which clears any
  /// existing text selection. Returns false when the result equals the current state.
  /// </summary>
  public bool SelectWord(Eto.Drawing.PointF point)
  {
    var caret = new Pos(-1, Field.None, -1);
    var block = caret;

    var hit = this.HitAt(point);
    if (hit.Index >= 0 && hit.Entry is not MakeEntry)
    {
      GetFonts(out var infoFont, out var dataFont);
      if (hit.Part == EntryPart.Name)
      {
        var font = (hit.Entry!.Name!.Mutable) ? dataFont : infoFont;
        if (FindWordBlock(hit.Entry.Name!.Text, hit.Entry.NameCharAt(font, point.X), out int s0, out int s1))
        {
          caret = new Pos(hit.Index, Field.Name, s0);
          block = new Pos(hit.Index, Field.Name, s1);
        }
      }
      else if (hit.Part == EntryPart.Item)
      {
        var font = (hit.Entry!.Item!.Mutable) ? dataFont : infoFont;
        if (FindWordBlock(hit.Entry.Item!.Text, hit.Entry.ItemCharAt(font, point.X), out int s0, out int s1))
        {
          caret = new Pos(hit.Index, Field.Item, s0);
          block = new Pos(hit.Index, Field.Item, s1);
        }
      }
    }

    if (this.Caret == caret && this.Block == block)
      return false;
    this.Caret = caret;
    this.Block = block;
    return true;
  }

  /// <summary>
  /// Chooses a region by the class of the character at the index: whitespace runs, word runs
  /// (letters, digits, symbols and '.', '-' and '+', so a number such as 1.5e-3 counts as one
  /// word), or runs of other punctuation. For a region (2, 4), caret is 5 and block is 2.
  /// </summary>
  private static bool FindWordBlock(string text, int index, out int caret, out int block)
  {
    caret = 0;
    block = 0;

    if (index < 0 || index >= text.Length)
      return false;
    // A point past the last character gives no word.
    var ch = text[index];

    (int b, int e) result;
    if (Char.IsWhiteSpace(ch))
      result = text.FindWhiteRegion(index);
    else if (Char.IsLetterOrDigit(ch) || Char.IsSymbol(ch) || ch == '.' || ch == '-' || ch == '+')
      result = text.FindWordRegion(index);
    else
      result = text.FindSymbolRegion(index);

    // The region ends are read as inclusive, so the end is widened by one. The caret is placed
    // after the word and the block at its start.
    caret = result.e + 1;
    block = result.b;
    return true;
  }

  /// <summary>
  /// Block goes to the start of the first non-make entry's first field (its name if it has one) and
  /// Caret to the end of the last non-make entry's last field (its item if it has one). Returns
  /// false when there is no such entry.
  /// </summary>
  public bool SelectAllText()
  {
    Pos a = default;
    for (int i = 0; i < _list.Count; i++)
    {
      var entry = _list[i];
      if (entry is MakeEntry)
        continue;
      if (entry.Name is not null)
      {
        a = new Pos(i, Field.Name, 0);
        break;
      }
      else if (entry.Item is not null)
      {
        a = new Pos(i, Field.Item, 0);
        break;
      }
    }

    Pos b = default;
    for (int i = _list.Count - 1; i >= 0; i--)
    {
      var entry = _list[i];
      if (entry is MakeEntry)
        continue;
      if (entry.Item is not null)
      {
        b = new Pos(i, Field.Item, entry.Item.Text.GraphemeCount());
        break;
      }
      else if (entry.Name is not null)
      {
        b = new Pos(i, Field.Name, entry.Name.Text.GraphemeCount());
        break;
      }
    }

    if (!a.IsValid || !b.IsValid)
      return false;
    bool result = false;
    if (this.Caret != b)
    {
      result = true;
      this.Caret = b;
    }
    if (this.Block != a)
    {
      result = true;
      this.Block = a;
    }

    return result;
  }

  /// <summary>
  /// Collapses the selection onto the caret, so the caret stays where it was.
  /// </summary>
  public bool DeselectAllText()
  {
    if (this.Block == this.Caret)
      return false;
    this.Block = this.Caret;
    return true;
  }

  /// <summary>
  /// Promote moves both ends to the position. Include moves only the caret, extending the selection
  /// from the current block. Inverse ignores the position and swaps the two ends. Any other mode
  /// leaves both unchanged. Returns whether anything changed.
  /// </summary>
  public bool PlaceCaret(Pos position, Grasshopper2.Extensions.SelectionMode mode)
  {
    var caret = this.Caret;
    var block = this.Block;

    switch (mode)
    {
      case Grasshopper2.Extensions.SelectionMode.Promote:
      {
        caret = position;
        block = position;
        break;
      }
      case Grasshopper2.Extensions.SelectionMode.Include:
      {
        caret = position;
        break;
      }
      case Grasshopper2.Extensions.SelectionMode.Inverse:
      {
        Pos swap = block;
        block = caret;
        caret = swap;
        break;
      }
    };

    bool result = false;
    if (this.Caret != caret)
    {
      result = true;
      this.Caret = caret;
    }
    if (this.Block != block)
    {
      result = true;
      this.Block = block;
    }

    return result;
  }

  /// <summary>
  /// Builds the clipboard text: one line per entry in the range, with name and item joined by a
  /// tab. InsertRows and SplitRow parse text back in this same format.
  /// </summary>
  private string SelectedString
  {
    get
    {
      if (!this.Caret.IsValid)
        return string.Empty;

      var a = this.Caret;
      var b = this.Block;
      Pos.Sort(ref a, ref b);
      if (a == b)
        return string.Empty;

      var builder = new System.Text.StringBuilder();
      for (int i = a.Entry; i <= b.Entry; i++)
      {
        var entry = _list[i];
        string? name = null;
        string? item = null;
        if (entry.Name is not null)
          name = entry.Name.Text;
        if (entry.Item is not null)
          item = entry.Item.Text;

        // The end cut is applied before the start cut, so when both fall in the same field the
        // offsets still refer to the original text. An item "abcdef" with a at 2 and b at 5
        // becomes "abcde" and then "cde". An end in a name drops that entry's item, and a start in
        // an item drops that entry's name.
        if (b.Entry == i)
        {
          if (b.Field == Field.Name)
          {
            name = name!.SubstringByGraphemes(0, b.Char);
            item = null;
          }
          else if (b.Field == Field.Item)
          {
            item = item!.SubstringByGraphemes(0, b.Char);
          }
        }

        if (a.Entry == i)
        {
          if (a.Field == Field.Name)
          {
            name = name!.SubstringByGraphemes(a.Char);
          }
          else if (a.Field == Field.Item)
          {
            name = null;
            item = item!.SubstringByGraphemes(a.Char);
          }
        }

        if (builder.Length > 0)
          builder.AppendLine();
        if (name is not null && item is not null)
          builder.Append(name + "\t" + item);
        else if (name is not null)
          builder.Append(name);
        else if (item is not null)
          builder.Append(item);
      }
      return builder.ToString();
    }
  }

  #endregion

  #region Keyboard handling

  /// <summary>
  /// Arrow keys are handled before the Control check, so Control or Command with an arrow reaches
  /// the arrow code and never the shortcuts. Every key press restarts the caret blink.
  /// </summary>
  public void HandleKeyPress(Eto.Forms.KeyEventArgs e)
  {
    _caretTime = DateTime.UtcNow;

    switch (e.Key)
    {
      case Eto.Forms.Keys.Up:
      case Eto.Forms.Keys.Down:
      case Eto.Forms.Keys.Left:
      case Eto.Forms.Keys.Right:
      {
        e.Handled = true;
        this.HandleArrowKey(e);
        return;
      }
    }

    if (e.Modifiers.IsControl())
    {
      this.HandleShortcutKey(e);
      return;
    }

    switch (e.Key)
    {
      case Eto.Forms.Keys.Delete: e.Handled = true; this.HandleDeleteKey(); break;
      case Eto.Forms.Keys.Backspace: e.Handled = true; this.HandleBackSpaceKey(); break;
      case Eto.Forms.Keys.Enter: e.Handled = true; this.HandleEnterKey(); break;
      // Shift-Tab counts only when Shift is the sole modifier.
      case Eto.Forms.Keys.Tab: e.Handled = true; this.HandleTabKey(e.Modifiers == Eto.Forms.Keys.Shift); break;
      case Eto.Forms.Keys.Escape: e.Handled = true; this.HandleEscapeKey(); break;
    }
  }

  /// <summary>
  /// The return value reports whether anything happened. A and D return the selection change but do
  /// not set Handled.
  /// </summary>
  private bool HandleShortcutKey(Eto.Forms.KeyEventArgs e)
  {
    switch (e.Key)
    {
      case Eto.Forms.Keys.C:
      {
        var selection = this.SelectedString;
        if (!string.IsNullOrEmpty(selection))
        {
          Eto.Forms.Clipboard.Instance.Text = selection;
          e.Handled = true;
          return true;
        }
        return false;
      }
      case Eto.Forms.Keys.V:
      {
        if (Eto.Forms.Clipboard.Instance.ContainsText)
        {
          var text = Eto.Forms.Clipboard.Instance.Text;
          if (!string.IsNullOrEmpty(text))
          {
            e.Handled = true;
            return this.InsertText(text!);
          }
        }
        return false;
      }
      // Cut copies a non-empty selection and then deletes it. Modified is raised only if text was
      // actually removed.
      case Eto.Forms.Keys.X:
      {
        var selection = this.SelectedString;
        if (!string.IsNullOrEmpty(selection))
        {
          Eto.Forms.Clipboard.Instance.Text = selection;
          e.Handled = true;
        }
        bool deleted = this.DeleteSelectedText();
        if (deleted)
          this.OnModified();
        return deleted;
      }
      case Eto.Forms.Keys.A: return this.SelectAllText();
      case Eto.Forms.Keys.D: return this.DeselectAllText();
    }
    return false;
  }

  /// <summary>
  /// Joins the text before the start of the selection with the text after its end into the start
  /// field (a selection from a name into the item of the same entry keeps each part in its own
  /// field), then removes all the entries in between together with the end entry. The text is
  /// counted in graphemes, not code units.
  /// </summary>
  private bool DeleteSelectedText()
  {
    // Needs two valid, distinct positions. The ends are sorted so a is the start.
    if (!this.Caret.IsValid || !this.Block.IsValid)
      return false;
    if (this.Caret == this.Block)
      return false;

    var a = this.Caret;
    var b = this.Block;
    Pos.Sort(ref a, ref b);

    // Protect against invalid interactive pos params from interactive state changes
    if (!this.InRange(a) || !this.InRange(b))
      return false;

    var entryA = _list[a.Entry];
    var entryB = _list[b.Entry];

    string s;
    if (a.Field == Field.Name)
      s = entryA.Name!.Text.SubstringByGraphemes(0, a.Char);
    else
      s = entryA.Item!.Text.SubstringByGraphemes(0, a.Char);

    string t;
    if (b.Field == Field.Name)
      t = entryB.Name!.Text.SubstringByGraphemes(b.Char);
    else
      t = entryB.Item!.Text.SubstringByGraphemes(b.Char);

    // s is the start field's text up to a and t is the end field's text from b. For items "hello"
    // in entry 0 and "world" in entry 1, with a = (0, Item, 2) and b = (1, Item, 3), s is "he" and
    // t is "ld". Entry 0's item becomes "held", entry 1 is removed and the caret lands at (0,
    // Item, 2).
    string st = s + t;

    int caretResult;

    caretResult = s.GraphemeCount();
    // When the range runs from a name into the item of the same entry, each part is written back
    // to its own field. In every other case the joined text goes into the start field.
    if (a.Field == Field.Name && b.Field == Field.Item && a.Entry == b.Entry)
    {
      entryA.SetName(s);
      entryA.SetItem(t);
      this.Caret = new Pos(a.Entry, Field.Name, caretResult);
      this.Block = this.Caret;
    }
    else if (a.Field == Field.Name)
    {
      entryA.SetName(st);
      this.Caret = new Pos(a.Entry, Field.Name, caretResult);
      this.Block = this.Caret;
    }
    else
    {
      entryA.SetItem(st);
      this.Caret = new Pos(a.Entry, Field.Item, caretResult);
      this.Block = this.Caret;
    }

    // Every entry after the start up to and including the end entry is removed, whatever its kind,
    // path and make entries included.
    if (b.Entry > a.Entry)
      _list.RemoveRange(a.Entry + 1, b.Entry - a.Entry);

    return true;
  }

  #region Arrow navigation

  private void HandleArrowKey(Eto.Forms.KeyEventArgs e)
  {
    e.Handled = true;

    switch (e.Key)
    {
      case Eto.Forms.Keys.Left: this.HandleLeftKey(e.Modifiers); return;
      case Eto.Forms.Keys.Right: this.HandleRightKey(e.Modifiers); return;
      case Eto.Forms.Keys.Up: this.HandleUpKey(e.Modifiers); return;
      case Eto.Forms.Keys.Down: this.HandleDownKey(e.Modifiers); return;
    }
  }

  /// <summary>
  /// Without Shift, a selection collapses to its start and the caret does not move further. With
  /// Option the caret moves by word; with Command it goes to the start of the field. Option wins
  /// when both are held. With Shift the block stays put, so the selection grows or shrinks.
  /// </summary>
  private void HandleLeftKey(Eto.Forms.Keys modifiers)
  {
    var caret = this.Caret;
    var block = this.Block;
    bool hasShift = modifiers.HasShift();
    bool hasOption = modifiers.HasOption();
    bool hasCommand= modifiers.HasCommand();

    // Without holding shift, moving left when a range is selected forces caret and block to the start of the range
    if (caret != block && !hasShift)
    {
      Pos.Sort(ref caret, ref block);
      this.Caret = caret;
      this.Block = caret;
      return;
    }

    // Option already has an itemized editor shortcut mapping
    if (hasCommand && hasOption)
      hasCommand = false;

    // MovePosLeft's second argument selects word movement and its third selects movement to the
    // start of the field.
    this.Caret = MovePosLeft(caret, hasOption, hasCommand);
    if (!hasShift)
      this.Block = this.Caret;
  }

  private void HandleRightKey(Eto.Forms.Keys modifiers)
  {
    var caret = this.Caret;
    var block = this.Block;
    bool hasShift = modifiers.HasShift();
    bool hasOption = modifiers.HasOption();
    bool hasCommand = modifiers.HasCommand();

    // Without holding shift, moving right when a range is selected forces caret and block to the end of the range
    if (caret != block && !hasShift)
    {
      Pos.Sort(ref caret, ref block);
      this.Caret = block;
      this.Block = block;
      return;
    }

    // Option already has an itemized editor shortcut mapping
    if (hasCommand && hasOption)
      hasCommand = false;

    this.Caret = MovePosRight(caret, hasOption, hasCommand);
    if (!hasShift)
      this.Block = this.Caret;
  }

  /// <summary>
  /// Without Shift, a selection first collapses to its earlier end and the caret moves up from
  /// there.
  /// </summary>
  private void HandleUpKey(Eto.Forms.Keys modifiers)
  {
    var caret = this.Caret;
    var block = this.Block;
    bool hasShift = modifiers.HasShift();

    if (!hasShift && caret != block)
      Pos.Sort(ref caret, ref block);
    this.Caret = MovePosUp(caret);
    if (!hasShift)
      this.Block = this.Caret;
  }

  private void HandleDownKey(Eto.Forms.Keys modifiers)
  {
    var caret = this.Caret;
    var block = this.Block;
    bool hasShift = modifiers.HasShift();

    // Sorting and then swapping leaves the later end in caret, so a collapsed selection moves down
    // from its bottom end.
    if (!hasShift && caret != block)
    {
      Pos.Sort(ref caret, ref block);
      Maths.Swap(ref caret, ref block);
    }
    this.Caret = MovePosDown(caret);
    if (!hasShift)
      this.Block = this.Caret;
  }

  /// <summary>
  /// Inside a field it steps one grapheme, one word or to the start. At the start of a name it
  /// jumps to the end of the previous entry's last field; path entries count, make entries are
  /// skipped. At the start of an item it goes to the end of the entry's own name if there is one,
  /// and only then to the previous entry.
  /// </summary>
  private Pos MovePosLeft(Pos pos, bool word, bool line)
  {
    // Defensive
    if (pos.Entry < 0)
      return pos;

    if (pos.Field == Field.Name)
    {
      if (pos.Char == 0)
      {
        // Handle reverting to item if one is available
        var (entry, i) = this.PrevEntry(pos.Entry, false, true);
        if (entry is null)
          return pos;

        if (entry.Item is not null)
          return new Pos(i, Field.Item, entry.Item.Text.GraphemeCount());
        if (entry.Name is not null)
          return new Pos(i, Field.Name, entry.Name.Text.GraphemeCount());
        return pos;
      }

      // The text model is built on the field's text and current offset, and only its resulting
      // Caret is kept. The text itself is not changed.
      var textNameMove = new Prose.TextWithCaret(_list[pos.Entry].Name!.Text, pos.Char, 0);
      if (word)
        return new Pos(pos.Entry, Field.Name, textNameMove.ControlCaretLeft().Caret);
      else if (line)
        return new Pos(pos.Entry, Field.Name, 0);
      return new Pos(pos.Entry, Field.Name, textNameMove.MoveCaretLeft().Caret);
    }

    if (pos.Field == Field.Item)
    {
      if (pos.Char == 0)
      {
        // Revert to name if it is available
        if (_list[pos.Entry].Name is not null)
          return new Pos(pos.Entry, Field.Name, _list[pos.Entry].Name!.Text.GraphemeCount());

        // Handle reverting to item in prev entry if one is available
        var (entry, i) = this.PrevEntry(pos.Entry, false, true);
        if (entry is null)
          return pos;

        if (entry.Item is not null)
          return new Pos(i, Field.Item, entry.Item.Text.GraphemeCount());
        if (entry.Name is not null)
          return new Pos(i, Field.Name, entry.Name.Text.GraphemeCount());
        return pos;
      }

      var textItemMove = new Prose.TextWithCaret(_list[pos.Entry].Item!.Text, pos.Char, 0);
      if (word)
        return new Pos(pos.Entry, Field.Item, textItemMove.ControlCaretLeft().Caret);
      else if (line)
        return new Pos(pos.Entry, Field.Item, 0);
      return new Pos(pos.Entry, Field.Item, textItemMove.MoveCaretLeft().Caret);
    }

    return pos;
  }

  /// <summary>
  /// Mirror of MovePosLeft. Past the end of an item it goes to the start of the next entry's first
  /// field. Past the end of a name it goes to the start of the entry's own item first. At the last
  /// reachable position the position is returned unchanged.
  /// </summary>
  private Pos MovePosRight(Pos pos, bool word, bool line)
  {
    // Defensive
    if (pos.Entry < 0 || pos.Entry >= _list.Count)
      return pos;
    var entry = _list[pos.Entry];
    var managed = pos.Field;

    if (managed == Field.Item)
    {
      var item = entry.Item!.Text;
      if (pos.Char >= item.GraphemeCount())
      {
        var (next, i2) = this.NextEntry(pos.Entry, false, true);
        if (next is null)
          return pos;

        if (next.Name is not null)
          return new Pos(i2, Field.Name, 0);
        if (next.Item is not null)
          return new Pos(i2, Field.Item, 0);
        return pos;
      }

      var textItemMove = new Prose.TextWithCaret(item, pos.Char, 0);
      if (word)
        return new Pos(pos.Entry, Field.Item, textItemMove.ControlCaretRight().Caret);
      else if (line)
        return new Pos(pos.Entry, Field.Item, item.GraphemeCount());
      return new Pos(pos.Entry, Field.Item, textItemMove.MoveCaretRight().Caret);
    }

    if (managed == Field.Name)
    {
      var name = entry.Name!.Text;

      if (pos.Char >= name.GraphemeCount())
      {
        if (_list[pos.Entry].Item is not null)
          return new Pos(pos.Entry, Field.Item, 0);

        var (next, i2) = this.NextEntry(pos.Entry, false, true);
        if (next is null)
          return pos;

        if (next.Name is not null)
          return new Pos(i2, Field.Name, 0);
        if (next.Item is not null)
          return new Pos(i2, Field.Item, 0);
        return pos;
      }

      var textNameMove = new Prose.TextWithCaret(name, pos.Char, 0);
      if (word)
        return new Pos(pos.Entry, Field.Name, textNameMove.ControlCaretRight().Caret);
      else if (line)
        return new Pos(pos.Entry, Field.Name, name.GraphemeCount());
      return new Pos(pos.Entry, Field.Name, textNameMove.MoveCaretRight().Caret);
    }

    return pos;
  }

  /// <summary>
  /// Keeps the field and character offset when the previous entry has the same field, even if that
  /// text is shorter. X() in DrawCaret clamps an offset past the end to the right edge of the last
  /// box. Going from an item to a name-only entry passes offset 1000; going from a name to an
  /// item-only entry passes offset 0.
  /// </summary>
  private Pos MovePosUp(Pos pos)
  {
    if (pos.Entry <= 0)
      return pos;

    var (entry, i) = this.PrevEntry(pos.Entry, false, true);
    if (entry is null)
      return pos;

    if (pos.Field == Field.Item)
    {
      if (entry.Item is not null)
        return new Pos(i, Field.Item, pos.Char);
      else if (entry.Name is not null)
        return new Pos(i, Field.Name, 1000);
    }
    else if (pos.Field == Field.Name)
    {
      if (entry.Name is not null)
        return new Pos(i, Field.Name, pos.Char);
      else if (entry.Item is not null)
        return new Pos(i, Field.Item, 0);
    }

    return pos;
  }

  /// <summary>
  /// Mirror of MovePosUp toward the next entry. A position on the last entry, or with nothing
  /// reachable after it, is returned unchanged.
  /// </summary>
  private Pos MovePosDown(Pos pos)
  {
    if (pos.Entry >= (_list.Count - 1))
      return pos;

    var (entry, i) = this.NextEntry(pos.Entry, false, true);
    if (entry is null)
      return pos;

    if (pos.Field == Field.Item)
    {
      if (entry.Item is not null)
        return new Pos(i, Field.Item, pos.Char);
      else if (entry.Name is not null)
        return new Pos(i, Field.Name, 1000);
    }
    else if (pos.Field == Field.Name)
    {
      if (entry.Name is not null)
        return new Pos(i, Field.Name, pos.Char);
      else if (entry.Item is not null)
        return new Pos(i, Field.Item, 0);
    }

    return pos;
  }
  #endregion

  #region Hotkeys for entry list

  /// <summary>
  /// A selection is deleted without merging anything. A caret inside a field (offset above 0)
  /// removes the grapheme after it. A caret at offset 0 takes the same start-of-field path as
  /// Backspace, so Delete at the start of a field merges with the previous entry rather than
  /// removing the first character.
  /// </summary>
  private void HandleDeleteKey()
  {
    // Normal delete deletes selected text only, no merging
    if (this.DeleteSelectedText())
    {
      this.OnModified();
      return;
    }

    var caret = this.Caret;
    if (caret.IsValid && caret.Equals(this.Block))
    {
      var entry = _list[caret.Entry];

      // Behaviour focus middle of data
      if (caret.Char > 0)
      {
        // Modified is raised only when the helper reports that text or entries actually changed.
        if (this.DeleteInteriorField(caret, entry))
          this.OnModified();
        return;
      }

      if (caret.Field == Field.Name && caret.Char == 0)
      {
        if (this.BackSpaceStartOfName(caret, entry))
          this.OnModified();
        return;
      }

      if (caret.Field == Field.Item && caret.Char == 0)
      {
        if (this.BackSpaceStartOfItem(caret, entry))
          this.OnModified();
        return;
      }
    }
  }

  /// <summary>
  /// At or past the end of the field there is nothing after the caret, so it returns false.
  /// Otherwise the position is moved one grapheme right and handed to the backspace helper, which
  /// then removes the grapheme that was after the caret.
  /// </summary>
  private bool DeleteInteriorField(Pos caret, GridEntry entry)
  {
    string text = (caret.Field == Field.Name) ? entry.Name!.Text : entry.Item!.Text;
    if (caret.Char >= text.GraphemeCount())
      return false;
    return this.BackSpaceInteriorField(new Pos(caret.Entry, caret.Field, caret.Char + 1), entry);
  }

  /// <summary>
  /// Needs a previous entry that is neither a path nor a make entry, otherwise nothing happens. A
  /// name with visible text is not merged: the block moves to the name's end so the whole name is
  /// selected, and false is returned so Modified is not raised.
  /// </summary>
  private bool BackSpaceStartOfName(Pos caret, GridEntry entry)
  {
    var result = false;

    // Nothing to do
    var (prev, i) = this.PrevEntry(caret.Entry, true, true);
    var previous = prev;
    if (previous is null)
      return result;

    // Old name left to make room for item... start editing it, at the end of the name
    if (!string.IsNullOrWhiteSpace(entry.Name!.Text))
    {
      this.Block = new Pos(caret.Entry, Field.Name, entry.Name!.Text.GraphemeCount());
      return result;
    }

    // Nothing to add so we can remove it
    if (string.IsNullOrEmpty(entry.Item?.Text))
    {
      // A blank name with an empty item means the whole entry can go. The caret lands at the end
      // of the previous entry's item.
      result = true;
      _list.RemoveAt(caret.Entry);
      // Move caret to end of the previous entry's value
      this.Caret = new Pos(i, Field.Item, previous.Item!.Text.GraphemeCount());
      this.Block = this.Caret;
      return result;
    }

    // Merge what we are left with into prev value
    result = true;
    // The item is appended only when the previous item is mutable; the entry is removed either
    // way. The caret is placed after the appended text. With a previous "ab" and a current "cd" it
    // ends at offset 4, whereas BackSpaceStartOfItem would put it at 2.
    if (previous.Item!.Mutable)
      previous.SetItem(previous.Item!.Text + entry.Item!.Text);
    _list.RemoveAt(caret.Entry);
    // Move caret to end of previous entry's value
    this.Caret = new Pos(i, Field.Item, previous.Item!.Text.GraphemeCount());
    this.Block = this.Caret;

    return result;
  }

  /// <summary>
  /// An entry with a name selects that name (caret at 0, block at its end) and returns false. A
  /// later Backspace or Delete at offset 0 of the name then goes through BackSpaceStartOfName.
  /// Unlike that method, the previous entry here may be a path entry.
  /// </summary>
  private bool BackSpaceStartOfItem(Pos caret, GridEntry entry)
  {
    // We don't do anything here if the name exists: Go to name, start of entry is a pivot there triggering BackSpaceStartOfName
    if (entry.Name is not null)
    {
      this.Caret = new Pos(caret.Entry, Field.Name, 0);
      this.Block = new Pos(caret.Entry, Field.Name, entry.Name!.Text.GraphemeCount());
      return false;
    }

    // Nothing to do
    var (prev, i) = this.PrevEntry(caret.Entry, false, true);
    var previous = prev;
    if (previous is null)
      return false;

    // Nothing to add so we can remove it
    if (string.IsNullOrEmpty(entry.Item?.Text))
    {
      // An empty item removes the entry even directly under a path entry, and the caret moves to
      // the end of that path's text.
      _list.RemoveAt(caret.Entry);
      // Move caret to end of the previous entry's value
      this.Caret = new Pos(i, Field.Item, previous.Item!.Text.GraphemeCount());
      this.Block = this.Caret;
      return true;
    }

    // Item text is never merged into a path entry
    if (previous is PathEntry)
      return false;

    // Merge what we are left with into prev value
    int caretChar = previous.Item!.Text.GraphemeCount();
    // The caret offset is taken before the append, so it lands at the join. With a previous "ab"
    // and a current "cd" the result is "abcd" with the caret at 2. The entry is removed even when
    // the previous item is read-only and nothing is appended.
    if (previous.Item!.Mutable)
      previous.SetItem(previous.Item!.Text + entry.Item!.Text);
    _list.RemoveAt(caret.Entry);
    // Move caret to end of previous entry's value
    this.Caret = new Pos(i, Field.Item, caretChar);
    this.Block = this.Caret;
    return true;
  }

  /// <summary>
  /// Returns true only when the field is mutable and the text was rewritten. The caret moves to the
  /// model's caret in any case, and the selection collapses.
  /// </summary>
  private bool BackSpaceInteriorField(Pos caret, GridEntry entry)
  {
    bool result = false;

    int n;
    if (caret.Field == Field.Name)
    {
      var model = new Prose.TextWithCaret(entry.Name!.Text, caret.Char, 0).DeleteBefore();
      n = model.Caret;
      if (entry.Name.Mutable)
      {
        result = true;
        entry.SetName(model.Text);
      }
    }
    else
    {
      var model = new Prose.TextWithCaret(entry.Item!.Text, caret.Char, 0).DeleteBefore();
      n = model.Caret;
      if (entry.Item.Mutable)
      {
        result = true;
        entry.SetItem(model.Text);
      }
    }
    this.Caret = new Pos(caret.Entry, caret.Field, n);
    this.Block = this.Caret;

    return result;
  }

  /// <summary>
  /// Same dispatch as HandleDeleteKey, except that a caret inside a field removes the grapheme
  /// before it.
  /// </summary>
  private void HandleBackSpaceKey()
  {
    // Normal backspace deletes selected text only, no merging
    if (this.DeleteSelectedText())
    {
      this.OnModified();
      return;
    }

    var caret = this.Caret;
    if (caret.IsValid && caret.Equals(this.Block))
    {
      var entry = _list[caret.Entry];

      // Behaviour focus middle of data
      if (caret.Char > 0)
      {
        if (this.BackSpaceInteriorField(caret, entry))
          this.OnModified();
        return;
      }

      if (caret.Field == Field.Name && caret.Char == 0)
      {
        if (this.BackSpaceStartOfName(caret, entry))
          this.OnModified();
        return;
      }

      if (caret.Field == Field.Item && caret.Char == 0)
      {
        if (this.BackSpaceStartOfItem(caret, entry))
          this.OnModified();
        return;
      }
    }
  }

  /// <summary>
  /// Any selection is deleted first. Enter only acts in an Item field: it asks MakeDataEntry for a
  /// new entry right after the current one, so nothing happens without a CreateEntry handler. If
  /// the caret was inside the text, the text is split there. The left part stays in the current
  /// entry and the right part moves to the new one; "abcd" with the caret at 1 leaves "a" and
  /// creates "bcd".
  /// </summary>
  private void HandleEnterKey()
  {
    var caret = this.Caret;
    var block = this.Block;

    // Defensive code triggered by human hand
    if (caret != block)
    {
      Pos.Sort(ref caret, ref block);
      this.DeleteSelectedText();
    }

    // Defensive code triggered by plugin code buggy or not too buggy :D
    if (!this.InRange(caret))
      return;

    var entry = _list[caret.Entry];
    if(caret.Field == Field.Item)
    {
      if(this.MakeDataEntry(caret.Entry + 1))
      {
        string src = entry.Item!.Text;
        if (caret.Char < src.GraphemeCount())
        {
          // The split point is converted from graphemes to code units because SplitAtIndex works
          // on string indices.
          int chrPivot = src.GraphemeToCodeUnit(caret.Char);
          var terms = src.SplitAtIndex(new[] { chrPivot }, Grasshopper2.Extensions.SplitOptions.SegmentsWithFirstIndex);
          entry.SetItem(terms[0]);
          entry = _list[caret.Entry + 1];
          entry.SetItem(terms[1]);
          this.OnModified();
        }
      }
    }
  }

  /// <summary>
  /// Forward Tab starts from the later end of the selection and Shift-Tab from the earlier end.
  /// Each move selects the entire target field, with the block at 0 and offset 1000 for the caret.
  /// Forward goes from a name to the same entry's item, then on to the next entry's first field.
  /// Backward goes from an item to its own name, then to the previous entry's last field.
  /// </summary>
  private void HandleTabKey(bool inverse)
  {
    var caret = this.Caret;
    var block = this.Block;
    Pos.Sort(ref caret, ref block);

    // Defensive code triggered by plugin code buggy or not too buggy :D
    if (!this.InRange(caret))
      return;
    var entry = _list[caret.Entry];

    if (inverse)
    {
      if (caret.Field == Field.Item && entry.Name is not null)
      {
        this.Block = new Pos(caret.Entry, Field.Name, 0);
        this.Caret = new Pos(caret.Entry, Field.Name, 1000);
        return;
      }
      else if (caret.Field == Field.Name)
      {
        var (prev, p) = this.PrevEntry(caret.Entry, false, true);
        var before = prev;
        if (before is null)
          return;

        if (before.Item is not null)
        {
          this.Block = new Pos(p, Field.Item, 0);
          this.Caret = new Pos(p, Field.Item, 1000);
          return;
        }
        else if (before.Name is not null)
        {
          this.Block = new Pos(p, Field.Name, 0);
          this.Caret = new Pos(p, Field.Name, 1000);
          return;
        }
        else
          return;
      }
    }
    else
    {
      if (block.Field == Field.Name && entry.Item is not null)
      {
        this.Block = new Pos(block.Entry, Field.Item, 0);
        this.Caret = new Pos(block.Entry, Field.Item, 1000);
        return;
      }
      else if (block.Field == Field.Item)
      {
        var (next, p) = this.NextEntry(block.Entry, false, true);
        var after = next;
        if (after is null)
          return;

        if (after.Name is not null)
        {
          this.Block = new Pos(p, Field.Name, 0);
          this.Caret = new Pos(p, Field.Name, 1000);
          return;
        }
        else if (after.Item is not null)
        {
          this.Block = new Pos(p, Field.Item, 0);
          this.Caret = new Pos(p, Field.Item, 1000);
          return;
        }
        else
          return;
      }
    }
  }

  /// <summary>
  /// Each press undoes only the first thing that applies, in this order: a reorder drag, a scrub,
  /// the entry selection, and finally the text selection.
  /// </summary>
  private void HandleEscapeKey()
  {
    // Cancel reorder
    if (this.UI == InterfaceMode.BeginReorder || this.UI == InterfaceMode.Reordering)
    {
      this.UI = InterfaceMode.None;
      _dragPoint = default;
      return;
    }

    // Cancel drag scrub a number, timeline or warp
    if (this.UI == InterfaceMode.BeginYank || this.UI == InterfaceMode.Yanking)
    {
      this.AbortYank();
      return;
    }

    // Remove entry selection
    bool result = false;
    foreach (var entry in _list)
    {
      if (entry.Selected)
      {
        entry.Selected = false;
        result = true;
      }
    }
    if (result)
      return;

    // Fallback to deselect text
    this.Block = this.Caret;
  }

  #endregion

  #region Entry data chars

  /// <summary>
  /// Cancelling the event keeps the platform from inserting the text a second time.
  /// </summary>
  public bool HandleTextInput(Eto.Forms.TextInputEventArgs e)
  {
    e.Cancel = true;
    return this.InsertText(e.Text);
  }

  /// <summary>
  /// Text containing a tab or line break is treated as rows and handled by InsertRows. Otherwise
  /// any selection is removed first, and the text goes into the field at the caret if that field is
  /// mutable.
  /// </summary>
  private bool InsertText(string input)
  {
    if (string.IsNullOrEmpty(input))
      return false;

    // No character mode for command line
    if (input.IndexOfAny(new char[] { '\t', '\r', '\n' }) >= 0)
      return this.InsertRows(input);

    // An invalid or out-of-range start means there is nowhere to type.
    var a = this.Caret;
    var b = this.Block;
    Pos.Sort(ref a, ref b);

    // Nothing to do for invalid indices - means the control is empty
    if (!this.InRange(a))
      return false;

    if (a != b)
      this.DeleteSelectedText();

    // Hack this a bit since delete selected text is not reliable
    a = this.Caret;
    b = this.Block;
    Pos.Sort(ref a, ref b);

    // Defensive code triggered by human hand
    if (!this.InRange(a))
      return false;

    // This branch returns true and raises Modified whenever the collapsed caret is in range,
    // including when the field is read-only and nothing was inserted.
    if (a == b)
    {
      var entry = _list[a.Entry];
      if (a.Field == Field.Name && (entry.Name?.Mutable ?? false))
      {
        var result = new Prose.TextWithCaret(entry.Name!.Text, a.Char, 0).Insert(input);
        entry.SetName(result.Text);
        this.Caret = new Pos(a.Entry, a.Field, result.Caret);
        this.Block = this.Caret;
      }
      else if (a.Field == Field.Item && (entry.Item?.Mutable ?? false))
      {
        var result = new Prose.TextWithCaret(entry.Item!.Text, a.Char, 0).Insert(input);
        entry.SetItem(result.Text);
        this.Caret = new Pos(a.Entry, a.Field, result.Caret);
        this.Block = this.Caret;
      }

      this.OnModified();
      return true;
    }

    return false;
  }

  /// <summary>
  /// Each line is one row in the tab-separated format SelectedString produces. The first row is
  /// merged into the entry at the caret. Every further row creates a new entry through
  /// MakeDataEntry and fills it, which needs a CreateEntry handler. The caret ends at the end of
  /// the last entry touched.
  /// </summary>
  private bool InsertRows(string input)
  {
    string[] lines = input.SplitLines();
    int count = lines.Length;
    // One trailing empty line, left by a final newline, is dropped. "a\tb\nc\n" splits into three
    // lines but counts as two rows.
    if (count > 1 && lines[count - 1].Length == 0)
      --count;

    if (count == 0)
      return false;

    var a = this.Caret;
    var b = this.Block;
    Pos.Sort(ref a, ref b);

    // Nothing to do for invalid indices - means the control is empty
    if (!this.InRange(a))
      return false;

    if (a != b)
      this.DeleteSelectedText();

    // Hack this a bit since delete selected text is not reliable
    a = this.Caret;
    b = this.Block;
    Pos.Sort(ref a, ref b);

    // Defensive code triggered by human hand
    if (!this.InRange(a))
      return false;
    if (a != b)
      return false;

    int i = a.Entry;
    var entry = _list[i];

    // With the caret in the name, the row's name is inserted at the caret and its item is appended
    // to the end of the existing item. With the caret in the item, it is the other way round.
    // Fields that are read-only are left alone.
    var tuple = SplitRow(lines[0]);
    var name = tuple.Item1;
    var item = tuple.Item2;

    // Insert the paste into the first item or name entry normally
    if (a.Field == Field.Name && entry.Name is not null && entry.Name.Mutable)
    {
      if (name is not null)
      {
        var result = new Prose.TextWithCaret(entry.Name.Text, a.Char, 0).Insert(name);
        entry.SetName(result.Text);
      }
      if (item is not null && entry.Item is not null && entry.Item.Mutable)
        entry.SetItem(entry.Item.Text + item);
    }
    else if (a.Field == Field.Item && entry.Item is not null && entry.Item.Mutable)
    {
      if (item is not null)
      {
        var result = new Prose.TextWithCaret(entry.Item.Text, a.Char, 0).Insert(item);
        entry.SetItem(result.Text);
      }
      if (name is not null && entry.Name is not null && entry.Name.Mutable)
        entry.SetName(entry.Name.Text + name);
    }

    // Insert the next entries as required and fill them if we can, further paste items append to the end
    for (int j = 1; j < count; j++)
    {
      // Create new one if we can, otherwise assume, for now at least, we are in a read-only grid and the copy is improssible
      if (!this.MakeDataEntry(i + 1))
        break;
      // MakeDataEntry inserted the new entry at i + 1 and raised Modified itself. Its text is then
      // replaced, not extended, with the row's name and item.
      i++;

      entry = _list[i];

      tuple = SplitRow(lines[j]);
      name = tuple.Item1;
      item = tuple.Item2;
      if (name is not null && entry.Name is not null && entry.Name.Mutable)
        entry.SetName(name);
      if (item is not null && entry.Item is not null && entry.Item.Mutable)
        entry.SetItem(item);
    }

    // Finalize caret and block
    if (entry.Item is not null)
      this.Caret = new Pos(i, Field.Item, entry.Item.Text.GraphemeCount());
    else if (entry.Name is not null)
      this.Caret = new Pos(i, Field.Name, entry.Name.Text.GraphemeCount());

    this.Block = this.Caret;
    this.OnModified();
    return true;
  }

  /// <summary>
  /// Only the first tab splits the row, so any further tabs stay in the item. A line without a tab
  /// is all item, with a null name.
  /// </summary>
  private static (string? name, string? item) SplitRow(string line)
  {
    int n = line.IndexOf('\t');
    if (n < 0)
    {
      return (null, line);
    }
    return (line.Substring(0, n), line.Substring(n + 1));
  }
  #endregion
  #endregion

  #region Rearrangeable entries
  /// <summary>
  /// The bin is 48 by 72 pixels, 5 pixels in from the right edge, and rises from below the bottom
  /// edge as the animation runs. At fraction 1 with Height 300, its top is 300 + 2 - 76 = 226 and
  /// its bottom is 298.
  /// </summary>
  private Eto.Drawing.RectangleF BinFrame(Grasshopper2.Eto.Drawing.Context context)
  {
    float fraction = context.Animate(_binAnimation);
    if (fraction <= 0)
      return Eto.Drawing.RectangleF.Empty;

    const int binWidth = 48;
    const int binHeight = 72;
    return new Eto.Drawing.RectangleF(this.Width - binWidth - 5, this.Height + 2 - fraction * (binHeight + 4), binWidth, binHeight);
  }

  /// <summary>
  /// Starts a reorder only when at least one entry is selected. It raises the bin and switches UI
  /// to Reordering.
  /// </summary>
  public bool BeginEntryDrag(Eto.Drawing.PointF anchor)
  {
    int n = _list.Count(e => e.Selected == true);
    if (n == 0)
      return false;

    _binAnimation += 1.0f;
    this.UI = InterfaceMode.Reordering;
    return true;
  }

  /// <summary>
  /// Stores the pointer for drawing and sets the bin's fade target from whether the pointer is over
  /// the last drawn bin frame.
  /// </summary>
  public bool ContinueEntryDrag(Eto.Drawing.PointF point)
  {
    this.UI = InterfaceMode.Reordering;
    _dragPoint = point;
    _binFading += (_binFrame.Contains(point)) ? 0.0f : 1.0f;

    return true;
  }

  /// <summary>
  /// Dropping on the bin removes every selected entry of any kind. Dropping elsewhere moves the
  /// selected entries, in their original order, to the insertion point. The CaretTracker keeps the
  /// caret on the same entries through either change.
  /// </summary>
  public bool EndEntryDrag(Eto.Drawing.PointF point)
  {
    this.UI = InterfaceMode.None;
    _dragPoint = default;

    // Delay caret and block repositioning until we are done mucking about
    using (new CaretTracker(this))
    {
      if (_binFrame.Contains(point))
      {
        // Throw the selected entries in the bin
        for (int i = _list.Count - 1; i >= 0; i--)
        {
          if (_list[i].Selected)
            _list.RemoveAt(i);
        }
      }
      else if (this.InsertionIndexAt(point, out int index, out _))
      {
        // Works on a copy. Selected entries are pulled out from the back, and each one that sat
        // above the target lowers the target by one. Reversing restores their order. For [A, B*,
        // C, D] with index 3, index becomes 2, the copy becomes [A, C, D] and then [A, C, B, D].
        var a = new List<GridEntry>(_list);
        var b = new List<GridEntry>();

        // Extract the selected entries and for those before the location also decrement the target insertion index
        for (int i = a.Count - 1; i >= 0; i--)
        {
          if (a[i].Selected)
          {
            if (i < index)
              index--;
            b.Add(a[i]);
            a.RemoveAt(i);
          }
        }
        b.Reverse();

        // Insert the entries into the new location
        a.InsertRange(index, b);

        // Don't perform the move if it has no effect
        bool changed = false;
        // Both lists have the same length here, so comparing position by position shows whether
        // the move changed anything.
        for (int i = 0; i < a.Count; i++)
        {
          if (a[i] != _list[i])
          {
            changed = true;
            break;
          }
        }
        // A move that changes nothing only resets the bin animations and returns false, without a
        // layout pass or Modified. Returning inside the using block still disposes the tracker.
        if (!changed)
        {
          _binAnimation += 0.0f;
          _binFading += 1.0f;
          return false;
        }

        _list.Clear();
        _list.AddRange(a);
      }
    }

    _binAnimation += 0.0f;
    _binFading += 1.0f;

    // Make entries are restored because a bin drop or a move can remove or misplace them. The meta
    // editor title is refreshed because the edited entry may have a new index or path.
    this.UpdateMakeEntries();
    this.UpdateMetaEditorLabel();
    this.OnModified();
    return true;
  }

  /// <summary>
  /// Returns the list index before which the dragged entries would go, and the Y of the drop line.
  /// The last entry that is neither selected nor a make entry is the lower limit. The result is
  /// false for an empty list or when every such entry is selected.
  /// </summary>
  private bool InsertionIndexAt(Eto.Drawing.PointF location, out int index, out float y)
  {
    // Find exterior test
    if (_list.Count == 0)
    {
      y = 0.0f;
      index = 0;
      return false;
    }

    // Skip excluded entries when test end
    int i;
    for (i = _list.Count - 1; i >= 0; i--)
    {
      if (_list[i].Selected)
        continue;
      if (_list[i] is MakeEntry)
        continue;
      break;
    }
    if (i < 0)
    {
      y = 0.0f;
      index = 0;
      return false;
    }

    // Mouse position is after the end
    if (location.Y > _list[i].Layout.EntryBounds.MiddleY)
    {
      // Below the middle of that last candidate, the drop goes after it.
      y = _list[i].Layout.EntryBounds.Bottom;
      index = i + 1;
      return true;
    }

    // Interior test - is above each entries middle except for hidden ones
    for (int j = 0; j <= i; j++)
    {
      // Selected entries are skipped because they are the ones being moved. Over the upper half of
      // an entry the drop goes before it, and over the lower half after it.
      var entry = _list[j];
      if (entry.Selected)
        continue;

      if (location.Y < entry.Layout.EntryBounds.MiddleY)
      {
        index = j;
        y = entry.Layout.EntryBounds.Top;
        return true;
      }
      if (location.Y < entry.Layout.EntryBounds.Bottom)
      {
        index = j + 1;
        y = entry.Layout.EntryBounds.Bottom;
        return true;
      }
    }

    // In the ignored space between the last entry and the one before it (because it is ignored)
    y = _list[i].Layout.EntryBounds.Bottom;
    index = i + 1;
    return true;
  }

  # endregion

  #region Scrub numbers and entry paths

  /// <summary>
  /// YankerIndex says which text the scrubber edits. A non-negative value is the item of that
  /// entry; a negative value is the bitwise complement of the entry index and means its name. The
  /// name of entry 3 is stored as ~3 = -4, and ~(-4) gives 3 back.
  /// </summary>
  public Yanker? Yanker { get; private set; }
  public int YankerIndex { get; private set; }
  private Eto.Drawing.RectangleF YankerHint { get; set; }
  /// <summary>
  /// Scrubbing needs a yanker already prepared by CreateYanker. Without one, UI goes back to None
  /// and false is returned.
  /// </summary>
  public bool BeginYank(Eto.Drawing.PointF point)
  {
    if (this.Yanker is null)
    {
      this.UI = InterfaceMode.None;
      return false;
    }

    // Starts drag scrubbing process anchored at given point
    this.Yanker.Begin(point);
    this.UI = InterfaceMode.Yanking;
    return true;
  }

  public bool ContinueYank(Eto.Drawing.PointF point)
  {
    if (this.Yanker is null)
      return false;

    // Decodes the complemented index. An index past the end of the list means the entry is gone,
    // so nothing is written.
    int i = this.YankerIndex;
    if (i < 0)
      i = ~i;
    if (i >= _list.Count)
      return false;

    // Continue returns the complete replacement text for the point. The field is written, and
    // Modified raised, only when that text differs from what is there.
    string yank = this.Yanker.Continue(point);
    var entry = _list[i];

    if (this.YankerIndex < 0 && entry.Name!.Text != yank)
    {
      entry.SetName(yank);
      this.OnModified();
      return true;
    }

    // Update current entry value
    if (this.YankerIndex >= 0 && entry.Item!.Text != yank)
    {
      entry.SetItem(yank);
      this.OnModified();
      return true;
    }

    return false;
  }

  /// <summary>
  /// Clears the yanker and the UI mode, then writes the yanker's Prefix, Infix and Suffix back into
  /// the field if the field's text differs from that.
  /// </summary>
  public void AbortYank()
  {
    if (this.Yanker is null)
      return;

    var yanker = this.Yanker;
    int i = this.YankerIndex;
    if (i < 0)
      i = ~i;
    this.Yanker = null;
    this.UI = InterfaceMode.None;
    if (i >= _list.Count)
      return;

    var yank = (yanker.Prefix + yanker.Infix + yanker.Suffix);
    var entry = _list[i];

    // Update current entry value
    if (this.YankerIndex < 0 && entry.Name!.Text != yank)
    {
      entry.SetName(yank);
      this.OnModified();
      return;
    }

    // Update current entry value
    if (this.YankerIndex >= 0 && entry.Item!.Text != yank)
    {
      this.Yanker = null;
      entry.SetItem(yank);
      this.OnModified();
      return;
    }
  }

  /// <summary>
  /// Keeps whatever text the scrub produced and only drops the yanker. UI and YankerIndex are left
  /// as they are.
  /// </summary>
  public bool EndYank()
  {
    if (this.Yanker is null)
      return false;
    this.Yanker = null;
    return true;
  }

  public bool ClearYanker()
  {
    if (this.Yanker is not null)
    {
      this.Yanker = null;
      this.YankerIndex = -1;
      return true;
    }
    return false;
  }

  // Prepares the text yanker to know which sub-string we're targeting
  public bool CreateYanker(Eto.Drawing.PointF location)
  {
    // Runs on pointer movement to find a scrubbable piece of text under the point. Only mutable
    // names and items qualify. A miss, or text with nothing scrubbable at that point, clears any
    // existing yanker.
    var hit = this.HitAt(location);
    if (hit.Index < 0)
      return this.ClearYanker();

    Yanker? yanker = null;
    int yankerIndex = -1;
    Eto.Drawing.RectangleF yankerHint = default;

    if (hit.Part == EntryPart.Name && hit.Entry!.Name!.Mutable)
    {
      this.GetFonts(out var infoFont, out var valueFont);
      yanker = Yanker.Find(hit.Entry.Name!.Text, hit.Entry.NameCharAt(valueFont, location.X));
      if (yanker is not null)
      {
        // Name targets are stored complemented so they can be told apart from item targets; see
        // YankerIndex.
        yankerIndex = ~(hit.Index);

        float pxPrefix = valueFont.MeasureString(yanker!.Prefix).Width;
        float pxInfix = valueFont.MeasureString(yanker.Infix).Width;

        // The hint rectangle covers the infix: it starts after the prefix's measured width, runs
        // for the infix width and is inset 3 pixels at top and bottom. DrawYanker draws the key
        // icon and bracket over it.
        yankerHint = Eto.Drawing.RectangleF.FromSides(
            hit.Entry.Layout.NameBounds.Left + pxPrefix,
            hit.Entry.Layout.NameBounds.Top + 3,
            hit.Entry.Layout.NameBounds.Left + pxPrefix + pxInfix,
            hit.Entry.Layout.NameBounds.Bottom - 3);
      }
    }
    else if (hit.Part == EntryPart.Item && hit.Entry!.Item!.Mutable)
    {
      this.GetFonts(out var infoFont, out var valueFont);
      yanker = Yanker.Find(hit.Entry.Item!.Text, hit.Entry.ItemCharAt(valueFont, location.X));
      if (yanker is not null)
      {
        yankerIndex = hit.Index;

        float pxPrefix = valueFont.MeasureString(yanker!.Prefix).Width;
        float pxInfix = valueFont.MeasureString(yanker.Infix).Width;

        yankerHint = Eto.Drawing.RectangleF.FromSides(
            hit.Entry.Layout.ItemBounds.Left + pxPrefix,
            hit.Entry.Layout.ItemBounds.Top + 3,
            hit.Entry.Layout.ItemBounds.Left + pxPrefix + pxInfix,
            hit.Entry.Layout.ItemBounds.Bottom - 3);

        // When item is center aligned we need to correct for the offset due to various rendered pixel sizes
        if (hit.Entry.Item.Alignment == Eto.Forms.TextAlignment.Center)
        {
          // Centred text starts half the unused width in from the left, so the hint is shifted by
          // that amount. Item bounds 200 pixels wide holding 120 pixels of text move it 40 pixels
          // right.
          var pxSuffix = valueFont.MeasureString(yanker.Suffix).Width;
          float pxRendered = pxPrefix + pxInfix + pxSuffix;
          yankerHint = yankerHint.Move(((hit.Entry.Layout.ItemBounds.Width - pxRendered) / 2), 0);
        }
      }
    }

    // Nope
    if (yanker is null)
      return this.ClearYanker();

    // Reports true when the target index, the hint or the yanker differs from the stored one, so
    // the caller knows the hint has changed.
    bool result = (yankerIndex != this.YankerIndex || yankerHint != this.YankerHint || !Yanker.StaticEquals(this.Yanker, yanker));
    this.Yanker = yanker;
    this.YankerHint = yankerHint;
    this.YankerIndex = yankerIndex;
    
    return result;
  }
  #endregion

  #region Interior button interaction
  /// <summary>
  /// Returns true only if something was hovered before the call.
  /// </summary>
  public bool ClearHover()
  {
    if (_hover.Entry is not null)
    {
      _hover = default;
      return true;
    }
    return false;
  }

  /// <summary>
  /// Returns true when the hovered part changed. The first check avoids a new hit test while the
  /// pointer stays inside the box of the part already hovered.
  /// </summary>
  public bool UpdateHover(Eto.Drawing.PointF location)
  {
    // Still reporting the same hover location as before
    if (_hover.Entry is not null)
    {
      if (_hover.Entry.Layout.Box(_hover.Part).Contains(location))
        return false;
    }

    var hit = this.HitAt(location);
    if (hit.Entry is null)
    {
      if (_hover.Entry is null)
        return false;
      _hover = default;
      return true;
    }

    // Only enabled pick and meta buttons and the text of make entries count as hover targets.
    // Every other part is turned into the default, meaning nothing is hovered.
    switch (hit.Part)
    {
      case EntryPart.None: case EntryPart.Index: case EntryPart.Item: case EntryPart.Icon: hit = default; break;
      case EntryPart.Pick: if (!hit.Entry.CanPick) hit = default; break;
      case EntryPart.Meta: if (!hit.Entry.CanEditMeta) hit = default; break;
      case EntryPart.Name: if (hit.Entry is not MakeEntry) hit = default; break;
    }
    if (hit.Equals(_hover))
      return false;
    _hover = hit;
    return true;
  }

  /// <summary>
  /// Matches both the entry and the part, so a hovered pick button does not highlight the same
  /// entry's meta button.
  /// </summary>
  private bool HoversOver(GridEntry entry, EntryPart part)
  {
    return (entry == _hover.Entry) && (part == _hover.Part);
  }
  # endregion

  #region Edit meta panel
  /// <summary>
  /// State of a separate metadata editor window: the form, the grid inside it, and the entry whose
  /// metadata it edits. All three are cleared together when the form closes.
  /// </summary>
  private Eto.Forms.Form? _metaEditorForm;
  private GridControl? _metaEditorGrid;
  private GridEntry? _metaEditorEntry;

  /// <summary>
  /// Copies the editor's metadata back into the entry on every state change of the editor grid. It
  /// is skipped if the entry has left the list or no longer has editable metadata.
  /// </summary>
  private void MetaGridStateHandler(object? sender, EventArgs e)
  {
    var grid = _metaEditorGrid;
    var entry = _metaEditorEntry;
    if (grid is null || entry is null)
      return;

    // Not anymore - rug pull!
    if (!_list.Contains(entry))
      return;
    if (!entry.HasMeta)
      return;
    if (!entry.CanEditMeta)
      return;

    entry.MetaData = grid.ModifiedMetaData;
    this.OnModified();
  }

  /// <summary>
  /// Unsubscribes from the form and grid before dropping them, so neither calls back into this
  /// object afterwards.
  /// </summary>
  private void MetaFormClosingHandler(object? sender, EventArgs e)
  {
    if (_metaEditorForm is not null)
      _metaEditorForm.Closing -= MetaFormClosingHandler;
    if (_metaEditorGrid is not null)
      _metaEditorGrid.StateModified -= MetaGridStateHandler;

    _metaEditorForm = null;
    _metaEditorGrid = null;
    _metaEditorEntry = null;
  }

  private void UpdateMetaEditorLabel()
  {
    var grid = _metaEditorGrid;
    var entry = _metaEditorEntry;
    if (grid is null)
      return;

    // No entry, like DUH!
    if (entry is null)
    {
      grid.SetTitle("Missing entry!", "The entry associated with this meta data is no longer available.");
      return;
    }

    // Dig up the path from the end
    string path = "{undefined}";
    // Walks the list from the top and remembers the most recent path entry, so the path shown is
    // the one the entry sits under. The wording passes Index + 1 to ToEnglishOrdinal, making index
    // 0 the first item.
    foreach (var other in _list)
    {
      if (other is PathEntry pathEntry)
        path = pathEntry.ItemT.CurrentState?.Value?.ToString() ?? path;
      else if (other == entry)
      {
        grid.SetTitle($"Item {entry.Index} at {path}", "This meta data is associated with the " + (entry.Index + 1).ToEnglishOrdinal() + " item under path " + path + ".");
        return;
      }
    }

    // Not anymore - rug pull!
    grid.SetTitle("Missing entry!", "The entry associated with this meta data is no longer available.");
  }

  #endregion

  #region Drawing functions

  /// <summary>
  /// The rule line sits 4 pixels right of the first entry's index column, or at 5 pixels when the
  /// list is empty. Lines every 20 pixels match the 20 pixel rows from PerformLayout.
  /// </summary>
  public void DrawGridLines(Grasshopper2.Eto.Drawing.Context context, GridPalette palette)
  {
    var graphics = context.Graphics;

    float x = 5;
    if (_list.Count > 0)
      x = _list[0].Layout.IndexBounds.Right + 4;

    var rect = new Eto.Drawing.RectangleF(0, 0, this.Width, this.Height);
    // The sequence is enumerated to completion; nothing is done with its elements here.
    foreach (var line in graphics.DrawRuledPaper(rect, x, 20, 20))
    {
    }
  }

  /// <summary>
  /// Drawn in the top 20 pixel row that PerformLayout reserves when there is a title. It spans from
  /// the first entry's name column to the entry's right edge.
  /// </summary>
  public void DrawTitle(Grasshopper2.Eto.Drawing.Context context, GridPalette palette)
  {
    if (string.IsNullOrWhiteSpace(this.Title))
      return;
    var rect = new Eto.Drawing.RectangleF(0, 0, this.Width, 20);
    if (_list.Count > 0)
      rect = Eto.Drawing.RectangleF.FromSides(_list[0].Layout.NameBounds.Left, 0, _list[0].Layout.EntryBounds.Right, 20);

    // When PathFont is null, the title uses the info font from GetFonts, not the bold default that
    // PerformLayout measured it with.
    var font = this.PathFont;
    if (font is null)
      this.GetFonts(out font, out _);

    context.Graphics.DrawTextInFrame(font!, palette.Background.Contrast(0.8f), this.Title!, rect, Eto.Forms.TextAlignment.Center);
  }

  /// <summary>
  /// The caret is drawn as a 2 pixel vertical line at the left edge of the character box at the
  /// caret offset, over the full row height. It is skipped if the caret is invalid or past the
  /// list.
  /// </summary>
  public void DrawCaret(Grasshopper2.Eto.Drawing.Context context, GridPalette palette)
  {
    var caret = this.Caret;
    if (!caret.IsValid || caret.Entry >= _list.Count)
      return;

    GetFonts(out var infoFont, out var dataFont);
    var entry = _list[caret.Entry];

    var recent = DateTime.UtcNow - _caretTime;
    // Milliseconds is only the sub-second part of the elapsed time, so the blink repeats every
    // second: visible for the first 600 ms, hidden for the rest. At 1250 ms the caret shows and a
    // redraw is booked in 350 ms; at 1700 ms it is hidden and the next redraw comes in 300 ms.
    if (recent.Milliseconds > 600)
    {
      // Caret is hidden during this part of the blink cycle
      context.Control?.ScheduleRedraw(TimeSpan.FromMilliseconds(1000 - recent.Milliseconds));
      return;
    }
    else
    {
      context.Control?.ScheduleRedraw(TimeSpan.FromMilliseconds(600 - recent.Milliseconds));
    }

    Eto.Drawing.RectangleF[]? boxes = null;
    if (caret.Field == Field.Name)
    {
      var font = (entry.Name!.Mutable) ? dataFont : infoFont;
      boxes = entry.NameCharacters(font);
    }
    else if (caret.Field == Field.Item)
    {
      var font = (entry.Item!.Mutable) ? dataFont : infoFont;
      boxes = entry.ItemCharacters(font);
    }

    float x = X(boxes!, caret.Char);
    using (var pen = new Eto.Drawing.Pen(palette.GridBack.Contrast(1.0f), 2.0f))
      context.Graphics.DrawLine(pen, x, entry.Layout.EntryBounds.Top + 0.5f, x, entry.Layout.EntryBounds.Bottom - 0.5f);
  }

  public void DrawYanker(Grasshopper2.Eto.Drawing.Context context, GridPalette palette)
  {
    // Shown only while no other interaction such as a reorder drag is running, and only when a
    // yanker with a non-empty hint exists.
    if (this.UI != InterfaceMode.None && this.UI != InterfaceMode.BeginYank && this.UI != InterfaceMode.Yanking)
      return;
    if (this.Yanker is null)
      return;
    var hint = this.YankerHint;
    if (hint.IsEmpty)
      return;

    // Draw a caption
    var size = new Eto.Drawing.Size(18, 18);
    if (_iconScrubberKey is Grasshopper2.UI.Icon.Vector.VectorIcon vector)
      size = vector.Size;
    // The key icon is centred over the hint and sits 1 pixel above its top. It is 18 by 18 unless
    // the icon is a vector icon with its own size.
    int x0 = (int)Math.Round(hint.MiddleX) - (size.Width / 2);
    int y0 = (int)Math.Round(hint.Top) - size.Height - 1;
    var iconContext = new Grasshopper2.UI.Icon.IconContext(context, new Eto.Drawing.RectangleF(new Eto.Drawing.PointF(x0, y0), size), palette.GridBack);
    _iconScrubberKey.Draw(iconContext);

    using (var pen = new Eto.Drawing.Pen(palette.GridBack.Contrast(0.8f), 2))
    {
      // Draws an open bracket 1 pixel outside the hint's top edge, from just below the top-left
      // corner up, across and back down at the top-right.
      context.Graphics.DrawLines(pen, new Eto.Drawing.PointF[] {
        hint.TopLeft.Move(-1, 1), hint.TopLeft.Move(-1, -1), hint.TopRight.Move(1, -1), hint.TopRight.Move(1, 1),
      });
    }
  }

  /// <summary>
  /// Entries are drawn in list order. Those above the view are skipped, and drawing stops at the
  /// first entry below it, which relies on the rows being stacked by PerformLayout. The caret range
  /// is sorted once and passed down for selection drawing.
  /// </summary>
  public void DrawFixedEntries(Grasshopper2.Eto.Drawing.Context context, GridPalette palette)
  {
    Grasshopper2.Eto.Drawing.Motif? dragMotif = null;
    GetFonts(out var infoFont, out var dataFont);

    (var s0, var s1) = (this.Caret, this.Block);
    Pos.Sort(ref s0, ref s1);

    // Fast forward to visible entries and draw them in all their glory
    var dragBlocks = new List<float>();
    for (int i = 0; i < _list.Count; i++)
    {
      var entry = _list[i];
      var bounds = entry.Layout.EntryBounds;
      if (bounds.Bottom < 0) continue;
      if (bounds.Top > this.Height) break;

      // Don't draw the temporary location of a selected entry if a reordering drag is active
      if (this.UI == InterfaceMode.Reordering && entry.Selected)
      {
        // During a reorder, selected entries leave a gap. Gaps whose edges are within 2 pixels are
        // merged into one (top, bottom) pair, so rows at 20-40 and 40-60 give a single block from
        // 20 to 60.
        float top = entry.Layout.EntryBounds.Top;
        float bottom = entry.Layout.EntryBounds.Bottom;
        if (dragBlocks.Count > 0 && Math.Abs(dragBlocks.Last() - top) < 2)
          dragBlocks[dragBlocks.Count - 1] = bottom;
        else
        {
          dragBlocks.Add(top);
          dragBlocks.Add(bottom);
        }
        continue;
      }

      if (entry is MakeEntry make)
        this.DrawMakeEntry(context.Graphics, make, palette, infoFont);
      else
        this.DrawDataEntry(context.Graphics, i, palette, (s0, s1), infoFont, dataFont);
    }

    // Unlike the animations which are underneath as if out on the grid, this just goes on top
    // Indended as a preview
    for (int i = 0; i < dragBlocks.Count; i += 2)
    {
      // The gaps are hatched after all entries, so they sit on top. The motif is created once, on
      // first use.
      if (dragMotif is null)
        dragMotif = new Grasshopper2.Eto.Drawing.Motif(Grasshopper2.Eto.Drawing.MotifFlavour.Lines, 0.5f, palette.GridBack.Darken(0.1f), palette.GridBack.Darken(0.2f));
      var rect = Eto.Drawing.RectangleF.FromSides(0, dragBlocks[i], this.Width, dragBlocks[i + 1]);
      context.Graphics.FillMotif(rect, dragMotif);
      context.Graphics.DrawInsideShadow(rect, Grasshopper2.Extensions.ShadowEdge.Interior, Grasshopper2.Extensions.ShadowSize.Narrow);
    }
  }

  /// <summary>
  /// Drawing order: background, index, name-to-item arrow, name (selection, error squiggle, text),
  /// item (the same three), then icon, pick and meta buttons on top. Selected entries use the
  /// selection fill and edge colours.
  /// </summary>
  private void DrawDataEntry(Eto.Drawing.Graphics g, int index, GridPalette palette, (Pos s0, Pos s1) block, Eto.Drawing.Font infoFont, Eto.Drawing.Font dataFont)
  {
    var entry = _list[index];

    var texture = entry.Selected ? palette.SelectionFill : palette.GridBack;
    var ribbon = entry.Selected ? palette.SelectionEdge : palette.TextMutable;

    // Background and border
    g.FillRectangle(texture, entry.Layout.EntryBounds);

    // Draw index
    if (entry.Index >= 0)
      g.DrawTextInFrame(infoFont, palette.TextIndex, entry.Index.ToString(), entry.Layout.IndexBounds, Eto.Forms.TextAlignment.Right);

    // Draw something between the name and the value for a tiny bit of emphasis, emphasise the paste motif including cut string
    if (entry.Name is not null && entry.Item is not null)
    {
      // The arrow starts 4 pixels right of the name's middle-right point and is 6 pixels long. Its
      // colour is the text colour blended halfway toward the background.
      var a = entry.Layout.NameBounds.MiddleRight.Move(4, 0);
      var b = a.Move(6, 0);
      using (var pen = new Eto.Drawing.Pen(ribbon.MoveTo(texture, 0.500f), 2))
      {
        g.DrawLine(pen, a, b.Move(-1, 0));
        g.DrawLines(pen, new Eto.Drawing.PointF[]{ b.Move(-3, -3), b, b.Move(-3, 3), });
      }
    }

    // Draw data text
    if (entry.Name is not null)
    {
      var bounds = entry.Layout.NameBounds;
      var font = (entry.Name.Mutable) ? dataFont : infoFont;

      // Draw selection region
      if (block.s0 != block.s1)
      {
        var rect = NameBlockSelection(entry, index, block.s0, block.s1, font);
        if (!rect.IsEmpty)
          g.FillRectangle(palette.TextBlock, rect);
      }

      // Draw error squiggle
      this.DrawNameErrorSquiggle(g, entry, font);

      // Draw actual name
      var text = entry.Name.Text;
      // An empty field with a non-blank placeholder shows the placeholder centred at half opacity.
      // Otherwise the text is drawn with the field's own alignment.
      if (string.IsNullOrEmpty(text) && !string.IsNullOrWhiteSpace(entry.Name.Placeholder))
        g.DrawTextInFrame(font, ribbon.WithA(0.5f), entry.Name.Placeholder, bounds, Eto.Forms.TextAlignment.Center);
      else
        g.DrawTextInFrame(font, ribbon, text, bounds, entry.Name.Alignment);
    }

    if (entry.Item is not null)
    {
      var bounds = entry.Layout.ItemBounds;
      var font = (entry.Item.Mutable) ? dataFont : infoFont;

      // Draw selection region
      if (block.s0 != block.s1)
      {
        var rect = this.ItemBlockSelection(entry, index, block.s0, block.s1, font);
        if (!rect.IsEmpty)
          g.FillRectangle(palette.TextBlock, rect);
      }

      // Draw error squiggle
      this.DrawItemErrorSquiggle(g, entry, font);

      // Draw actual item
      var text = entry.Item.Text;
      if (string.IsNullOrEmpty(text) && !string.IsNullOrWhiteSpace(entry.Item.Placeholder))
        g.DrawTextInFrame(font, ribbon.WithA(0.5f), entry.Item.Placeholder, bounds, Eto.Forms.TextAlignment.Center);
      else
        g.DrawTextInFrame(font, ribbon, text, bounds, entry.Item.Alignment);
    }

    // Draw the icon buttons last because they are the highest zorder
    if (entry.Icon is not null)
    {
      // Each button gets a drawing context made from the same graphics. Hovering adds a hover box
      // and a hover fill.
      var context = Grasshopper2.Eto.Drawing.Context.CreateFromGraphics(g, texture);
      var iconContext = new Grasshopper2.UI.Icon.IconContext(context, entry.Layout.IconBounds, texture);
      if (this.HoversOver(entry, EntryPart.Icon))
      {
        this.DrawHoverBox(g, entry.Layout.IconBounds, palette);
        iconContext = iconContext.Modify(null, palette.HoverFill);
      }
      entry.Icon.Draw(iconContext);
    }
    if (entry.HasPick && this.ShowPickButtons)
    {
      var context = Grasshopper2.Eto.Drawing.Context.CreateFromGraphics(g, texture);
      var iconContext = new Grasshopper2.UI.Icon.IconContext(context, entry.Layout.PickBounds, texture);
      if (this.HoversOver(entry, EntryPart.Pick))
      {
        this.DrawHoverBox(g, entry.Layout.PickBounds, palette);
        iconContext = iconContext.Modify(null, palette.HoverFill);
      }
      // A pick button that cannot be used is drawn faded at half strength. A meta button is drawn
      // disabled when it cannot be edited and greyscale when there is no metadata, and the
      // empty-metadata icon is used whenever the metadata is empty.
      if (!entry.CanPick)
        iconContext = iconContext.WithFadingFilter(palette.GridBack, 0.5f);
      _iconPick.Draw(iconContext);
    }
    if (entry.HasMeta && this.ShowMetaButtons)
    {
      var context = Grasshopper2.Eto.Drawing.Context.CreateFromGraphics(g, texture);
      var iconContext = new Grasshopper2.UI.Icon.IconContext(context, entry.Layout.MetaBounds, texture);
      if (this.HoversOver(entry, EntryPart.Meta))
      {
        this.DrawHoverBox(g, entry.Layout.MetaBounds, palette);
        iconContext = iconContext.Modify(null, palette.HoverFill);
      }
      if (!entry.CanEditMeta)
        iconContext = iconContext.WithDisabledFilter();
      else if (entry.MetaData.IsNullOrEmpty())
        iconContext = iconContext.WithGreyscaleFilter();
      if (entry.MetaData.IsNullOrEmpty())
        _iconMetaEmpty.Draw(iconContext);
      else
        _iconMetaValue.Draw(iconContext);
    }
  }

  /// <summary>
  /// Returns an empty rectangle unless this entry is inside the sorted range and the range does not
  /// start in its item. A start offset past the last character box also gives nothing.
  /// </summary>
  private Eto.Drawing.RectangleF NameBlockSelection(GridEntry entry, int index, Pos s0, Pos s1, Eto.Drawing.Font font)
  {
    // Nope
    if (index < s0.Entry || index > s1.Entry)
      return Eto.Drawing.RectangleF.Empty;
    if (index == s0.Entry && s0.Field != Field.Name)
      return Eto.Drawing.RectangleF.Empty;
    var boxes = entry.NameCharacters(font);
    if (s0.Entry == index && s0.Char >= boxes.Length)
      return Eto.Drawing.RectangleF.Empty;

    float a = X(boxes, 0);
    float b = X(boxes, boxes.Length);
    if (s0.Entry == index && s0.Char > 0)
      a = X(boxes, s0.Char);
    // The highlight ends at the range end's offset only if the range ends in this name. Otherwise
    // it runs to the end of the name, because the selection continues into the item or later
    // entries.
    if (s1.Entry == index && s1.Field == Field.Name)
      b = X(boxes, s1.Char);

    return Eto.Drawing.RectangleF.FromSides(a, entry.Layout.NameBounds.Top, b, entry.Layout.NameBounds.Bottom);
  }

  /// <summary>
  /// A range that ends in this entry's name, or at offset 0 of its item, shows no highlight on the
  /// item.
  /// </summary>
  private Eto.Drawing.RectangleF ItemBlockSelection(GridEntry entry, int index, Pos s0, Pos s1, Eto.Drawing.Font font)
  {
    // When the end of the range is an entries name there is no block visible there
    if (index < s0.Entry || index > s1.Entry)
      return Eto.Drawing.RectangleF.Empty;
    if (s1.Entry == index)
    {
      if (s1.Field != Field.Item)
        return Eto.Drawing.RectangleF.Empty;
      if (s1.Char == 0)
        return Eto.Drawing.RectangleF.Empty;
    }

    var boxes = entry.ItemCharacters(font);
    float a = X(boxes, 0);
    float b = X(boxes, boxes.Length);
    // The highlight starts at the range start only if the range starts in this item. A range
    // starting in the same entry's name covers the item from its first character.
    if (s0.Entry == index && s0.Field == Field.Item && s0.Char > 0)
      a = X(boxes, s0.Char);
    if (s1.Entry == index && s1.Field == Field.Item)
      b = X(boxes, s1.Char);

    return Eto.Drawing.RectangleF.FromSides(a, entry.Layout.ItemBounds.Top, b, entry.Layout.ItemBounds.Bottom);
  }

  /// <summary>
  /// The error range is clamped to the character boxes and its end is kept at or after its start,
  /// so a bad range still draws inside the text.
  /// </summary>
  private void DrawNameErrorSquiggle(Eto.Drawing.Graphics g, GridEntry entry, Eto.Drawing.Font font)
  {
    if (!string.IsNullOrEmpty(entry.Name!.CurrentState?.Error))
    {
      var boxes = entry.NameCharacters(font);
      var result = entry.Name.CurrentState!;
      int b = result.Start.Clip(0, boxes.Length);
      int a = result.After.Clip(b, boxes.Length);
      this.DrawErrorSquiggle(g, X(boxes, b), X(boxes, a), entry.Layout.EntryBounds.Bottom);
    }
  }

  private void DrawItemErrorSquiggle(Eto.Drawing.Graphics g, GridEntry entry, Eto.Drawing.Font font)
  {
    if (!string.IsNullOrEmpty(entry.Item!.CurrentState?.Error))
    {
      var boxes = entry.ItemCharacters(font);
      var result = entry.Item!.CurrentState!;
      int b = result.Start.Clip(0, boxes.Length);
      int a = result.After.Clip(b, boxes.Length);
      this.DrawErrorSquiggle(g, X(boxes, b), X(boxes, a), entry.Layout.EntryBounds.Bottom);
    }
  }

  /// <summary>
  /// The zigzag is at least 8 pixels long, with a 4 pixel period and 2 pixels of depth, drawn 3
  /// pixels above the row's bottom. From x0 = 10 and x1 = 12, x1 grows to 18 and the loop adds
  /// points at x = 10, 14 and 18, six points in all.
  /// </summary>
  private void DrawErrorSquiggle(Eto.Drawing.Graphics g, float x0, float x1, float y)
  {
    x1 = Math.Max(x1, x0 + 8);
    float yTop = y - 3.0f;
    float yBot = yTop + 2.0f;
    var points = new List<Eto.Drawing.PointF>(40);
    for (float x = x0; x <= x1; x += 4.0f)
    {
      points.Add(new Eto.Drawing.PointF(x + 0.0f, yTop));
      points.Add(new Eto.Drawing.PointF(x + 2.0f, yBot));
    }

    using (var pen = new Eto.Drawing.Pen(Grasshopper2.Eto.Drawing.OpenColor.Red7))
      g.DrawLines(pen, points);
  }

  /// <summary>
  /// Converts a character offset to a pixel position from the laid-out character boxes. An offset
  /// past the end gives the right edge of the last box and a negative one the left edge of the
  /// first, so a carried-over or over-large offset still lands on the text.
  /// </summary>
  private static float X(Eto.Drawing.RectangleF[] boxes, int index)
  {
    if (index >= boxes.Length)
      return boxes.Last().Right;
    if (index < 0)
      return boxes[0].Left;
    return boxes[index].Left;
  }

  /// <summary>
  /// The "add n-th value" label uses Index + 1 and is drawn in the name slot PerformLayout filled
  /// for make entries. The "{+}" button appears only where the meta slot has width, which is on
  /// Tree-mode make entries.
  /// </summary>
  private void DrawMakeEntry(Eto.Drawing.Graphics g, MakeEntry entry, GridPalette palette, Eto.Drawing.Font font)
  {
    g.FillRectangle(palette.GridBack, entry.Layout.EntryBounds);

    if (entry.Layout.NameBounds.Width > 1.0f)
    {
      string text = "add " + (entry.Index + 1).ToEnglishOrdinal().ToLowerInvariant() + " value";
      if (this.HoversOver(entry, EntryPart.Name))
      {
        this.DrawHoverBox(g, entry.Layout.NameBounds, palette);
        g.DrawTextInFrame(font, palette.HoverEdge, text, entry.Layout.NameBounds, Eto.Forms.TextAlignment.Center);
      }
      else
        g.DrawTextInFrame(font, palette.TextIndex, text, entry.Layout.NameBounds, Eto.Forms.TextAlignment.Center);
    }
    if (entry.Layout.MetaBounds.Width > 1.0f)
    {
      if (this.HoversOver(entry, EntryPart.Meta))
      {
        this.DrawHoverBox(g, entry.Layout.MetaBounds, palette);
        g.DrawTextInFrame(font, palette.HoverEdge, "{+}", entry.Layout.MetaBounds, Eto.Forms.TextAlignment.Center);
      }
      else
        g.DrawTextInFrame(font, palette.TextIndex, "{+}", entry.Layout.MetaBounds, Eto.Forms.TextAlignment.Center);
    }
  }

  /// <summary>
  /// Shrinks the box by a pixel and rounds its corners by 2 before filling and outlining it.
  /// </summary>
  private void DrawHoverBox(Eto.Drawing.Graphics g, Eto.Drawing.RectangleF box, GridPalette palette)
  {
    using (var path = box.AdjustSides(-1).ToRoundedRectangle(2))
    {
      g.FillPath(palette.HoverFill, path);
      g.DrawPath(palette.HoverEdge, path);
    }
  }

  /// <summary>
  /// Draws the drop line, with short end ticks, where InsertionIndexAt would put the entries. The
  /// selected entries are then drawn as a stack whose top-left sits 10 pixels up and left of the
  /// pointer, with a shadow and outline around the whole stack.
  /// </summary>
  public void DrawDraggedEntries(Grasshopper2.Eto.Drawing.Context context, GridPalette palette)
  {
    if (this.UI != InterfaceMode.Reordering)
      return;

    // Draw indication of where the entries will go if we release the mouse
    if (this.InsertionIndexAt(_dragPoint, out _, out float y))
    {
      var dt = new Grasshopper2.Eto.Drawing.LineF(3, y, this.Width - 3, y);
      using (var pen = new Eto.Drawing.Pen(palette.GridLine, 3.0f))
      {
        context.Graphics.DrawLine(pen, dt);
        context.Graphics.DrawLine(pen, dt.Start.Move(0, -3), dt.Start.Move(0, +3));
        context.Graphics.DrawLine(pen, dt.End.Move(0, -3), dt.End.Move(0, +3));
      }
    }

    // Draw each selected entry under the cursor in succession in cloned form
    GetFonts(out var infoFont, out var dataFont);
    var bounds = Eto.Drawing.RectangleF.Empty;
    var point = _dragPoint.Move(-10, -10);
    for (int i = 0; i < _list.Count; i++)
    {
      var entry = _list[i];
      if (!entry.Selected)
        continue;

      // Substitute another layout for the entry
      var layout = entry.Layout;
      // Each entry's layout is swapped for one moved to the stack position so that DrawDataEntry
      // can be reused. It is put back right after drawing, leaving the stored layout unchanged
      // once the method returns.
      entry.Layout = layout.Rebase(point);
      if (bounds.IsEmpty)
        bounds = entry.Layout.EntryBounds;
      else
        bounds.Union(entry.Layout.EntryBounds);
      point.Y += layout.EntryBounds.Height;

      // Draw and restore
      this.DrawDataEntry(context.Graphics, i, palette, (this.Caret, this.Block), infoFont, dataFont);
      entry.Layout = layout;
    }

    // Draw a drop shadow around the selected region
    if (!bounds.IsEmpty)
    {
      context.Graphics.DrawOutsideShadow(bounds, Grasshopper2.Extensions.ShadowSize.Narrow);
      context.Graphics.DrawRectangle(Eto.Drawing.SystemColors.ControlText, bounds);
    }
  }

  public void DrawBin(Grasshopper2.Eto.Drawing.Context context, GridPalette palette)
  {
    // Stores the frame for the drag methods to test against; the bin moves while it animates, so
    // it is recomputed on every draw.
    _binFrame = this.BinFrame(context);
    if (_binFrame.IsEmpty)
      return;

    var iconContext = new Grasshopper2.UI.Icon.IconContext(context, _binFrame, palette.GridBack);
    // The animated fade value is the desaturation amount applied to every colour of the bin icon.
    float fading = context.Animate(_binFading);
    iconContext = iconContext.WithFilter(c => c.Desaturate(fading, Grasshopper2.Extensions.LuminanceMetric.YCbCrGammaAdjusted));

    _iconBin.Draw(iconContext);
  }
  #endregion
}
