/*
 * Shows every named object proxy in a chapter and section tree with a per-user review state, lets
 * the user filter and fold that tree from a toolbar, and persists state changes to a text file.
 * ReviewStore supplies the rows, and each toolbar callback changes its settings, calls Update or a
 * fold method, then reassigns the store to the grid. Double-clicking the state column cycles an
 * item through ReviewItem.ToggleState, which updates the shared static _states cache and the file
 * through SaveReviewState, and then StateChanged is raised. States are loaded from the file when
 * the first proxy row is built, and the file path is resolved once and cached.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper.Extensions;
using Grasshopper.Framework;
using Rhino;
using Grasshopper.UI.Toolbar;
using Grasshopper.UI.Icon;

namespace Grasshopper.UI.Canvas
{
    /// <summary>
    /// A final utility form which can be used to review and search for component items of
    /// Grasshopper to prioritize the finishing of the plug-in.
    /// </summary>
    public sealed partial class ObjectBrowserForm : Form
    {
        /// <summary>
        /// The numeric values are written to the state file (None=0, Unchecked=1, InProgress=2,
        /// Finished=3, Review=4), so reordering the members would change the meaning of saved
        /// files.
        /// </summary>
        public enum ReviewState : int
        {
            /// <summary>
            /// This state embodies the idea that an item is part of a larger set and has
            /// not been chosen to hold a state at this time.
            /// </summary>
            None,
            /// <summary>
            /// The item is unchecked against any known (or defined) elements of
            /// completeness for review of the proxy. The highest priority.
            /// </summary>
            Unchecked,
            /// <summary>
            /// The item is currently progress by another member of the team for
            /// completion. A secondary priority item; write protected.
            /// </summary>
            InProgress,
            /// <summary>
            /// A member of the team has completed the generalized upgrades that they
            /// could, or otherwise finished what work could be completed on the item.
            /// </summary>
            Finished,
            /// <summary>
            /// A veteran team member has reviewed the item and has marked it with this
            /// state for the purpose of future review. This reviewing state is
            /// write-protected from being overwritten.
            /// </summary>
            Review
        }

        /// <summary>
        /// Shared by every form instance. It is filled from the state file by the first
        /// LoadReviewState that finds lines, kept in step by SaveReviewState, and locked on itself
        /// in both. Unchecked items are kept out of it rather than stored.
        /// </summary>
        static readonly Dictionary<System.Guid, ReviewState> _states
            = new Dictionary<System.Guid, ReviewState>();

        readonly ReviewStore _store;

        readonly TreeGridView _tree;
        readonly BarControl _bar;

        /// <summary>
        /// Non-null only while the toggled preview window is open. This window follows the
        /// selection, unlike the windows opened by double-click.
        /// </summary>
        ObjectPreviewForm _preview;


        /// <summary>
        /// Initializes a new instance of the <see cref="ObjectBrowserForm" /> class.
        /// </summary>
        public ObjectBrowserForm()
        {
            // The store is built first because CreateToolbar reads its Show flags for the initial
            // option states and its callbacks capture it.
            _store = new ReviewStore();
            _bar = CreateToolbar();
            _tree = CreateTreeGrid();
            _tree.DataStore = _store;

            var layout = new StackLayout
            {
                Padding = 5,
                HorizontalContentAlignment = HorizontalAlignment.Stretch,
                Orientation = Orientation.Vertical,
                VerticalContentAlignment = VerticalAlignment.Stretch,
                Spacing = 5
            };
            // The toolbar keeps its own height while the tree takes the remaining space.
            layout.Items.Add(new StackLayoutItem { Control = _bar, Expand = false });
            layout.Items.Add(new StackLayoutItem { Control = _tree, Expand = true });
            Content = layout;

            Minimizable = false;
            Maximizable = false;
            ShowInTaskbar = false;
            
            // Closing the browser also closes the toggled preview it owns.
            Closed += (sender, args) => { _preview?.Close(); };
        }
        TreeGridView CreateTreeGrid()
        {
            var grid = new Eto.Forms.TreeGridView
            {
                Columns =
                {
                    new GridColumn
                    {
                        // This column has no explicit binding; TextBoxCell(0) shows the item's
                        // first value, which ReviewItem sets to its label.
                        HeaderText = "Object", AutoSize = true, Resizable = false, Sortable = false, Editable = false,
                        DataCell = new TextBoxCell(0)
                        {
                            TextAlignment=Eto.Forms.TextAlignment.Left
                        }
                    },
                    new GridColumn
                    {
                        HeaderText = "Review State", AutoSize = true, Resizable = false, Sortable = false, Editable = false,
                        DataCell = new TextBoxCell(1)
                        {
                            Binding = Binding.Property<ReviewItem, string>(r => r.StateName),
                            TextAlignment=Eto.Forms.TextAlignment.Right,
                        }
                    }
                }
            };
            grid.CellFormatting += CellFormattingHandler;
            grid.MouseMove += ObjectBrowserMouseMoveHandler;
            grid.MouseDoubleClick += ObjectBrowserDoubleClickHandler;
            // Single selection keeps SelectedItem meaningful for the preview sync and the drag
            // handler.
            grid.AllowMultipleSelection = false;
            grid.SelectedItemChanged += SelectionChangedHandler;

            return grid;
        }
        void SelectionChangedHandler(object sender, EventArgs e)
        {
            // Grouping rows have no proxy, so selecting one passes null to the preview.
            if (_preview is ObjectPreviewForm preview)
                preview.Proxy = (_tree.SelectedItem as ReviewItem)?.Proxy;
        }

        BarControl CreateToolbar()
        {
            var bar = new Bar() { ElementHeight = 30 }; 
            bar.Style = bar.Style.WithCategories();

            // Separator setting filters.
            bar.AddPushOption(
                AbstractIcon.FromResourceLazy("FilterNeedsReview", typeof(IIcon)),
                new Nomen("Show Needs Review", "Include the 'Needs Review' items in the list.", "State Filter", "SFNR"),
                _store.ShowNeedsReview, state =>
                {
                    // Update rebuilds the section children, and reassigning the same DataStore
                    // lets the grid pick up the changed rows.
                    _store.ShowNeedsReview = state;
                    _store.Update();
                    _tree.DataStore = _store;
                });
            bar.AddPushOption(
                AbstractIcon.FromResourceLazy("FilterInProgress", typeof(IIcon)),
                new Nomen("Show In Progress", "Include the 'In Progress' items in the list.", "State Filter", "SFIP"),
                _store.ShowInProgress, state =>
                {
                    _store.ShowInProgress = state;
                    _store.Update();
                    _tree.DataStore = _store;
                });
            bar.AddPushOption(
                AbstractIcon.FromResourceLazy("FilterOnHold", typeof(IIcon)),
                new Nomen("Show Review", "Include the 'Review' items in the list.", "State Filter", "SFRV"),
                _store.ShowReview, state =>
                {
                    _store.ShowReview = state;
                    _store.Update();
                    _tree.DataStore = _store;
                });
            bar.AddPushOption(
                AbstractIcon.FromResourceLazy("FilterFinished", typeof(IIcon)),
                new Nomen("Show Finished", "Include the 'Finished' items in the list.", "State Filter", "SFF"),
                _store.ShowFinished, state =>
                {
                    _store.ShowFinished = state;
                    _store.Update();
                    _tree.DataStore = _store;
                });

            bar.AddSpacer("spacer", 5, 5);

            // Separator with folding modes.
            bar.AddPushButton(
                AbstractIcon.FromResourceLazy("FilterFoldAll", typeof(IIcon)),
                new Nomen("Fold All", "Fold all chapter and section groups.", "Folding"),
                () =>
                {
                    // Folding only changes Expanded flags, so no Update is needed, but the store
                    // is reassigned so the grid applies them.
                    _store.FoldAll();
                    _tree.DataStore = _store;
                });
            bar.AddPushButton(
                AbstractIcon.FromResourceLazy("FilterFoldEmpty", typeof(IIcon)),
                new Nomen("Fold Empty", "Unfold all chapter and section groups which contain items.", "Folding"),
                () =>
                {
                    _store.FoldEmpty();
                    _tree.DataStore = _store;
                });
            bar.AddPushButton(
                AbstractIcon.FromResourceLazy("FilterUnfoldAll", typeof(IIcon)), 
                new Nomen("Unfold All", "Unfold all chapter and section groups.", "Folding"),
                () =>
                {
                    _store.UnfoldAll();
                    _tree.DataStore = _store;
                });

            bar.AddSpacer("spacer", 5, 5);

            // Option to toggle the preview display.
            bar.AddPushOption(null,
                new Nomen("Object Preview", "Toggle the object preview window.", "Preview"),
                false,
                state =>
                {
                    // Turning the option on creates a preview only if none is open; turning it off
                    // closes it, disposes it and clears the field.
                    if (state)
                    {
                        if (_preview == null)
                        {
                            _preview = new ObjectPreviewForm
                            {
                                Owner = this,
                                Proxy = (_tree.SelectedItem as ReviewItem)?.Proxy,
                            };
                            _preview.Show();
                            // When the preview is closed from its own window, this handler finds
                            // the toolbar option by its Nomen name and switches it off so the
                            // toolbar and the window agree. Renaming the option without changing
                            // this string would leave it on.
                            _preview.Closed += (sender, args)
                                =>
                            {
                                foreach (var element in _bar.Bar.Elements)
                                    if (element is PushOption option
                                        && option.Nomen.Name == "Object Preview")
                                    {
                                        _preview = null;
                                        option.SetState(false);
                                        break;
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
                });
            return new BarControl(bar);
        }

        void CellFormattingHandler(object sender, GridCellFormatEventArgs e)
        {
            // The state column is recognised by its header starting with 'R' ("Review State"),
            // whereas column 0's header "Object" does not.
            if (e.Column.HeaderText[0] == 'R') // This is the Review state column.
                if (e.Item is ReviewItem item)
                {
                    e.BackgroundColor = item.StateBackColour;
                    e.ForegroundColor = item.StateForeColour;
                }
        }

        void ObjectBrowserDoubleClickHandler(object sender, MouseEventArgs e)
        {
            if (e.Buttons != MouseButtons.Primary) return;
            if (sender is TreeGridView tree)
            {
                var cell = tree.GetCellAt(e.Location);
                if (cell == null) return;
                if ((cell.Item is ReviewItem item) == false) return;
                switch (cell.ColumnIndex)
                {
                    // Each double-click opens a separate window that is not tracked in _preview
                    // and does not follow the selection.
                    case 0: // Object Proxy name type and details
                        var proxy = item.Proxy;
                        if (proxy is null) break;
                        // Create a window with a preview grid of the inert object.
                        var window = new ObjectPreviewForm
                        {
                            Owner = this,
                            Topmost = true,
                            Title = "Inert Preview",
                            Proxy = proxy,
                            Width = 400,
                        };
                        window.Show();
                        break;
                    case 1: // Review State label
                        // The row objects do not change, so the tree is repainted to show the new
                        // state. StateChanged is static, so listeners hear of changes from any
                        // browser.
                        item.ToggleState();
                        tree.Invalidate();
                        StateChanged?.Invoke(this, EventArgs.Empty);
                        break;
                }
            }
        }

        void ObjectBrowserMouseMoveHandler(object sender, MouseEventArgs e)
        {
            // A drag starts only while the primary button is held over column 0 of the selected
            // row, and only if that row has a proxy.
            if (e.Buttons != MouseButtons.Primary) return;
            if (sender is TreeGridView tree)
            {
                var item = tree.SelectedItem;
                if ((item is ReviewItem browse) == false) return;
                // Ignore cell subvariance through folding and collapsing.
                var cell = tree.GetCellAt(e.Location);
                if (cell.Item != item) return; // Makes sense but not in all views.
                if (cell.ColumnIndex != 0) return;
                var proxy = browse.Proxy;
                if (proxy is null) return;
                // Additional drag information delivery.
                var dragData = new DataObject
                {
                    Text = proxy.Id.ToString(),
                };
                // The drag payload is only the proxy Id as text.
                tree.DoDragDrop(dragData, DragEffects.Copy);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Resolved on first use. A failed lookup is cached as an empty string, so the folder
        /// search is not repeated.
        /// </summary>
        internal static string StateFile =>
            _reviewStateFile ?? (_reviewStateFile = ResolveReviewStateFile() ?? string.Empty);
        static string _reviewStateFile;

        /// <summary>
        /// Walks up from the plugin folder to the nearest ancestor named "grasshopper" (in any
        /// case), then looks for the documentation folder directly beneath it and builds a per-user
        /// file path there. Returns null if there is no such ancestor or folder, or if any file
        /// system call throws.
        /// </summary>
        static string ResolveReviewStateFile()
        {
            var folder = new DirectoryInfo(Folders.PluginFolder);
            try
            {
                do
                {
                    if (!folder.Exists)
                        return null;
                    if (string.Equals(folder.Name, "grasshopper", System.StringComparison.InvariantCultureIgnoreCase))
                        break;
                    folder = folder.Parent;
                }
                while (folder != null && folder.Exists);
                if (folder == null || !folder.Exists)
                    return null;
                foreach (var check in folder.EnumerateDirectories())
                    if (string.Equals(check.Name, "Grasshopper2DocumentationUnfinished", System.StringComparison.InvariantCultureIgnoreCase))
                    {
                        // Spaces are removed from the license user name, so "A B" gives
                        // "ReviewState AB.txt"; without a name, "LocalUser" is used.
                        var user = RhinoApp.LicenseUserName ?? "LocalUser";
                        user = user.Replace(" ", string.Empty);
                        return check.FullName
                            + Path.DirectorySeparatorChar
                            + "ReviewState " + user + ".txt";
                    }
                return null;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Event taking place any time the state of any item in the known set is changed.
        /// </summary>
        public static event EventHandler<EventArgs> StateChanged;
        /// <summary>
        /// Reads only the cache, so every id resolves to Unchecked until some proxy row has loaded
        /// the file.
        /// </summary>
        public static ReviewState ResolveState(System.Guid id)
            => _states.TryGetValue(id, out var state) ? state : ReviewState.Unchecked;
        /// <summary>
        /// Searches only the rows currently in the tree, so a proxy hidden by the filters gives an
        /// empty string.
        /// </summary>
        public string ResolveIndex(System.Guid id)
        {
            IDataStore<ReviewItem> store = _store;
            for (var index = 0; index < store.Count; index++)
                if (ResolveIndex(store[index], id, out string found))
                    return found;
            return string.Empty;
        }
        /// <summary>
        /// Searches depth-first and returns the first row whose proxy Id matches, giving its dotted
        /// Index, such as "1.2.3".
        /// </summary>
        bool ResolveIndex(ReviewItem item, System.Guid id, out string index)
        {
            if (item.Proxy != null && item.Proxy.Id == id)
            {
                index = item.Index;
                return true;
            }
            foreach (var child in item.Children)
                if (child is ReviewItem child2)
                    if (ResolveIndex(child2, id, out index))
                        return true;
            index = string.Empty;
            return false;
        }

        /// <summary>
        /// Each file line holds "state:guid", so a line of "2:" followed by a Guid maps that Guid
        /// to InProgress. Lines that do not split into exactly two parts, or whose parts fail to
        /// parse, are skipped.
        /// </summary>
        static ReviewState LoadReviewState(System.Guid id)
        {
            var file = StateFile;
            if (!File.Exists(file))
                return ReviewState.Unchecked;
            var lines = File.ReadAllLines(file);
            if (lines.IsNullOrEmpty())
                return ReviewState.Unchecked;
            lock (_states)
            {
                // Parsing happens only while the cache is empty. If Dictionary.Add throws, for
                // example on a Guid listed twice, parsing stops and the entries read before it
                // stay loaded.
                if (_states.Count == 0)
                {
                    // Setup all states.
                    try
                    {
                        foreach (var line in lines)
                            if (!string.IsNullOrWhiteSpace(line))
                            {
                                var splits = line.Split(':');
                                if (splits.Length == 2
                                    && Maths.Parse(splits[0].Trim(), out int idState)
                                    && System.Guid.TryParse(splits[1].Trim(), out System.Guid guid))
                                    _states.Add(guid, (ReviewState)idState);
                            }
                    }
                    catch { }
                }
                return _states.TryGetValue(id, out var state) ? state : ReviewState.Unchecked;
            }
        }

        static void SaveReviewState(System.Guid id, ReviewState state)
        {
            lock (_states)
            {
                if (_states.ContainsKey(id))
                {
                    // Saving the state that is already held returns early, without writing the
                    // file.
                    if (_states[id] == state) return;
                    _states.Remove(id);
                }
                // A missing key already reads as Unchecked, so that state is saved by removing the
                // entry, and the file lists only other states.
                if (state != ReviewState.Unchecked)
                    _states.Add(id, state);
                // The whole file is rewritten from the cache. Write failures are swallowed, so the
                // in-memory state still changes.
                var lines = new List<string>();
                foreach (var pair in _states)
                    lines.Add($"{(int)pair.Value}:{pair.Key}");
                try
                {
                    File.WriteAllLines(StateFile, lines);
                }
                catch { }
            }
        }
        /// <summary>
        /// Returns false for None and any unknown value, giving an empty name and transparent
        /// colours; this leaves the state cell of grouping rows blank.
        /// </summary>
        public static bool StateStyling(ReviewState state, out string name,
            out Color fore, out Color back)
        {
            switch (state)
            {
                case ReviewState.Unchecked:
                    name = "Needs Checking";
                    fore = Colors.White;
                    back = OpenColor.Red9;
                    break;
                case ReviewState.InProgress:
                    name = "In Progress";
                    fore = OpenColor.YellowX;
                    back = OpenColor.Yellow2;
                    break;
                case ReviewState.Review:
                    name = "Review";
                    fore = OpenColor.Blue9;
                    back = OpenColor.Blue1;
                    break;
                case ReviewState.Finished:
                    name = "Finished";
                    fore = OpenColor.Green9;
                    back = OpenColor.Green1;
                    break;
                case ReviewState.None:
                default:
                    name = string.Empty;
                    fore = Colors.Transparent;
                    back = Colors.Transparent;
                    return false;
            }
            return true;
        }

        /// <summary>
        /// One row of the tree. Chapter and section rows have no proxy and the state None, while
        /// proxy rows carry their proxy and the state loaded for its Id.
        /// </summary>
        sealed class ReviewItem : TreeGridItem
        {
            /// <summary>
            /// Uses the first non-empty name. A chapter row passes (title, null) and a section row
            /// passes (null, name), so the index [1,2] with a section called "Vector" gives "(1.2)
            /// Vector". If every name is empty, the label ends in "????".
            /// </summary>
            static string Label(int[] index, params string[] names)
            {
                foreach (var name in names)
                    if (!string.IsNullOrEmpty(name))
                        return $"({string.Join(".", index)})    {name}";
                return $"({string.Join(".", index)})    ????";
            }
            public ReviewItem(int[] index, string chapter, string section)
                :base(Label(index, chapter, section), null)
            {
                State = ReviewState.None;
                Proxy = null;
                Index = string.Join(".", index);
            }
            public ReviewItem(int[] index, ObjectProxy proxy)
                : base(Label(index, proxy.Nomen.Name), string.Empty)
            {
                State = LoadReviewState(proxy.Id);
                Proxy = proxy ?? throw new System.ArgumentNullException(nameof(proxy));
                Index = string.Join(".", index);
            }
            /// <summary>
            /// The index path joined with dots, such as "1.2.3"; ResolveIndex returns this value.
            /// </summary>
            public string Index { get; private set; }
            public ObjectProxy Proxy { get; }
            public ReviewState State { get; private set; }
            public string StateName
            {
                get
                {
                    ObjectBrowserForm.StateStyling(State, out string name, out Color fore, out Color back);
                    return name;
                }
            }
            /// <summary>
            /// StateStyling runs again on every read, so the colours always follow the current
            /// State.
            /// </summary>
            public Color StateBackColour
            {
                get
                {
                    ObjectBrowserForm.StateStyling(State, out string name, out Color fore, out Color back);
                    return back;
                }
            }
            public Color StateForeColour
            {
                get
                {
                    ObjectBrowserForm.StateStyling(State, out string name, out Color fore, out Color back);
                    return fore;
                }
            }
            public void ToggleState()
            {
                // The cycle runs Unchecked, InProgress, Review, Finished, then back to Unchecked;
                // None stays as it is.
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
                        break;
                    case ReviewState.Finished:
                    default:
                        State = ReviewState.Unchecked;
                        break;
                }
                // Proxy is null on grouping items, so nothing is saved for them. The only
                // caller reaches it through the state column of any row.
                if (Proxy != null)
                    ObjectBrowserForm.SaveReviewState(Proxy.Id, State);
            }
            /// <summary>
            /// True for a group row with a proxy among its children or grandchildren, so a chapter
            /// row looks through the current children of its sections. Proxy rows return false. The
            /// result reflects the filtering from the last Update.
            /// </summary>
            public bool ContainsProxies
            {
                get
                {
                    if (Proxy != null) return false;
                    foreach (ReviewItem item in Children)
                    {
                        if (item.Proxy != null)
                            return true;
                        foreach (var sub in item.Children)
                            if (((ReviewItem)sub).Proxy != null)
                                return true;
                    }
                    return false;
                }
            }
        }
    }
}
