/*
 * Shows search results as a tree that has one node per script and one child node per match. It
 * also turns the search and replace boxes into SearchTrayCriteria, which it raises through
 * SearchCriteriaChanged. Editor updates arrive through IStatedControl.UpdateState: the idle and
 * initializing states clear the boxes and the tree, text or active-script changes rerun the search
 * when a term exists, and criteria changes refill the boxes and the stored options. Each refresh
 * cancels the previous token, waits 250 ms, and then rebuilds one script node or all of them,
 * keeping the selected match by index where possible. The SelectNext overloads step through
 * matches and wrap around to the first.
 */
using RhinoCodeEditor.Attributes;
using RhinoCodeEditor.Components;
using RhinoCodeEditor.UI;

using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Text;

using Eto.Drawing;
using Eto.Forms;
using Rhino.UI;

namespace RhinoCodeEditor.Editor.Panels.Browsers;

/// <summary>
/// The search tray for the browser panel. Displays search results in a tree view.
/// </summary>
sealed class SearchTray : BaseBrowserPanelWithTree, IStatedControl
{
    /// <summary>
    /// Tree node for one script. It stores the code's Id so that later refreshes can find and reuse
    /// it instead of adding a duplicate.
    /// </summary>
    public class SearchScriptItem : BrowserTreeItem
    {
        public Guid Id { get; }

        public SearchScriptItem(Rhino.Runtime.Code.ICode code)
        {
            if (ThemeRegistry.ActiveTheme.TryGetIcon(
                code.LanguageSpec, out Icon? cicon, IconStyle.Default, IconSize.Compact)
            ) Image = cicon;

            Id = code.Id;
            Title = code.Title;

            Expanded = true;

            // The row shows the language icon and the title. The icon stays unset when the theme
            // has none for the script's language.
            Values = [Image, Title];
        }
    }

    public class SearchMatchItem : BrowserTreeItem
    {
        public TextSearchMatch Match { get; }
        public CodeReference Reference { get; }

        /// <summary>
        /// Leaf node for one match. Reference pairs the script's Uri with the match position, and
        /// SelectNext(Guid, TextPosition) orders matches by that position.
        /// </summary>
        public SearchMatchItem(Rhino.Runtime.Code.Code code, TextSearchMatch match)
        {
            Match = match;
            Reference = new CodeReference(code.Uri, match.Position);

            Values = [Image, $"{match.Position} {match.Text.Trim()}"];
        }
    }

    /// <summary>
    /// Token source of the latest requested refresh. Each TriggerRefresh replaces it, so only the
    /// newest refresh continues after its delay.
    /// </summary>
    private CancellationTokenSource? _refreshToken;

    /// <summary>
    /// Gets the selected search match item in the tray.
    /// </summary>
    public SearchMatchItem? SelectedItem => m_treeControl.SelectedItem as SearchMatchItem;

    public event SearchTrayTermChangedHandler SearchCriteriaChanged;

    readonly SearchBox _searchBox;

    readonly ControlBoard _searchTextTray;
    readonly ControlBoard _replaceTextTray;

    readonly FlatTextBox_Padded _replaceBox;

    readonly BrowserTreeItem _root;
    /// <summary>
    /// Guards the cancel-and-replace of _refreshToken in TriggerRefresh.
    /// </summary>
    readonly object _refreshLock;

    /// <summary>
    /// Criteria options without search or replace text. TryGetCriteria combines them with the
    /// current text of the boxes.
    /// </summary>
    SearchTrayCriteria _criteriaOptions; // assumed to have no terms

    StateScope IStatedControl.StateScope { get; }

    void IStatedControl.UpdateState(RCE rce)
    {
        var state = rce.ActiveState;
        var view = state.CurrentChange;

        // The enabled state of the boxes is updated on every state change, before the content is
        // handled.
        SetInputBoxStates(rce);

        switch (state.CurrentState)
        {
            case EditorState.Initializing:
            case EditorState.Idling:
                SetInputBoxContents(SearchTrayCriteria.None);
                ClearContents();
                break;

            default:
                // A change of the active script refreshes every script (Guid.Empty), while a text
                // edit refreshes only the edited script by its id. The return skips the criteria
                // branch below for this update.
                if (view.ActiveCodeChanged || view.Code.TextChanged)
                {
                    if (state.ActiveSearchCriteria.HasSearchTerm)
                    {
                        _ = TriggerRefresh(rce,
                            view.ActiveCodeChanged
                            ? Guid.Empty
                            : view.Code.Id
                        );
                        return;
                    }
                }
                // New criteria are copied into the stored options and the boxes. The tree is
                // rebuilt only when the code view reports SearchReset.
                if (view.SearchCriteriaChanged)
                {
                    var criteria = state.ActiveSearchCriteria;

                    SetCriteriaOptions(criteria);
                    SetInputBoxContents(criteria);

                    if (view.Code.SearchReset)
                        _ = TriggerRefresh(rce, Guid.Empty);
                }
                break;
        }
    }

    public override void UpdateStyle(RCE rce)
    {
        base.UpdateStyle(rce);
        _searchBox.UpdateTheme();
        _searchTextTray.UpdateTheme();
        _replaceTextTray.UpdateTheme();
        MatchTrayColors();
    }

    protected override void OnShown(EventArgs e)
    {
        base.OnShown(e);
        MatchTrayColors();
    }

    /// <summary>
    /// Both right trays take their background from the search box's enabled state alone, so they
    /// match the active or inactive entry-field color.
    /// </summary>
    private void MatchTrayColors()
    {
        var enabled = _searchBox.Enabled;
        var theme = UI.ThemeRegistry.ActiveTheme;

        _searchTextTray.RightTray.BackgroundColor = enabled
            ? theme.ActiveEntryFieldColor
            : theme.EntryFieldColor;
        _replaceTextTray.RightTray.BackgroundColor = enabled
            ? theme.ActiveEntryFieldColor
            : theme.EntryFieldColor;
    }

    protected override void ClearContents()
    {
        _root.Children.Clear();
        m_treeControl.ReloadData();
    }

    /// <summary>
    /// The lock makes the cancel-and-replace of the token atomic. The earlier refresh sees its
    /// token cancelled after its delay and returns without touching the tree.
    /// </summary>
    private Task TriggerRefresh(RCE rce, Guid id)
    {
        lock (_refreshLock)
        {
            if (_refreshToken != null
                && !_refreshToken.IsCancellationRequested)
            {
                _refreshToken.Cancel();
                _refreshToken.Dispose();
            }
            _refreshToken = new CancellationTokenSource();
        }

        return RefreshAsync(rce, id, _refreshToken.Token);
    }

    /// <summary>
    /// The delay ignores the token, so every call waits the full 250 ms before the check removes
    /// refreshes that were replaced. For example, if three characters are typed 100 ms apart, three
    /// refreshes start; the first two are cancelled when the next one begins, and only the last one
    /// rebuilds the tree.
    /// </summary>
    private async Task RefreshAsync(
        RCE rce, Guid id, CancellationToken token
    )
    {
        BeginRefresh();

        // wait for the user to stop typing... per-character waiting
        await Task.Delay(250, CancellationToken.None);

        EndRefresh();

        if (token.IsCancellationRequested)
            return;

        // Guid.Empty selects the full rebuild, and any other id rebuilds only that script's node.
        if (id != Guid.Empty)
            Refresh(rce, id);
        else Refresh(rce);
    }

    /// <summary>
    /// Full rebuild. The tree is disabled while its items change, and criteria equal to None simply
    /// empty the tree.
    /// </summary>
    private void Refresh(RCE rce)
    {
        m_treeControl.Enabled = false;
        var state = rce.ActiveState;

        if (state.ActiveSearchCriteria == SearchTrayCriteria.None)
        {
            ClearContents();
            return;
        }

        var activeCode = rce.GetModel().Codes.Current;

        if (activeCode is null)
            return;

        // In active-script-only mode, nodes of every other script are removed first, and then only
        // the active script is searched again.
        if (state.ActiveSearchCriteria.IsActiveScriptOnly)
        {
            SearchMatchItem? selected;
            var activeCodeItems = _root.Children
                .OfType<SearchScriptItem>()
                .Where(si => si.Id != activeCode.Code.Id)
                .ToArray();

            foreach (var activeCodeItem in activeCodeItems)
                _ = _root.Children.Remove(activeCodeItem);

            _ = RefreshKeepSelect(state, activeCode.Code, out selected);
            ReloadReselect(selected);
        }
        else
        {
            // When several scripts are rebuilt, the selection that is kept comes from the last
            // script that reports a retained selection.
            SearchMatchItem? selected = null;

            foreach (var program in rce.GetModel().Codes)
            {
                if (RefreshKeepSelect(state, program.Code, out var current))
                    selected = current;
            }

            ReloadReselect(selected);
        }

        m_treeControl.Enabled = true;
    }

    private void Refresh(RCE rce, Guid id)
    {
        m_treeControl.Enabled = false;
        var state = rce.ActiveState;

        if (rce.GetModel().Codes.TryFind(id, out var code))
        {
            RefreshKeepSelect(state, code, out var selected);
            ReloadReselect(selected);
        }

        m_treeControl.Enabled = true;
    }

    /// <summary>
    /// Rebuilds the children of the code's node from code.Text.Search, adding the node when it is
    /// missing and removing it when no matches remain. It returns true only if a match under this
    /// script was selected before and matches still exist. In that case selected is the match at
    /// the same index, or the first match if the list became shorter: for example, selected index 4
    /// with 3 remaining matches becomes index 0.
    /// </summary>
    private bool RefreshKeepSelect(
        IState state, Rhino.Runtime.Code.Code code,
        out SearchMatchItem? selected
    )
    {
        selected = null;
        var replaceSelected = -1;

        SearchScriptItem? pitem;
        var criteria = state.ActiveSearchCriteria;
        var exists = _root.Children
            .OfType<SearchScriptItem>()
            .FirstOrDefault(i => i.Id == code.Id);

        if (exists is not null)
        {
            pitem = exists;

            // IndexOf gives -1 when the selected match belongs to another script, so only the
            // script that owns the selection keeps it.
            if (m_treeControl.SelectedItem is SearchMatchItem smi)
                replaceSelected = exists.Children.IndexOf(smi);

            pitem.Children.Clear();
        }
        else
        {
            pitem = new SearchScriptItem(code) { Expanded = true, };
            _root.Children.Add(pitem);
        }

        foreach (var match in code.Text.Search(criteria))
        {
            pitem.Children.Add(new SearchMatchItem(code, match));
        }

        if (pitem.Children.Any())
        {
            if (replaceSelected >= 0)
            {
                replaceSelected = replaceSelected >= pitem.Children.Count
                    ? 0
                    : replaceSelected;
                selected = pitem.Children.ElementAt(replaceSelected) as SearchMatchItem;

                return true;
            }
        }
        else
        {
            _ = _root.Children.Remove(pitem);
        }

        return false;
    }

    /// <summary>
    /// Reloads the tree and then restores the selection with SelectionChanged detached, so the
    /// programmatic reselection does not run OnTreeSelectionChanged.
    /// </summary>
    private void ReloadReselect(SearchMatchItem? selected)
    {
        m_treeControl.ReloadData();

        if (selected is null)
            return;

        if (m_treeControl.SelectedItem == selected)
            return;

        m_treeControl.SelectionChanged -= OnTreeSelectionChanged;
        m_treeControl.SelectedItem = selected;
        m_treeControl.SelectionChanged += OnTreeSelectionChanged;
    }

    public override void Focus()
    {
        if (HasContent)
            m_treeControl.Focus();
        else FocusSearchBox();
    }

    public void FocusSearchBox()
    {
        _searchBox.Focus();
    }

    public void ShowError()
    {
        _searchBox.ShowError(true);
    }

    /// <summary>
    /// Whether a script node or one of its matches is selected, the step stays within that script.
    /// With no usable selection, it starts at the first script node.
    /// </summary>
    public void SelectNext()
    {
        if (m_treeControl.SelectedItem is SearchScriptItem sitem)
        {
            SelectNext(sitem);
            return;
        }

        if (m_treeControl.SelectedItem is SearchMatchItem mitem
             && mitem.Parent is SearchScriptItem ps)
        {
            SelectNext(ps);
            return;
        }

        var first = _root.Children.OfType<SearchScriptItem>().FirstOrDefault();

        if(first is not null)
            SelectNext(first);
    }

    public void SelectNext(Guid id)
    {
        var first = _root.Children.OfType<SearchScriptItem>().FirstOrDefault(s => s.Id == id);

        if (first is not null)
            SelectNext(first);
    }

    /// <summary>
    /// Matches are ordered by position, and the first one strictly after the given position is
    /// chosen. If no match comes after it, the selection wraps to the first match of the script.
    /// </summary>
    public void SelectNext(Guid id, TextPosition position)
    {
        var first = _root.Children.OfType<SearchScriptItem>().FirstOrDefault(s => s.Id == id);

        if (first is not null)
        {
            var next = first.Children
                .OfType<SearchMatchItem>()
                .OrderBy(m => m.Reference.Position);

            var match = next.FirstOrDefault(mi => mi.Reference.Position > position);

            if (match is not null)
            {
                m_treeControl.SelectedItem = match;
                return;
            }

            match = next.FirstOrDefault();

            if (match is not null)
               m_treeControl.SelectedItem = match;
        }
    }

    /// <summary>
    /// Moves to the index after the selected match and wraps to 0 at the end. A selection outside
    /// this script gives IndexOf -1 and therefore index 0, and a script-node selection also starts
    /// at 0. For example, with 3 matches and index 2 selected, the index becomes 3, which wraps to
    /// 0.
    /// </summary>
    private void SelectNext(SearchScriptItem sitem)
    {
        var selected = 0;

        if (m_treeControl.SelectedItem is SearchMatchItem mitem)
            selected = sitem.Children.IndexOf(mitem) + 1;

        selected = selected >= sitem.Children.Count ? 0 : selected;

        if (sitem.Children.ElementAtOrDefault(selected)
            is SearchMatchItem mi
        ) m_treeControl.SelectedItem = mi;
    }

    /// <summary>
    /// Both boxes are disabled in the initializing, idle, restoring, playing, playing-forever and
    /// profiling states. Editing enables both boxes, and debugging allows search but not replace.
    /// Any other state leaves the enabled flags as they were.
    /// </summary>
    private void SetInputBoxStates(RCE rce)
    {
        switch (rce.ActiveState.CurrentState)
        {
            case EditorState.Initializing:
            case EditorState.Idling:
            case EditorState.RestoringCode:
            case EditorState.PlayingCode:
            case EditorState.PlayingForeverCode:
            case EditorState.ProfilingCode:
                _searchBox.Enabled = false;
                _replaceBox.Enabled = false;
                break;

            case EditorState.EditingCode:
                _searchBox.Enabled = true;
                _replaceBox.Enabled = true;
                break;

            case EditorState.DebuggingCode:
                _searchBox.Enabled = true;
                _replaceBox.Enabled = false;
                break;
        }

        MatchTrayColors();
    }

    /// <summary>
    /// Handlers are detached around the assignments, so filling the boxes from editor state does
    /// not call OnSearchCriteriaChanged and raise SearchCriteriaChanged again. The error display is
    /// also cleared.
    /// </summary>
    private void SetInputBoxContents(SearchTrayCriteria criteria)
    {
        _searchBox.TextChanged -= OnSearchCriteriaChanged;
        _replaceBox.TextChanged -= OnSearchCriteriaChanged;

        _searchBox.AllowTextChanged = false;
        _searchBox.ShowError(false);
        _searchBox.Text = criteria.SearchTerm;
        _searchBox.AllowTextChanged = true;

        _replaceBox.Text = criteria.ReplaceTerm;

        _replaceBox.TextChanged += OnSearchCriteriaChanged;
        _searchBox.TextChanged += OnSearchCriteriaChanged;
    }

    /// <summary>
    /// The stored options change only when the derivation succeeds; otherwise the previous options
    /// are kept.
    /// </summary>
    private void SetCriteriaOptions(SearchTrayCriteria criteria)
    {
        if (criteria.TryWithNoSearchReplace(out SearchTrayCriteria noSearchReplace))
            _criteriaOptions = noSearchReplace;
    }

    /// <summary>
    /// Runs on TextChangedNoDelay and only switches the error display on or off, based on whether
    /// the current text forms valid criteria.
    /// </summary>
    private void OnSearchTermChangedVerify(object? sender, EventArgs e)
    {
        _searchBox.ShowError(!TryGetCriteria(out var _));
    }

    /// <summary>
    /// The event is raised only for text that forms valid criteria; invalid input raises nothing.
    /// </summary>
    private void OnSearchCriteriaChanged(object? sender, EventArgs e)
    {
        if (TryGetCriteria(out SearchTrayCriteria criteria))
            SearchCriteriaChanged?.Invoke(criteria);
    }

    private bool TryGetCriteria(out SearchTrayCriteria criteria)
    {
        return _criteriaOptions.TryWithSearchReplace(
            _searchBox.Text,
            _replaceBox.Text,
            out criteria
        );
    }

    /// <summary>
    /// The key is handled only when the tree has content, and it moves the selection to the next
    /// match.
    /// </summary>
    private void OnTreeControlKeyDown(object? sender, KeyEventArgs e)
    {
        if (e.Key == (Keys)65 && HasContent)
        {
            e.Handled = true;
            SelectNext();
        }
    }

    /// <summary>
    /// Detaches the handlers attached to the tree and the boxes, then cancels and disposes any
    /// pending refresh token.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            m_treeControl.KeyDown -= OnTreeControlKeyDown;

            _searchBox.TextChangedNoDelay -= OnSearchTermChangedVerify;
            _searchBox.TextChanged -= OnSearchCriteriaChanged;
            _replaceBox.TextChanged -= OnSearchCriteriaChanged;

            _refreshToken?.Cancel();
            _refreshToken?.Dispose();
        }

        base.Dispose(disposing);
    }
}
