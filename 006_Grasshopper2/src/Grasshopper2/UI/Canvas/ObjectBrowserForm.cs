/*
 * Shows object proxies grouped by chapter and section in a two-column tree grid, so a user can
 * mark each proxy's review state and then filter or fold the list. ReviewStore builds every item
 * once into a fixed three-level array. Update then rebuilds each section's visible children from
 * that array, using the state flags and name pattern. Item states come from a static dictionary
 * that LoadReviewState fills lazily from a per-user text file. Double-clicking the state column
 * advances the state, rewrites the whole file and raises the static StateChanged event.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Eto.Forms;
using Grasshopper2.Eto;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.Framework;
using Grasshopper2.Properties;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI.Toolbar;
using Rhino;

#nullable enable


namespace Grasshopper2.UI.Canvas
{
  public sealed class ObjectBrowserForm : Form
  {
    /// <summary>
    /// None is only given to chapter and section rows, which have no proxy, and Unchecked is the
    /// fallback for proxies with no stored entry. The state file stores these members as integers,
    /// so reordering them changes how existing files are read.
    /// </summary>
    public enum ReviewState
    {
      None,
      Unchecked,
      InProgress,
      Finished,
      Review,
    }

    /// <summary>
    /// Keeps every proxy row in _set and exposes only chapter rows at the top level. The section
    /// rows' Children lists form the filtered view that the grid shows.
    /// </summary>
    private sealed class ReviewStore : ITreeGridStore<ReviewItem>
    {
      /// <summary>
      /// Indexed [chapter][section][proxy]. The first two indexes line up with positions in _filter
      /// and in each chapter's Children because both are built in the same loops with the same
      /// skips, and Update depends on that alignment.
      /// </summary>
      private readonly ReviewItem[][][] _set;
      private ReviewItem[] _filter;

      /// <summary>
      /// Skips chapters and sections with empty titles and proxies that are unnamed, obsolete or
      /// hidden. Counters advance only for kept entries, so labels have no gaps: if the second
      /// section of chapter 1 is skipped, the third one is labelled (1.2).
      /// </summary>
      public ReviewStore()
      {
        var chapters = new List<ReviewItem>();
        var parent = new List<ReviewItem[][]>();

        var ci = 0;
        foreach (var chapter in ObjectProxies.Chapters)
        {
          if (string.IsNullOrEmpty(chapter.ChapterTitle)) continue;
          ci++;
          var c = new[] { ci };
          // Chapters start unfolded and sections folded.
          var chapter1 = new ReviewItem(c, chapter.ChapterTitle, null) { Expanded = true };
          chapters.Add(chapter1);
          var sections = new List<ReviewItem[]>();

          var si = 0;
          foreach (var section in chapter.Sections)
          {
            if (string.IsNullOrEmpty(section.SectionName)) continue;
            si++;
            var section1 = new ReviewItem(c.Append(si), null, section.SectionName) { Expanded = false };
            chapter1.Children.Add(section1);
            var proxies = new List<ReviewItem>();

            var pi = 0;
            foreach (var proxy in section.Proxies)
            {
              if (string.IsNullOrEmpty(proxy.Nomen.Name) || proxy.Obsolete || proxy.Nomen.Rank == Rank.Hidden) continue;
              pi++;
              var proxy1 = new ReviewItem(c.Append(si, pi), proxy);
              section1.Children.Add(proxy1);
              proxies.Add(proxy1);
            }
            sections.Add(proxies.ToArray());
          }
          parent.Add(sections.ToArray());
        }

        _set = parent.ToArray();
        _filter = chapters.ToArray();
        ShowNeedsReview = true;
        ShowInProgress = true;
        ShowFinished = true;
        ShowReview = true;
        // Applies the normal filter rules. With all four flags on and no name pattern, every proxy
        // added above stays in its section.
        Update();
      }

      /// <summary>
      /// Only chapters are top-level rows; the grid reaches sections and proxies through Children.
      /// </summary>
      ReviewItem IDataStore<ReviewItem>.this[int index] => _filter[index];
      public int Count => _filter.Length;

      public bool ShowNeedsReview { get; set; }
      public bool ShowInProgress { get; set; }
      public bool ShowFinished { get; set; }
      public bool ShowReview { get; set; }

      public string? MatchName { get; set; }
      public string? MatchUserName { get; set; }
      public string? MatchInfo { get; set; }
      public string? MatchInputInfo { get; set; }
      public string? MatchOutputInfo { get; set; }

      /// <summary>
      /// Clears each section and refills it from _set rather than from its current children, so
      /// loosening a filter brings back rows that an earlier pass hid. The caller must reassign the
      /// grid's DataStore for the change to show.
      /// </summary>
      public void Update()
      {
        for (int c = 0; c < _filter.Length; c++)
        {
          var chapter = _filter[c];
          for (int s = 0; s < chapter.Children.Count; s++)
          {
            var section = (ReviewItem)chapter.Children[s];

            section.Children.Clear();
            for (int p = 0; p < _set[c][s].Length; p++)
            {
              if (Include(_set[c][s][p]))
                section.Children.Add(_set[c][s][p]);
            }
          }
        }
      }

      /// <summary>
      /// Heading rows always pass. A flag that is off rejects only items in its own state, and no
      /// flag covers None. A non-blank MatchName must then wildcard-match the proxy name, so with
      /// ShowFinished off a Finished item is rejected before the name is checked.
      /// </summary>
      private bool Include(ReviewItem item)
      {
        if (item.Proxy == null) return true;
        if (!ShowReview && item.State == ReviewState.Review) return false;
        if (!ShowFinished && item.State == ReviewState.Finished) return false;
        if (!ShowInProgress && item.State == ReviewState.InProgress) return false;
        if (!ShowNeedsReview && item.State == ReviewState.Unchecked) return false;

        if (!string.IsNullOrWhiteSpace(MatchName) && !MatchName!.WildcardMatch(item.Proxy.Nomen.Name)) return false;

        return true;
      }

      /// <summary>
      /// Changes only chapter and section rows; proxy rows have no children to fold.
      /// </summary>
      public void FoldAll()
      {
        for (int c = 0; c < _filter.Length; c++)
        {
          var chapter = _filter[c];
          chapter.Expanded = false;
          for (int s = 0; s < chapter.Children.Count; s++)
            chapter[s].Expanded = false;
        }
      }

      /// <summary>
      /// Expands a group only if it currently holds at least one proxy that passes the filter. A
      /// section whose proxies are all filtered out has empty Children and is folded, and so is a
      /// chapter whose sections are all empty.
      /// </summary>
      public void FoldEmpty()
      {
        for (int c = 0; c < _filter.Length; c++)
        {
          var chapter = _filter[c];
          chapter.Expanded = chapter.ContainsProxies;
          for (int s = 0; s < chapter.Children.Count; s++)
            chapter[s].Expanded = ((ReviewItem)chapter[s]).ContainsProxies;
        }
      }

      public void UnfoldAll()
      {
        for (int c = 0; c < _filter.Length; c++)
        {
          var chapter = _filter[c];
          chapter.Expanded = true;
          for (int s = 0; s < chapter.Children.Count; s++)
            chapter[s].Expanded = true;
        }
      }
    }

    /// <summary>
    /// A single row type for chapters, sections and proxies. Heading rows have no Proxy and state
    /// None.
    /// </summary>
    private sealed class ReviewItem : TreeGridItem
    {
      /// <summary>
      /// Uses the first non-empty name after a dotted index, so index {2,3} with name "Curves"
      /// gives "(2.3)    Curves". If every name is empty it falls back to "????".
      /// </summary>
      private static string Label(int[] index, params string?[] names)
      {
        foreach (var name in names)
        {
          if (!string.IsNullOrEmpty(name)) return $"({string.Join(".", index)})    {name}";
        }
        return $"({string.Join(".", index)})    ????";
      }

      /// <summary>
      /// Chapter rows pass only a title and section rows only a name, so Label picks whichever one
      /// is set.
      /// </summary>
      public ReviewItem(int[] index, string? chapter, string? section) : base(Label(index, chapter, section), null)
      {
        State = ReviewState.None;
        Proxy = null;
        Index = string.Join(".", index);
      }

      /// <summary>
      /// The state is read once, when the item is built, from the cached dictionary or the state
      /// file.
      /// </summary>
      public ReviewItem(int[] index, ObjectProxy proxy) : base(Label(index, proxy.Nomen.Name), string.Empty)
      {
        State = LoadReviewState(proxy.Id);
        Proxy = proxy ?? throw new ArgumentNullException(nameof(proxy));
        Index = string.Join(".", index);
      }

      /// <summary>
      /// Dotted path such as "1.2.5", returned by ResolveIndex.
      /// </summary>
      public string Index { get; private set; }
      public ObjectProxy? Proxy { get; }
      public ReviewState State { get; private set; }
      /// <summary>
      /// Empty for None rows, because StateStyling gives an empty name for that state.
      /// </summary>
      public string StateName
      {
        get
        {
          StateStyling(State, out var name, out _, out _);
          if (Proxy != null && Proxy.Obsolete) name += " (Obsolete)";
          return name;
        }
      }

      /// <summary>
      /// Both colours are transparent for None rows.
      /// </summary>
      public global::Eto.Drawing.Color StateBackColour { get { StateStyling(State, out var name, out var fore, out var back); return back; } }
      public global::Eto.Drawing.Color StateForeColour { get { StateStyling(State, out var name, out var fore, out var back); return fore; } }

      /// <summary>
      /// Cycles Unchecked, InProgress, Review, Finished and back to Unchecked; the default branch
      /// covers Finished and any value outside the enum. None rows return before saving. Every
      /// other change is written to the state file at once.
      /// </summary>
      public void ToggleState()
      {
        switch (State)
        {
          case ReviewState.Unchecked:
            State = ReviewState.InProgress;
            break;
          case ReviewState.InProgress:
            State = ReviewState.Review;
            break;
          case ReviewState.Review:
            State = ReviewState.Finished;
            break;
          case ReviewState.None:
#pragma warning disable CA1508
            // Can't toggle, leave as is.
            return;
#pragma warning restore CA1508
          default:
            State = ReviewState.Unchecked;
            break;
        }

        SaveReviewState(Proxy!.Id, State);
      }

      /// <summary>
      /// Looks two levels down, so a chapter checks its sections' children and a section checks its
      /// own. It reads the current filtered Children, not _set. Proxy rows always give false.
      /// </summary>
      public bool ContainsProxies
      {
        get
        {
          if (Proxy != null) return false;

          foreach (ReviewItem section in Children)
          {
            if (section.Proxy != null) return true;

            foreach (ReviewItem proxy in section.Children)
            {
              if (proxy.Proxy != null) return true;
            }
          }

          return false;
        }
      }
    }


    private readonly ReviewStore _store;
    private readonly TreeGridView _tree;
    private readonly BarControl _bar;

    /// <summary>
    /// The single preview window driven by the toolbar toggle. Windows opened by double-clicking
    /// are not kept here.
    /// </summary>
    private ObjectPreviewForm? _preview = null;

    /// <summary>
    /// Shared by all browser windows and keyed by proxy Id. SaveReviewState never stores Unchecked,
    /// so a missing key means Unchecked.
    /// </summary>
    private static readonly Dictionary<Guid, ReviewState> _states = new Dictionary<Guid, ReviewState>();
    /// <summary>
    /// Null means the path has not been resolved yet. An empty string means resolving it failed,
    /// and it stays that way until the authoring folder changes.
    /// </summary>
    private static string? _reviewStateFile;

    public ObjectBrowserForm()
    {
      // The store must exist before the toolbar is built, because the toolbar reads its starting
      // filter flags.
      _store = new ReviewStore();
      _bar = CreateToolbar();
      _tree = CreateTreeGrid();
      _tree.DataStore = _store;

      Content = new StackLayout()
      {
        Padding = 5,
        HorizontalContentAlignment = HorizontalAlignment.Stretch,
        VerticalContentAlignment = VerticalAlignment.Stretch,
        Orientation = Orientation.Vertical,
        Spacing = 5,
        Items =
        {
          new StackLayoutItem(_bar, expand: false),
          new StackLayoutItem(_tree, expand: true),
        },
      };

      Minimizable = false;
      Maximizable = false;
      ShowInTaskbar = false;
      Closed += ClosedHandler;
    }

    /// <summary>
    /// Column 0 shows the item's first value, its label. Column 1 is bound to StateName and
    /// coloured by CellFormattingHandler.
    /// </summary>
    private TreeGridView CreateTreeGrid()
    {
      var tree = new TreeGridView();
      tree.Columns.Add(new GridColumn()
      {
        HeaderText = "Object",
        AutoSize = true,
        Resizable = false,
        Sortable = false,
        Editable = false,
        DataCell = new TextBoxCell(0)
        {
          TextAlignment = global::Eto.Forms.TextAlignment.Left,
        },
      });
      tree.Columns.Add(new GridColumn()
      {
        HeaderText = "Review State",
        AutoSize = true,
        Resizable = false,
        Sortable = false,
        Editable = false,
        DataCell = new TextBoxCell(1)
        {
          Binding = Binding.Property<ReviewItem, string?>((o) => o.StateName),
          TextAlignment = global::Eto.Forms.TextAlignment.Right,
        },
      });
      tree.CellFormatting += CellFormattingHandler;
      tree.MouseMove += ObjectBrowserMouseMoveHandler;
      tree.MouseDoubleClick += ObjectBrowserDoubleClickHandler;

      tree.AllowMultipleSelection = false;
      tree.SelectedItemChanged += SelectionChangedHandler;

      return tree;
    }

    /// <summary>
    /// Keeps the toggle-driven preview on the selected row. Heading rows set its proxy to null.
    /// </summary>
    private void SelectionChangedHandler(object? sender, EventArgs e)
    {
      if (_preview != null) _preview.Proxy = ((ReviewItem?)_tree.SelectedItem)?.Proxy;
    }

    /// <summary>
    /// The preview toggle has no icon. PreviewToggled finds it again by its Nomen name, "Object
    /// Preview", so both strings must match.
    /// </summary>
    private BarControl CreateToolbar()
    {
      var bar = new Bar() { ElementHeight = 30 };
      bar.Style = bar.Style.WithCategories();

      bar.AddRadioToggle
      (
        AbstractIcon.FromResourceLazy("FilterNeedsReview", typeof(IIcon)),
        new Nomen("Show Needs Review", "Include the 'Needs Review' items in the list.", "State Filter", "SFNR"),
        _store.ShowNeedsReview, ShowNeedsReviewToggled
      );
      bar.AddRadioToggle
      (
        AbstractIcon.FromResourceLazy("FilterInProgress", typeof(IIcon)),
        new Nomen("Show In Progress", "Include the 'In Progress' items in the list.", "State Filter", "SFIP"),
        _store.ShowInProgress, ShowInProgressToggled
      );
      bar.AddRadioToggle
      (
        AbstractIcon.FromResourceLazy("FilterOnHold", typeof(IIcon)),
        new Nomen("Show Review", "Include the 'Review' items in the list.", "State Filter", "SFRV"),
        _store.ShowReview, ShowReviewToggled
      );
      bar.AddRadioToggle
      (
        AbstractIcon.FromResourceLazy("FilterFinished", typeof(IIcon)),
        new Nomen("Show Finished", "Include the 'Finished' items in the list.", "State Filter", "SFF"),
        _store.ShowFinished, ShowFinishedToggled
      );

      bar.AddSpacer("spacer", 5, 5);

      bar.AddPushButton
      (
        AbstractIcon.FromResourceLazy("FilterFoldAll", typeof(IIcon)),
        new Nomen("Fold All", "Fold all chapter and section groups.", "Folding"),
        FoldAllClicked
      );
      bar.AddPushButton
      (
        AbstractIcon.FromResourceLazy("FilterFoldEmpty", typeof(IIcon)),
        new Nomen("Fold Empty", "Unfold all chapter and section groups which contain items.", "Folding"),
        FoldEmptyClicked
      );
      bar.AddPushButton
      (
        AbstractIcon.FromResourceLazy("FilterUnfoldAll", typeof(IIcon)),
        new Nomen("Unfold All", "Unfold all chapter and section groups.", "Folding"),
        UnfoldAllClicked
      );

      bar.AddSpacer("spacer", 5, 5);
      bar.AddRadioToggle
      (
        null,
        new Nomen("Object Preview", "Toggle the object preview window.", "Preview"),
        false, PreviewToggled
      );

      return new BarControl(bar);
    }

    /// <summary>
    /// Finds the state column by the first letter of its header: "Review State" starts with 'R' and
    /// "Object" does not. Renaming a header would break the colouring.
    /// </summary>
    private void CellFormattingHandler(object? sender, GridCellFormatEventArgs e)
    {
      if (e.Column.HeaderText[0] == 'R')
      {
        if (e.Item is ReviewItem review)
        {
          e.BackgroundColor = review.StateBackColour;
          e.ForegroundColor = review.StateForeColour;
        }
      }
    }

    /// <summary>
    /// Column 0 opens a new, separate preview window for each double-click on a proxy row. Column 1
    /// advances the review state and repaints the grid so the new name and colours show.
    /// </summary>
    private void ObjectBrowserDoubleClickHandler(object? sender, MouseEventArgs e)
    {
      if (e.Buttons == MouseButtons.Primary)
      {
        if (sender is TreeGridView tree)
        {
          var cell = tree.GetCellAt(e.Location);
          if (cell == null) return;

          if (cell.Item is ReviewItem review)
          {
            switch (cell.ColumnIndex)
            {
              case 0:
                var proxy = review.Proxy;

                if (proxy != null)
                {
                  var preview = new ObjectPreviewForm()
                  {
                    Owner = this,
                    Topmost = true,
                    Title = "Inert Preview",
                    Proxy = proxy,
                    Width = 400,
                  };
                  preview.Show();
                }
                break;

              case 1:
                review.ToggleState();
                tree.Invalidate();

                StateChanged?.Invoke(this, EventArgs.Empty);
                break;
            }
          }
        }
      }
    }

    /// <summary>
    /// A drag starts only while the primary button is held over column 0 of the row that is already
    /// selected. The payload is the proxy Id as text.
    /// </summary>
    private void ObjectBrowserMouseMoveHandler(object? sender, MouseEventArgs e)
    {
      if (e.Buttons == MouseButtons.Primary)
      {
        if (sender is TreeGridView tree)
        {
          var sel = tree.SelectedItem;
          if (sel is ReviewItem review)
          {
            var hit = tree.GetCellAt(e.Location);
            if (!ReferenceEquals(hit.Item, sel)) return;
            if (hit.ColumnIndex != 0) return;

            var proxy = review.Proxy;
            if (proxy != null)
            {
              var data = new DataObject() { Text = proxy.Id.ToString() };
              tree.DoDragDrop(data, DragEffects.All);

              e.Handled = true;
            }
          }
        }
      }
    }


    /// <summary>
    /// Static, so one subscription covers every browser window. The sender is the form after a
    /// toggle and null after a folder change.
    /// </summary>
    public static event EventHandler<EventArgs>? StateChanged;

    /// <summary>
    /// Resolves the path lazily and caches it. A failed resolve caches an empty string, so
    /// File.Exists then returns false and every state reads as Unchecked.
    /// </summary>
    internal static string StateFile
    {
      get
      {
        var reviewStateFile = _reviewStateFile;
        if (reviewStateFile != null) return reviewStateFile;

        _reviewStateFile = reviewStateFile = ResolveReviewStateFile() ?? string.Empty;
        return reviewStateFile;
      }
    }

    /// <summary>
    /// A new authoring folder means a new state file, so the cached path and states are dropped
    /// under the same lock the loaders use.
    /// </summary>
    static ObjectBrowserForm()
    {
      // New folder = new persistence file.
      Folders.DocumentationAuthoringFolderChanged += static (_, _) =>
      {
        lock (_states)
        {
          _reviewStateFile = null;
          _states.Clear();
        }

        StateChanged?.Invoke(null, EventArgs.Empty);
      };
    }

    /// <summary>
    /// When the folder is named "english" in any case, the file goes in its parent. Spaces are
    /// removed from the user name, so user "A B" gives "ReviewState AB.txt". Any exception yields
    /// null.
    /// </summary>
    private static string? ResolveReviewStateFile()
    {
      try
      {
        var root = Folders.DocumentationAuthoringFolder;
        if (string.IsNullOrWhiteSpace(root)) return null;

        var info = new DirectoryInfo(root);
        if (!info.Exists) return null;
        if (string.Equals(info.Name, "english", StringComparison.InvariantCultureIgnoreCase)) info = info.Parent!;

        var user = RhinoApp.LicenseUserName ?? "LocalUser";
        user = user.Replace(" ", string.Empty);

        return info.FullName + Path.DirectorySeparatorChar + "ReviewState " + user + ".txt";
      }
      catch
      {
        return null;
      }
    }

    /// <summary>
    /// Reads the cache only and never loads the file, so it returns Unchecked for every id until
    /// some item construction or save has filled the dictionary.
    /// </summary>
    public static ReviewState ResolveState(Guid id)
    {
      if (_states.TryGetValue(id, out var state)) return state;
      return ReviewState.Unchecked;
    }
    /// <summary>
    /// Searches depth-first through the currently visible rows only, so a proxy hidden by the
    /// filters gives an empty string.
    /// </summary>
    public string ResolveIndex(Guid id)
    {
      IDataStore<ReviewItem> filter = _store;
      string index = string.Empty;
      for (int i = 0; i < filter.Count; i++)
      {
        if (ResolveIndex(filter[i], id, ref index)) return index;
      }
      return string.Empty;
    }
    private bool ResolveIndex(ReviewItem item, Guid id, ref string index)
    {
      if (item.Proxy != null && item.Proxy.Id == id)
      {
        index = item.Index;
        return true;
      }
      foreach (var child in item.Children)
      {
        if (child is ReviewItem riChild && ResolveIndex(riChild, id, ref index)) return true;
      }
      return false;
    }

    /// <summary>
    /// Reads the whole file on every call but parses it only while the dictionary is empty. Each
    /// line is "state:guid", for example "2:" followed by a Guid, which gives InProgress. Lines
    /// without exactly one colon or that fail to parse are skipped. A duplicate Guid throws in Add,
    /// and the catch then ends parsing with the entries read so far.
    /// </summary>
    private static ReviewState LoadReviewState(Guid id)
    {
      var filename = StateFile;
      if (!File.Exists(filename)) return ReviewState.Unchecked;

      var lines = File.ReadAllLines(filename);
      if (lines.IsNullOrEmpty()) return ReviewState.Unchecked;

      lock (_states)
      {
        if (_states.Count == 0)
        {
          try
          {
            foreach (var line in lines)
            {
              if (string.IsNullOrWhiteSpace(line)) continue;

              var parts = line.Split(':');
              if (parts.Length == 2)
              {
                if (Maths.Parse(parts[0].Trim(), out int state) &&
                    Guid.TryParse(parts[1].Trim(), out var key))
                {
                  _states.Add(key, (ReviewState)state);
                }
              }
            }
          }
          catch { }
        }

        if (_states.TryGetValue(id, out var reviewState)) return reviewState;
      }

      return ReviewState.Unchecked;
    }
    /// <summary>
    /// Loads first so the cache holds the file's other entries; otherwise rewriting the file would
    /// drop them. An unchanged state returns without writing. Unchecked only removes the entry. The
    /// whole file is rewritten under the lock, and write errors are ignored.
    /// </summary>
    private static void SaveReviewState(Guid id, ReviewState state)
    {
      LoadReviewState(id);
      lock (_states)
      {
        if (_states.ContainsKey(id))
        {
          if (_states[id] == state) return;
          _states.Remove(id);
        }

        if (state != ReviewState.Unchecked) _states.Add(id, state);

        var lines = new List<string>();
        foreach (var kvp in _states)
          lines.Add($"{(int)kvp.Value}:{kvp.Key}");

        try
        {
          File.WriteAllLines(StateFile, lines);
        }
        catch { }
      }
    }
    /// <summary>
    /// Gives the display name and colours for a state. It returns false, with an empty name and
    /// transparent colours, for None and for any value outside the enum.
    /// </summary>
    public static bool StateStyling(ReviewState state, out string name, out global::Eto.Drawing.Color fore, out global::Eto.Drawing.Color back)
    {
      switch (state)
      {
        case ReviewState.Unchecked:
          name = "Needs Checking";
          fore = global::Eto.Drawing.Colors.White;
          back = OpenColor.Red9;

          return true;

        case ReviewState.InProgress:
          name = "In Progress";
          fore = OpenColor.YellowX;
          back = OpenColor.Yellow2;

          return true;

        case ReviewState.Review:
          name = "Review";
          fore = OpenColor.Blue9;
          back = OpenColor.Blue1;

          return true;

        case ReviewState.Finished:
          name = "Finished";
          fore = OpenColor.Green9;
          back = OpenColor.Green1;

          return true;
      }

      name = string.Empty;
      fore = global::Eto.Drawing.Colors.Transparent;
      back = global::Eto.Drawing.Colors.Transparent;
      return false;
    }

    /// <summary>
    /// Closes only the toggle-driven preview.
    /// </summary>
    private void ClosedHandler(object? sender, EventArgs args)
    {
      _preview?.Close();
    }
    /// <summary>
    /// Reassigning the same store makes the grid reload the section children that Update rebuilt;
    /// the other toolbar handlers do the same.
    /// </summary>
    private void ShowNeedsReviewToggled(bool state)
    {
      _store.ShowNeedsReview = state;
      _store.Update();
      _tree.DataStore = _store;
    }
    private void ShowInProgressToggled(bool state)
    {
      _store.ShowInProgress = state;
      _store.Update();
      _tree.DataStore = _store;
    }
    private void ShowReviewToggled(bool state)
    {
      _store.ShowReview = state;
      _store.Update();
      _tree.DataStore = _store;
    }
    private void ShowFinishedToggled(bool state)
    {
      _store.ShowFinished = state;
      _store.Update();
      _tree.DataStore = _store;
    }
    private void FoldAllClicked()
    {
      _store.FoldAll();
      _tree.DataStore = _store;
    }
    private void FoldEmptyClicked()
    {
      _store.FoldEmpty();
      _tree.DataStore = _store;
    }
    private void UnfoldAllClicked()
    {
      _store.UnfoldAll();
      _tree.DataStore = _store;
    }
    /// <summary>
    /// Turning the toggle on creates the preview only if none is open. Its Closed handler clears
    /// _preview and switches the toggle off when the user closes the window directly. Turning it
    /// off closes, disposes and forgets the window.
    /// </summary>
    private void PreviewToggled(bool state)
    {
      if (state)
      {
        if (_preview == null)
        {
          _preview = new ObjectPreviewForm()
          {
            Owner = this,
            Proxy = (_tree.SelectedItem as ReviewItem)?.Proxy,
          };
          _preview.Show();
          _preview.Closed += (sender, args) =>
          {
            foreach (var element in _bar.Bar.Elements)
            {
              if (element is RadioToggle radio && radio.Nomen.Name == "Object Preview")
              {
                _preview = null;
                radio.SetState(false);
                break;
              }
            }
          };
        }
      }
      else
      {
        _preview?.Close();
        _preview?.Dispose();
        _preview = null;
      }
    }
  }
}
