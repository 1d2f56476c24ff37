/*
 * Runs text searches over a list of code documents, or over one preview document, and keeps the
 * results as a two-level tree: one codes item per document, each holding its match items. Setters
 * for the search term, replace term and toggles build new criteria through the TryWith methods,
 * then start a search through Refresh or RefreshLater with a fresh token from m_searchTokens. Each
 * search step checks that token before it publishes into m_items. Refresh chooses the preview, the
 * current code or all codes, and AppendMatch builds each match with surrounding line text. Text
 * edits in a watched document schedule a delayed search, while the replace methods detach that
 * handler around their own edit and refresh directly. Selection changes on any item go through a
 * 50 ms debouncer to OnSelectedChanged.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Editor.UI;
using Rhino.Runtime.Code.Extensions;
using Rhino.Runtime.Code.Serialization;
using Rhino.Runtime.Code.Text;

namespace Rhino.Runtime.Code.Editor.Aspects
{
    /// <summary>
    /// The recursive constraints let the nested item classes and the collection work with the
    /// concrete subclass item types, while the ISearchAspect members expose the same objects
    /// through interfaces.
    /// </summary>
    public abstract class SearchAspect<TCodesItem, TMatchItem> : AspectWithPrefs, ISearchAspect
        where TCodesItem : SearchAspect<TCodesItem, TMatchItem>.SearchCodesItem
        where TMatchItem : SearchAspect<TCodesItem, TMatchItem>.SearchMatchItem
    {
        /// <summary>
        /// One result node per searched document. It starts expanded but not expandable, and
        /// becomes expandable once AddMatchItem gives it a match.
        /// </summary>
        public class SearchCodesItem : Expandable, ISearchCodesItem
        {
            /// <summary>
            /// Back-reference used to report selection changes to the owning aspect's debouncer.
            /// </summary>
            protected readonly SearchAspect<TCodesItem, TMatchItem> m_search;

            protected bool m_isSelected;

            public ICode Code { get; }

            public bool IsSelected
            {
                get => m_isSelected;
                set
                {
                    // Only a real change raises the notification and pings the aspect, so
                    // assigning the current value again costs nothing.
                    if (m_isSelected != value)
                    {
                        m_isSelected = value;
                        OnPropertyChanged(nameof(IsSelected));
                        m_search.ItemSelectedChanged();
                    }
                }
            }

            /// <summary>
            /// The explicit interface member exposes the same list as ISearchMatchItem.
            /// </summary>
            IEnumerable<ISearchMatchItem> ISearchCodesItem.Matches => m_matches;
            public IEnumerable<TMatchItem> Matches => m_matches;

            protected readonly List<TMatchItem> m_matches = new List<TMatchItem>();

            public SearchCodesItem(SearchAspect<TCodesItem, TMatchItem> search, ICode code)
            {
                m_search = search;

                m_isExpandable = false;
                m_isExpanded = true;
                Code = code;
            }

            /// <summary>
            /// Code is typed ICode, but only a concrete Code can be edited. For any other ICode,
            /// such as a preview, the replace methods below fall back to TextRange.Empty.
            /// </summary>
            public bool TryGetCode(out Code code)
            {
                code = null;

                if (Code is Code c)
                {
                    code = c;
                    return true;
                }

                return false;
            }

            bool ISearchCodesItem.TryGetReplaceNextMatch(TextPosition position, out ISearchMatchItem match)
            {
                match = null;

                if (TryGetReplaceNextMatch(position, out var tm))
                {
                    match = tm;
                    return true;
                }

                return false;
            }

            public bool TryGetReplaceNextMatch(TextPosition position, out TMatchItem match)
            {
                match = default;

                foreach (var mi in m_matches)
                {
                    if (mi.Match.Range.Contains(position) || mi.Match.Range.Start > position)
                    {
                        match = mi;
                        return true;
                    }
                }

                // Nothing at or after the position wraps around to the first match. An empty list
                // returns false with a default match.
                if (m_matches.Count > 0)
                {
                    match = m_matches[0];
                    return true;
                }

                return false;
            }

            bool ISearchCodesItem.TryGetNextMatch(TextPosition position, out ISearchMatchItem match)
            {
                match = null;

                if (TryGetNextMatch(position, out var tm))
                {
                    match = tm;
                    return true;
                }

                return false;
            }

            /// <summary>
            /// Unlike the replace variant, this needs a match that starts strictly after the
            /// position, so a match starting exactly at the caret is passed over. It wraps to the
            /// first match the same way.
            /// </summary>
            public bool TryGetNextMatch(TextPosition position, out TMatchItem match)
            {
                match = default;

                foreach (var mi in m_matches)
                {
                    if (mi.Match.Range.Start > position)
                    {
                        match = mi;
                        return true;
                    }
                }

                if (m_matches.Count > 0)
                {
                    match = m_matches[0];
                    return true;
                }

                return false;
            }

            bool ISearchCodesItem.TryGetPrevMatch(TextPosition position, out ISearchMatchItem match)
            {
                match = null;

                if (TryGetPrevMatch(position, out var tm))
                {
                    match = tm;
                    return true;
                }

                return false;
            }

            public bool TryGetPrevMatch(TextPosition position, out TMatchItem match)
            {
                match = default;

                foreach (var mi in m_matches.OrderByDescending(m => m.Match.Range.End))
                {
                    if (mi.Match.Range.End < position)
                    {
                        match = mi;
                        return true;
                    }
                }

                if (m_matches.Count > 0)
                {
                    match = m_matches[m_matches.Count - 1];
                    return true;
                }

                return false;
            }

            /// <summary>
            /// The matches are copied into an array before calling the aspect, whose refresh resets
            /// the item list and disposes this item, which clears m_matches.
            /// </summary>
            public async Task<TextRange> ReplaceMatches(CancellationToken token)
            {
                if (TryGetCode(out var code) && Matches.Any())
                {
                    var matches = Matches.Select(mi => mi.Match).ToArray();
                    return await m_search.ReplaceMatches(code, matches, token);
                }

                return TextRange.Empty;
            }

            /// <summary>
            /// The item only turns expandable here. Nothing in this class sets it back to false.
            /// </summary>
            public void AddMatchItem(TMatchItem item)
            {
                m_matches.Add(item);
                IsExpandable = m_matches.Count > 0;
            }

            /// <summary>
            /// Lazily yields the selected matches in list order.
            /// </summary>
            public IEnumerable<TMatchItem> GetSelectedMatches()
            {
                foreach (var mi in Matches.Where(i => i.IsSelected))
                {
                    yield return mi;
                }
            }

            /// <summary>
            /// Returns the position of the first selected match within Matches, or -1 when none is
            /// selected or the list is empty.
            /// </summary>
            public int GetFirstSelectedIndex()
            {
                var index = -1;
                var list = Matches.ToArray();

                for (int i = 0; i < list.Length; i++)
                {
                    if (list[i].IsSelected)
                    {
                        index = i;
                        break;
                    }
                }

                return index;
            }

            /// <summary>
            /// Only matches whose state differs are assigned. Each change still goes through the
            /// IsSelected setter and pings the aspect's debouncer.
            /// </summary>
            public void SelectMatchesRecursive(bool select)
            {
                foreach (var m in m_matches)
                {
                    if (m.IsSelected != select)
                    {
                        m.IsSelected = select;
                    }
                }
            }

            /// <summary>
            /// Disposes every child match, which drops each child's parent reference, and then
            /// empties the list.
            /// </summary>
            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    foreach (var m in m_matches)
                        ((Binder)m).Dispose();
                    m_matches.Clear();
                }
            }
        }

        /// <summary>
        /// A leaf node wrapping one SearchMatch. It keeps its parent codes item, which supplies the
        /// document when the match is replaced.
        /// </summary>
        public class SearchMatchItem : Expandable, ISearchMatchItem
        {
            protected readonly SearchAspect<TCodesItem, TMatchItem> m_search;

            protected TCodesItem m_parent;
            protected bool m_isSelected;

            public SearchMatch Match { get; }

            public bool IsSelected
            {
                get => m_isSelected;
                set
                {
                    if (m_isSelected != value)
                    {
                        m_isSelected = value;
                        OnPropertyChanged(nameof(IsSelected));
                        m_search.ItemSelectedChanged();
                    }
                }
            }

            /// <summary>
            /// The explicit interface member returns the same parent as ISearchCodesItem.
            /// </summary>
            ISearchCodesItem ISearchMatchItem.Parent => m_parent;
            public TCodesItem Parent
            {
                get => m_parent;
                protected set
                {
                    m_parent = value;
                    OnPropertyChanged(nameof(Parent));
                }
            }

            public SearchMatchItem(SearchAspect<TCodesItem, TMatchItem> search, SearchMatch match)
            {
                m_search = search;

                m_isExpandable = false;
                m_isExpanded = false;
                Match = match;
            }

            /// <summary>
            /// Replaces only when the parent is set and holds a concrete Code. Otherwise it returns
            /// TextRange.Empty without touching any text.
            /// </summary>
            public async Task<TextRange> ReplaceMatch(CancellationToken token)
            {
                if (Parent is TCodesItem pi && pi.TryGetCode(out var code))
                {
                    return await m_search.ReplaceMatch(code, Match, token);
                }

                return TextRange.Empty;
            }

            /// <summary>
            /// AppendMatch calls this right after adding the item to the parent's list, so the
            /// parent link is set in the same step.
            /// </summary>
            public void SetParent(TCodesItem item)
            {
                Parent = item;
            }

            /// <summary>
            /// Clearing Parent raises its change notification before the base dispose runs.
            /// </summary>
            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    Parent = null;
                }

                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// The top-level result list. Each entry is a codes item, and its matches hang below it.
        /// </summary>
        public class SearchItemsCollection : ListAspect<TCodesItem, ISearchCodesItem>
        {
            /// <summary>
            /// Checks only codes items. A selected match on its own does not make this true.
            /// </summary>
            public bool HasSelection => m_items.Any(i => i.IsSelected);

            /// <summary>
            /// A linear scan by Code.Id. If two items share an id, the first one wins.
            /// </summary>
            public bool TryFindItem(Guid id, out TCodesItem item)
            {
                item = null;

                foreach (var i in m_items)
                {
                    if (i.Code.Id.Equals(id))
                    {
                        item = i;
                        return true;
                    }
                }

                return false;
            }

            /// <summary>
            /// Maps the first selection to a codes item: a selected match resolves to its parent,
            /// and a selected codes item resolves to itself. A match without a parent gives false.
            /// </summary>
            public bool TryGetFirstSelected(out TCodesItem selected)
            {
                selected = null;

                if (TryGetFirstSelected(out ISearchItem si))
                {
                    if (si is TMatchItem mi && mi.Parent != null)
                    {
                        selected = mi.Parent;
                        return true;
                    }

                    if (si is TCodesItem ci)
                    {
                        selected = ci;
                        return true;
                    }
                }

                return false;
            }

            /// <summary>
            /// Succeeds only when the first selection found is a match. If a codes item earlier in
            /// the list is selected, this returns false even when a later match is selected.
            /// </summary>
            public bool TryGetFirstSelected(out TMatchItem selected)
            {
                selected = null;

                if (TryGetFirstSelected(out ISearchItem si))
                {
                    if (si is TMatchItem mi)
                    {
                        selected = mi;
                        return true;
                    }
                }

                return false;
            }

            /// <summary>
            /// Does nothing when the item is not in the list.
            /// </summary>
            public void Move(TCodesItem item, int index)
            {
                var cur = m_items.IndexOf(item);
                if (cur >= 0)
                {
                    m_items.Move(cur, index);
                }
            }

            /// <summary>
            /// Clears selection at both levels. Each change still passes through the IsSelected
            /// setters.
            /// </summary>
            public void UnSelect()
            {
                foreach (var item in m_items)
                {
                    if (item.IsSelected)
                    {
                        item.IsSelected = false;
                    }

                    item.SelectMatchesRecursive(false);
                }
            }

            /// <summary>
            /// Every Reset overload disposes the current items before replacing the contents, so
            /// old items drop their matches and parent links.
            /// </summary>
            public void Reset()
            {
                foreach (var item in m_items)
                    ((Binder)item).Dispose();
                m_items.RemoveAny();
            }

            public void Reset(TCodesItem item)
            {
                foreach (var x in m_items)
                    ((Binder)x).Dispose();
                m_items.ReplaceAny(item);
            }

            public void Reset(IEnumerable<TCodesItem> items)
            {
                foreach (var item in m_items)
                    ((Binder)item).Dispose();
                m_items.ReplaceAny(items);
            }

            /// <summary>
            /// Precedence: codes items are walked in list order, and within each one the item
            /// itself is checked before its matches.
            /// </summary>
            protected bool TryGetFirstSelected(out ISearchItem selected)
            {
                selected = null;

                foreach (var ci in m_items)
                {
                    if (ci.IsSelected)
                    {
                        selected = ci;
                        return true;
                    }

                    var mi = ci.GetSelectedMatches().FirstOrDefault();
                    if (mi != null)
                    {
                        selected = mi;
                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Identifies this aspect's progress message, so IsSearching pops exactly the message it
        /// pushed.
        /// </summary>
        protected readonly Guid m_msgId = Guid.NewGuid();
        /// <summary>
        /// Coalesces selection change notifications that arrive within 50 ms into one
        /// OnSelectedChanged call.
        /// </summary>
        protected readonly Rhino.Runtime.Code.Editor.UI.EventDebouncerByDelay m_selectdebouncer;
        /// <summary>
        /// Searches and history pushes draw their tokens from separate sources.
        /// </summary>
        protected readonly AutoTokenSource m_searchTokens = new AutoTokenSource();
        protected readonly AutoTokenSource m_historyTokens = new AutoTokenSource();
        protected readonly SearchItemsCollection m_items = new SearchItemsCollection();
        protected readonly SearchCriteriaHistory m_history = new SearchCriteriaHistory(20);

        protected string m_title = string.Empty;
        protected ICodesList m_codes;
        protected ICode m_preview;
        protected bool m_previewing;

        protected bool m_canSearch;
        protected bool m_canReplace;
        protected bool m_isSearching;
        protected IToggleCommand m_toggleMatchCmd;
        protected IToggleCommand m_toggleWholeCmd;
        protected IToggleCommand m_toggleRegexCmd;
        protected IToggleCommand m_toggleActiveOnlyCmd;
        protected ICommand<ISearchMatchItem> m_replaceNextCmd;
        protected ICommand<ISearchCodesItem> m_replaceAllCmd;
        protected ICommand m_findPrevMatchCmd;
        protected ICommand m_findNextMatchCmd;
        protected ICommand m_prevTermCmd;
        protected ICommand m_nextTermCmd;
        protected ICommand m_clearSearchCmd;

        /// <summary>
        /// Maximum number of characters of line text kept on each side of a match by TryGetContext.
        /// </summary>
        protected int m_contextMaxLength = 20;
        /// <summary>
        /// Wait applied by RefreshLater before searching. The history delay is passed to each
        /// delayed history push.
        /// </summary>
        protected int m_searchDelayMilliSeconds = 250;
        protected int m_historyDelayMilliSeconds = 500;
        protected SearchCriteria m_criteria = SearchCriteria.None;
        /// <summary>
        /// Result of the last term or toggle validation, surfaced as SearchTermStatus.
        /// </summary>
        protected Result m_termStatus = Result.Ok;
        protected bool m_isActiveCodeOnly = true;
        protected MessageStack m_messages = new MessageStack();

        public string Title
        {
            get => m_title;
            protected set
            {
                // A null title is stored as an empty string, so Title never returns null.
                var s = value ?? string.Empty;
                if (m_title != s)
                {
                    m_title = s;
                    OnPropertyChanged(nameof(Title));
                }
            }
        }

        public bool HasPreview => !(m_preview is null);

        /// <summary>
        /// Turning previewing on or off re-runs the search, because Refresh gives a previewed
        /// document precedence.
        /// </summary>
        public bool Previewing
        {
            get => m_previewing;
            set
            {
                if (m_previewing != value)
                {
                    m_previewing = value;
                    OnPropertyChanged(nameof(Previewing));
                    OnPreviewChanged();
                }
            }
        }

        /// <summary>
        /// Order matters: handlers are detached from the old list before handlers are attached to
        /// the new one. Then CanSearch and CanReplace are recomputed and an immediate refresh runs.
        /// Setting null detaches everything.
        /// </summary>
        public ICodesList Codes
        {
            get => m_codes;
            set
            {
                if (m_codes == value)
                    return;

                EndCodes(m_codes);
                m_codes = value;
                BeginCodes(m_codes);
                OnPropertyChanged(nameof(Codes));

                ResetCanSearchReplace();
                Refresh(m_searchTokens.NextToken());
            }
        }

        public ICode Preview
        {
            get => m_preview;
            set
            {
                // A new preview updates HasPreview and then re-runs the search with the CanSearch
                // and CanReplace flags recomputed.
                if (m_preview == value)
                    return;

                m_preview = value;
                OnPropertyChanged(nameof(Preview));
                OnPropertyChanged(nameof(HasPreview));
                OnPreviewChanged();
            }
        }

        /// <summary>
        /// Set only by SetCriteria. It is true whenever the criteria differ from
        /// SearchCriteria.None.
        /// </summary>
        public bool HasSearchCriteria { get; protected set; }

        /// <summary>
        /// Null is coalesced to None. The search is delayed through RefreshLater so fast typing
        /// does not search on every key, and the history push is delayed with its own token.
        /// </summary>
        public SearchCriteria Criteria
        {
            get => m_criteria;
            protected set
            {
                if (m_criteria != value)
                {
                    var c = value ?? SearchCriteria.None;
                    SetCriteria(c);
                    RefreshLater(m_searchTokens.NextToken());

                    m_history.PushAsync(c, m_historyDelayMilliSeconds,
                        m_historyTokens.NextToken());
                }
            }
        }

        /// <summary>
        /// Switching scope refreshes immediately, without the typing delay.
        /// </summary>
        public bool IsActiveCodeOnly
        {
            get => m_isActiveCodeOnly;
            set
            {
                if (m_isActiveCodeOnly != value)
                {
                    m_isActiveCodeOnly = value;
                    OnPropertyChanged(nameof(IsActiveCodeOnly));
                    Refresh(m_searchTokens.NextToken());
                }
            }
        }

        /// <summary>
        /// The toggles share one pattern. If the criteria reject the change, the old criteria stay,
        /// the getter still reports the old flag, and a failure status carrying the subclass
        /// message is stored. SearchTermStatus is raised either way.
        /// </summary>
        public bool IsWholeWord
        {
            get => m_criteria.IsWholeWord;
            set
            {
                if (m_criteria.IsWholeWord != value)
                {
                    if (m_criteria.TryWithWholeWord(value, out var criteria))
                    {
                        m_termStatus = Result.Ok;
                        SetCriteria(criteria);
                        OnPropertyChanged(nameof(IsWholeWord));
                        Refresh(m_searchTokens.NextToken());
                    }
                    else
                    {
                        m_termStatus = Result.Fail(GetIsWholeWordErrorMessage());
                    }

                    OnPropertyChanged(nameof(SearchTermStatus));
                }
            }
        }

        /// <summary>
        /// Same pattern as IsWholeWord: success searches at once, and failure keeps the old
        /// criteria and only updates the status.
        /// </summary>
        public bool IsCaseSensitive
        {
            get => m_criteria.IsCaseSensitive;
            set
            {
                if (m_criteria.IsCaseSensitive != value)
                {
                    if (m_criteria.TryWithCaseSensitive(value, out var criteria))
                    {
                        m_termStatus = Result.Ok;
                        SetCriteria(criteria);
                        OnPropertyChanged(nameof(IsCaseSensitive));
                        Refresh(m_searchTokens.NextToken());
                    }
                    else
                    {
                        m_termStatus = Result.Fail(GetIsCaseSensitiveErrorMessage());
                    }

                    OnPropertyChanged(nameof(SearchTermStatus));
                }
            }
        }

        /// <summary>
        /// Same pattern again. The regex check lives in TryWithRegex.
        /// </summary>
        public bool IsRegex
        {
            get => m_criteria.IsRegex;
            set
            {
                if (m_criteria.IsRegex != value)
                {
                    if (m_criteria.TryWithRegex(value, out var criteria))
                    {
                        m_termStatus = Result.Ok;
                        SetCriteria(criteria);
                        OnPropertyChanged(nameof(IsRegex));
                        Refresh(m_searchTokens.NextToken());
                    }
                    else
                    {
                        m_termStatus = Result.Fail(GetIsRegexErrorMessage());
                    }

                    OnPropertyChanged(nameof(SearchTermStatus));
                }
            }
        }

        public Result SearchTermStatus => m_termStatus;

        /// <summary>
        /// Skips only when the status is Ok and the term is unchanged. After a failed term,
        /// entering the same text again retries validation. Success goes through the Criteria
        /// setter, so it searches after a delay and is pushed to history.
        /// </summary>
        public string SearchTerm
        {
            get => m_criteria.SearchTerm;
            set
            {
                var s = value ?? string.Empty;

                if ((m_termStatus == Result.Ok) && (m_criteria.SearchTerm?.Equals(s) ?? false))
                {
                    return;
                }

                if (m_criteria.TryWithSearch(s, out var criteria))
                {
                    m_termStatus = Result.Ok;
                    Criteria = criteria;
                    OnPropertyChanged(nameof(SearchTerm));
                }
                else
                {
                    m_termStatus = Result.Fail(GetSearchTermErrorMessage());
                }

                OnPropertyChanged(nameof(SearchTermStatus));
            }
        }

        /// <summary>
        /// Has no failure status: a rejected replace term is ignored. An accepted one goes through
        /// the Criteria setter, which also schedules a search and a history push.
        /// </summary>
        public string ReplaceTerm
        {
            get => m_criteria.ReplaceTerm;
            set
            {
                var s = value ?? string.Empty;

                if (m_criteria.ReplaceTerm?.Equals(s) ?? false)
                {
                    return;
                }

                if (m_criteria.TryWithReplace(s, out var criteria))
                {
                    Criteria = criteria;
                    OnPropertyChanged(nameof(ReplaceTerm));
                }
            }
        }

        public bool CanSearch
        {
            get => m_canSearch;
            protected set
            {
                if (m_canSearch != value)
                {
                    m_canSearch = value;
                    OnPropertyChanged(nameof(CanSearch));
                    OnCanSearchChanged();
                }
            }
        }

        public bool CanReplace
        {
            get => m_canReplace;
            protected set
            {
                if (m_canReplace != value)
                {
                    m_canReplace = value;
                    OnPropertyChanged(nameof(CanReplace));
                    OnCanReplaceChanged();
                }
            }
        }

        public bool IsSearching
        {
            get => m_isSearching;
            protected set
            {
                if (m_isSearching != value)
                {
                    m_isSearching = value;

                    // Entering the searching state pushes a progress message tagged with m_msgId,
                    // and leaving it pops that message. The null checks tolerate a missing stack.
                    if (m_isSearching)
                    {
                        m_messages?.Push(new ProgressMessage(m_msgId, ProgressMessageKind.Searching));
                    }
                    else
                    {
                        m_messages?.Pop(m_msgId);
                    }

                    OnPropertyChanged(nameof(IsSearching));
                }
            }
        }

        public IListAspect<ISearchCodesItem> Items => m_items;

        public bool HasSelected => m_items.HasSelection;

        /// <summary>
        /// Null when nothing is selected at either level.
        /// </summary>
        public ISearchCodesItem SelectedCode
        {
            get
            {
                if (m_items.TryGetFirstSelected(out TCodesItem item))
                {
                    return item;
                }

                return null;
            }
        }

        public ISearchMatchItem SelectedMatch
        {
            get
            {
                if (m_items.TryGetFirstSelected(out TMatchItem item))
                {
                    return item;
                }

                return null;
            }
        }

        /// <summary>
        /// The command properties are plain holders. They notify only when a different instance is
        /// assigned.
        /// </summary>
        public IToggleCommand ToggleMatchCaseCommand
        {
            get => m_toggleMatchCmd;
            set
            {
                if (m_toggleMatchCmd == value)
                    return;
                m_toggleMatchCmd = value;
                OnPropertyChanged(nameof(ToggleMatchCaseCommand));
            }
        }

        public IToggleCommand ToggleWholeWordCommand
        {
            get => m_toggleWholeCmd;
            set
            {
                if (m_toggleWholeCmd == value)
                    return;
                m_toggleWholeCmd = value;
                OnPropertyChanged(nameof(ToggleWholeWordCommand));
            }
        }

        public IToggleCommand ToggleRegexCommand
        {
            get => m_toggleRegexCmd;
            set
            {
                if (m_toggleRegexCmd == value)
                    return;
                m_toggleRegexCmd = value;
                OnPropertyChanged(nameof(ToggleRegexCommand));
            }
        }

        public IToggleCommand ToggleActiveOnlyCommand
        {
            get => m_toggleActiveOnlyCmd;
            set
            {
                if (m_toggleActiveOnlyCmd == value)
                    return;
                m_toggleActiveOnlyCmd = value;
                OnPropertyChanged(nameof(ToggleActiveOnlyCommand));
            }
        }

        public ICommand<ISearchMatchItem> ReplaceNextCommand
        {
            get => m_replaceNextCmd;
            set
            {
                if (m_replaceNextCmd == value)
                    return;
                m_replaceNextCmd = value;
                OnPropertyChanged(nameof(ReplaceNextCommand));
            }
        }

        public ICommand<ISearchCodesItem> ReplaceAllCommand
        {
            get => m_replaceAllCmd;
            set
            {
                if (m_replaceAllCmd == value)
                    return;
                m_replaceAllCmd = value;
                OnPropertyChanged(nameof(ReplaceAllCommand));
            }
        }

        public ICommand FindPrevMatchCommand
        {
            get => m_findPrevMatchCmd;
            set
            {
                if (m_findPrevMatchCmd == value)
                    return;
                m_findPrevMatchCmd = value;
                OnPropertyChanged(nameof(FindPrevMatchCommand));
            }
        }

        public ICommand FindNextMatchCommand
        {
            get => m_findNextMatchCmd;
            set
            {
                if (m_findNextMatchCmd == value)
                    return;
                m_findNextMatchCmd = value;
                OnPropertyChanged(nameof(FindNextMatchCommand));
            }
        }

        public ICommand PrevTermCommand
        {
            get => m_prevTermCmd;
            set
            {
                if (m_prevTermCmd == value)
                    return;
                m_prevTermCmd = value;
                OnPropertyChanged(nameof(PrevTermCommand));
            }
        }

        public ICommand NextTermCommand
        {
            get => m_nextTermCmd;
            set
            {
                if (m_nextTermCmd == value)
                    return;
                m_nextTermCmd = value;
                OnPropertyChanged(nameof(NextTermCommand));
            }
        }

        public ICommand ClearSearchCommand
        {
            get => m_clearSearchCmd;
            set
            {
                if (m_clearSearchCmd == value)
                    return;
                m_clearSearchCmd = value;
                OnPropertyChanged(nameof(ClearSearchCommand));
            }
        }

        public MessageStack Messages
        {
            get => m_messages;
            set
            {
                if (m_messages == value)
                    return;

                // Null is replaced by a new stack, so the field stays non-null after any
                // assignment.
                m_messages = value ?? new MessageStack();
                OnPropertyChanged(nameof(Messages));
            }
        }

        /// <summary>
        /// The debouncer does not call OnSelectedChanged directly. It goes through the subclass's
        /// InvokeEvent.
        /// </summary>
        protected SearchAspect()
        {
            m_selectdebouncer = new EventDebouncerByDelay(
                 () => InvokeEvent(OnSelectedChanged), 50);
        }

        /// <summary>
        /// Refreshes right away with a new token, without the typing delay.
        /// </summary>
        public Task<Result> Search()
        {
            return Refresh(m_searchTokens.NextToken());
        }

        /// <summary>
        /// Moves back through history without the Criteria setter, so the recalled term is not
        /// pushed again and the search runs immediately. A term the criteria reject is ignored.
        /// </summary>
        public async Task PrevTerm()
        {
            if (m_history.TryGetPrev(out var term))
            {
                if (m_criteria.TryWithSearch(term, out var criteria))
                {
                    m_termStatus = Result.Ok;
                    SetCriteria(criteria);
                    OnPropertyChanged(nameof(SearchTerm));
                    OnPropertyChanged(nameof(SearchTermStatus));
                    await Refresh(m_searchTokens.NextToken());
                }
            }
        }

        /// <summary>
        /// Mirrors PrevTerm, moving forward through history.
        /// </summary>
        public async Task NextTerm()
        {
            if (m_history.TryGetNext(out var term))
            {
                if (m_criteria.TryWithSearch(term, out var criteria))
                {
                    m_termStatus = Result.Ok;
                    SetCriteria(criteria);
                    OnPropertyChanged(nameof(SearchTerm));
                    OnPropertyChanged(nameof(SearchTermStatus));
                    await Refresh(m_searchTokens.NextToken());
                }
            }
        }

        /// <summary>
        /// The text-changed handler is detached around the edit so the replacement does not also
        /// schedule a delayed search. An explicit refresh follows. The result is the last range
        /// reported by Replace, or Empty. Errors are logged and also return Empty.
        /// </summary>
        public async Task<TextRange> ReplaceMatches(Code code, SearchMatch[] matches, CancellationToken cancel)
        {
            try
            {
                code.Text.Changed -= OnCodeTextChanged;
                code.Text.Replace(matches, out var list);
                code.Text.Changed += OnCodeTextChanged;
                await Refresh(m_searchTokens.NextToken());
                return list?.LastOrDefault() ?? TextRange.Empty;
            }
            catch (Exception e)
            {
                RhinoCode.Logger.Error($"Error replacing all matches | {e}");
                return TextRange.Empty;
            }
        }

        /// <summary>
        /// Same handler detach and reattach as ReplaceMatches, for a single match. The range
        /// Replace reports is returned, or Empty.
        /// </summary>
        public async Task<TextRange> ReplaceMatch(Code code, SearchMatch match, CancellationToken cancel)
        {
            try
            {
                code.Text.Changed -= OnCodeTextChanged;
                code.Text.Replace(match, out var removed);
                code.Text.Changed += OnCodeTextChanged;
                await Refresh(m_searchTokens.NextToken());
                return removed ?? TextRange.Empty;
            }
            catch (Exception e)
            {
                RhinoCode.Logger.Error($"Error replacing one match | {e}");
                return TextRange.Empty;
            }
        }

        /// <summary>
        /// Sets the whole text without triggering the delayed handler, then searches again. Errors
        /// are logged and swallowed.
        /// </summary>
        public async Task SetTextAndSearch(Code code, string text)
        {
            try
            {
                code.Text.Changed -= OnCodeTextChanged;
                code.Text.Set(text);
                code.Text.Changed += OnCodeTextChanged;
                await Refresh(m_searchTokens.NextToken());
            }
            catch (Exception e)
            {
                RhinoCode.Logger.Error($"Error undoing replace | {e}");
            }
        }

        /// <summary>
        /// Empties both terms, pushes to history immediately rather than after a delay, and clears
        /// the results without running a search.
        /// </summary>
        public async Task Clear()
        {
            if (m_criteria.TryWithSearchReplace(string.Empty, string.Empty, out var criteria))
            {
                m_termStatus = Result.Ok;
                SetCriteria(criteria);
                OnPropertyChanged(nameof(SearchTerm));
                OnPropertyChanged(nameof(SearchTermStatus));
                OnPropertyChanged(nameof(ReplaceTerm));
                m_history.Push(criteria);
                ClearSearch();
            }
        }

        bool ISearchAspect.TryGetItem(Guid id, out ISearchCodesItem item)
        {
            item = null;

            if (TryGetItem(id, out var i))
            {
                item = i;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Looks up the result item for a document id in the current result list.
        /// </summary>
        public bool TryGetItem(Guid id, out TCodesItem item)
        {
            return m_items.TryFindItem(id, out item);
        }

        public void UnSelect()
        {
            m_items.UnSelect();
        }

        /// <summary>
        /// Waits the search delay, then skips if its token was cancelled meanwhile. Without
        /// criteria it returns Ok and leaves the current results as they are.
        /// </summary>
        protected async Task<Result> RefreshLater(CancellationToken token)
        {
            if (HasSearchCriteria)
            {
                await Task.Delay(m_searchDelayMilliSeconds);

                if (token.IsCancellationRequested)
                {
                    return Result.Skip();
                }

                return await Refresh(token);
            }

            return Result.Ok;
        }

        /// <summary>
        /// Precedence: a previewed document, then the current code when active-only, then all
        /// codes. Without criteria the results are cleared. IsSearching is reset in the finally
        /// block, so the progress message is popped even after an error, which is logged and
        /// returned as a failure.
        /// </summary>
        protected async Task<Result> Refresh(CancellationToken token)
        {
            try
            {
                if (HasSearchCriteria)
                {
                    IsSearching = true;

                    if (HasPreview && Previewing)
                    {
                        await SearchPreview(token);
                    }
                    else if (IsActiveCodeOnly)
                    {
                        await SearchCurrent(token);
                    }
                    else
                    {
                        await SearchAll(token);
                    }

                    if (token.IsCancellationRequested)
                    {
                        return Result.Skip();
                    }
                }
                else
                {
                    ClearSearch();
                }

                return Result.Ok;
            }
            catch (Exception e)
            {
                RhinoCode.Logger.Error($"Error running search | {e}");
                return Result.Fail(e);
            }
            finally
            {
                IsSearching = false;
            }
        }

        /// <summary>
        /// Builds one item per document, keeps only those with matches, and checks the token before
        /// each document and again before publishing. The current document is then moved to the
        /// top. Example: codes A, B and C with B current and matches in A and B publish the list
        /// [B, A].
        /// </summary>
        protected async Task SearchAll(CancellationToken token)
        {
            if (m_codes != null)
            {
                try
                {
                    var citems = new List<TCodesItem>();
                    var codes = m_codes.GetItems().ToArray();

                    for (int i = 0; i < codes.Length; i++)
                    {
                        if (token.IsCancellationRequested)
                            return;

                        var code = codes[i];
                        var ci = CreateItem(code);

                        // The search runs off the calling thread. Matches are then appended one by
                        // one, each with its own context lookup.
                        var matches = await Task.Run(() =>
                        {
                            return code.Text.Search(m_criteria);
                        });

                        foreach (var m in matches)
                        {
                            await AppendMatch(ci, m, code.Text, token);
                        }

                        if (ci.Matches.Any())
                        {
                            citems.Add(ci);
                        }
                    }

                    if (token.IsCancellationRequested)
                        return;

                    m_items.Reset(citems);

                    var cc = m_codes?.Current;
                    if (cc != null)
                    {
                        if (m_items.TryFindItem(cc.Id, out var ccitem))
                        {
                            m_items.Move(ccitem, 0);
                        }
                    }

                    OnSearchItemsChanged();
                }
                catch (Exception e)
                {
                    RhinoCode.Logger.Error($"Error searching current code | {e}");
                }
            }
        }

        /// <summary>
        /// Acts only when the current entry is a concrete Code. Otherwise the previous results stay
        /// as they are. A document without matches clears the list.
        /// </summary>
        protected async Task SearchCurrent(CancellationToken token)
        {
            if (m_codes?.Current is Code code)
            {
                try
                {
                    var ci = CreateItem(code);
                    var matches = await Task.Run(() =>
                    {
                        return code.Text.Search(m_criteria);
                    });

                    foreach (var m in matches)
                    {
                        await AppendMatch(ci, m, code.Text, token);
                    }

                    if (token.IsCancellationRequested)
                        return;

                    if (ci.Matches.Any())
                    {
                        m_items.Reset(ci);
                    }
                    else
                    {
                        m_items.Reset();
                    }

                    OnSearchItemsChanged();
                }
                catch (Exception e)
                {
                    RhinoCode.Logger.Error($"Error searching current code | {e}");
                }
            }
        }

        /// <summary>
        /// Searches the preview's text string through the criteria directly, since the preview is
        /// an ICode rather than an editable Code.
        /// </summary>
        protected async Task SearchPreview(CancellationToken token)
        {
            if (m_preview == null)
                return;

            try
            {
                var ci = CreateItem(m_preview);
                var text = m_preview.Text;
                var matches = await Task.Run(() =>
                {
                    return m_criteria.GetMatches(text);
                });

                foreach (var m in matches)
                {
                    await AppendMatch(ci, m, m_preview.Text, token);
                }

                if (token.IsCancellationRequested)
                    return;

                if (ci.Matches.Any())
                {
                    m_items.Reset(ci);
                }
                else
                {
                    m_items.Reset();
                }

                OnSearchItemsChanged();
            }
            catch (Exception e)
            {
                RhinoCode.Logger.Error($"Error searching current preview | {e}");
            }
        }

        /// <summary>
        /// The token is checked before and after the awaited context lookup, so a superseded search
        /// stops adding items. The match is added to the parent before its parent link is set.
        /// </summary>
        protected async Task AppendMatch(TCodesItem ci, TextSearchMatch match, string source, CancellationToken token)
        {
            if (token.IsCancellationRequested)
                return;

            var item = await CreateMatchWithContext(match, source);
            if (token.IsCancellationRequested)
                return;

            var mi = CreateItem(item);
            ci.AddMatchItem(mi);
            mi.SetParent(ci);
        }

        /// <summary>
        /// The context lookup runs off the calling thread. When no context can be taken, both sides
        /// are empty strings.
        /// </summary>
        protected async Task<SearchMatch> CreateMatchWithContext(TextSearchMatch match, string source)
        {
            string before = null;
            string after = null;

            var found = await Task.Run(() =>
            {
                return TryGetContext(match, source, m_contextMaxLength,
                    out before, out after);
            });

            if (found)
            {
                return new SearchMatch(match, before, after);
            }

            return new SearchMatch(match, string.Empty, string.Empty);
        }

        protected void ClearSearch()
        {
            m_items.Reset();
            OnSearchItemsChanged();
        }

        /// <summary>
        /// Columns are treated as 1-based: the prefix length is column - 1. Example: line "    var
        /// total = count + 1;" with "count" at column 17 gives a prefix length of 16, and before
        /// becomes "var total = " after TrimStart. After the 5 matched characters, after is " +
        /// 1;". A longer before side keeps only its last maxLength characters, and a longer after
        /// side keeps only its first.
        /// </summary>
        protected bool TryGetContext(TextSearchMatch match, string source, int maxLength,
           out string before, out string after)
        {
            before = null;
            after = null;

            if (source.TryGetLine(match.Range.Start, out string line))
            {
                var column = match.Range.Start.ColumnNumber;
                // Returns false when the column falls outside the line, and the caller then uses
                // empty context.
                if (column >= TextPosition.Start.ColumnNumber && column <= line.Length)
                {
                    var len = column - 1;

                    before = line.Substring(0, len);
                    if (before.Length > maxLength)
                    {
                        before = before.Substring(before.Length - maxLength, maxLength);
                    }

                    // Whitespace-only context collapses to empty. Only the outer edge is trimmed,
                    // so spacing next to the match stays.
                    before = string.IsNullOrWhiteSpace(before) ? string.Empty : before;
                    before = before.TrimStart();

                    len += match.Text.Length;

                    after = line.Substring(len, line.Length - len);
                    if (after.Length > maxLength)
                    {
                        after = after.Substring(0, maxLength);
                    }

                    after = string.IsNullOrWhiteSpace(after) ? string.Empty : after;
                    after = after.TrimEnd();

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The single place where HasSearchCriteria is updated. It does not search by itself, so
        /// every caller starts its own refresh or clear.
        /// </summary>
        protected void SetCriteria(SearchCriteria criteria)
        {
            m_criteria = criteria;
            HasSearchCriteria = m_criteria != SearchCriteria.None;
            OnPropertyChanged(nameof(Criteria));
            OnPropertyChanged(nameof(HasSearchCriteria));
        }

        /// <summary>
        /// Called by every item's IsSelected setter. The debouncer merges bursts, such as those
        /// from UnSelect.
        /// </summary>
        protected void ItemSelectedChanged()
        {
            m_selectdebouncer.OnEventOccured();
        }

        protected virtual void OnCanSearchChanged() { }

        protected virtual void OnCanReplaceChanged() { }

        /// <summary>
        /// Raises the three derived selection properties together, because each one is computed
        /// from item state on read.
        /// </summary>
        protected virtual void OnSelectedChanged()
        {
            OnPropertyChanged(nameof(HasSelected));
            OnPropertyChanged(nameof(SelectedCode));
            OnPropertyChanged(nameof(SelectedMatch));
        }

        protected virtual void OnSearchItemsChanged() { }

        /// <summary>
        /// Subscribes to text changes of every Code already in the list, then to the list's own
        /// collection and property events.
        /// </summary>
        protected virtual void BeginCodes(ICodesList codes)
        {
            if (codes != null)
            {
                var l = codes as ICodesList;
                AddCodes(l.GetItems());
                l.CollectionChanged += OnCodesListCollectionChanged;
                l.PropertyChanged += OnCodesListPropertyChanged;
            }
        }

        /// <summary>
        /// Reverses BeginCodes: list events first, then each document's text handler.
        /// </summary>
        protected virtual void EndCodes(ICodesList codes)
        {
            if (codes != null)
            {
                var l = codes as ICodesList;
                l.CollectionChanged -= OnCodesListCollectionChanged;
                l.PropertyChanged -= OnCodesListPropertyChanged;
                RemoveCodes(l.GetItems());
            }
        }

        /// <summary>
        /// Every text edit in a watched document schedules a delayed search. The returned task is
        /// not awaited.
        /// </summary>
        protected void OnCodeTextChanged(Code code, Code.TextChangedArgs args)
        {
            RefreshLater(m_searchTokens.NextToken());
        }

        /// <summary>
        /// Keeps the per-document text handlers in step for Add, Remove and Replace. Move and Reset
        /// change no handlers. When not restricted to the active code, SearchAll is called directly
        /// rather than through Refresh.
        /// </summary>
        protected void OnCodesListCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    AddCodes(e.NewItems);
                break;

                case NotifyCollectionChangedAction.Remove:
                    RemoveCodes(e.OldItems);
                break;

                case NotifyCollectionChangedAction.Replace:
                    RemoveCodes(e.OldItems);
                    AddCodes(e.NewItems);
                break;

                case NotifyCollectionChangedAction.Move:
                break;

                case NotifyCollectionChangedAction.Reset:
                break;
            }

            ResetCanSearchReplace();

            if (IsActiveCodeOnly)
                return;

            SearchAll(m_searchTokens.NextToken());
        }

        /// <summary>
        /// Only a change of the current index matters, and only in active-only mode, where the new
        /// current document is searched.
        /// </summary>
        protected void OnCodesListPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ICodesList.CurrentIndex))
            {
                if (IsActiveCodeOnly)
                {
                    SearchCurrent(m_searchTokens.NextToken());
                }
            }
        }

        /// <summary>
        /// The search is started before the flags are recomputed. Refresh runs synchronously until
        /// its first await.
        /// </summary>
        protected void OnPreviewChanged()
        {
            Refresh(m_searchTokens.NextToken());
            ResetCanSearchReplace();
        }

        /// <summary>
        /// Only concrete Code items are watched. A null collection adds nothing.
        /// </summary>
        protected void AddCodes(IEnumerable items)
        {
            var codes = items?.OfType<Code>() ?? Enumerable.Empty<Code>();

            foreach (var code in codes)
            {
                code.Text.Changed += OnCodeTextChanged;
            }
        }

        protected void RemoveCodes(IEnumerable items)
        {
            var codes = items?.OfType<Code>() ?? Enumerable.Empty<Code>();

            foreach (var code in codes)
            {
                code.Text.Changed -= OnCodeTextChanged;
            }
        }

        /// <summary>
        /// Example: three codes with a preview set give CanSearch true and CanReplace false. No
        /// list and no preview give both false, because a null count makes the comparison false.
        /// </summary>
        protected void ResetCanSearchReplace()
        {
            CanSearch = (m_codes?.Count > 0) || HasPreview;
            CanReplace = (m_codes?.Count > 0) && !HasPreview;
        }

        /// <summary>
        /// Setting Codes to null detaches every handler from the current list before the token
        /// sources are disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Codes = null;
                m_historyTokens.Dispose();
                m_searchTokens.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Missing values fall back to the current active-only flag and to None criteria. Assigning
        /// through the Criteria setter schedules a search and a history push, and the toggle and
        /// term properties are raised so bound views reread them.
        /// </summary>
        public override void Read(IReader reader)
        {
            base.Read(reader);

            var criteria = SearchCriteria.None;

            if (reader.TryReadBoolean("isActiveOnly", out var activeOnly))
            {
                m_isActiveCodeOnly = activeOnly;
                OnPropertyChanged(nameof(IsActiveCodeOnly));
            }

            if (reader.TryRead<SearchCriteria>("criteria", out var c))
            {
                criteria = c;
            }

            Criteria = criteria;
            OnPropertyChanged(nameof(IsWholeWord));
            OnPropertyChanged(nameof(IsCaseSensitive));
            OnPropertyChanged(nameof(IsRegex));
            OnPropertyChanged(nameof(SearchTerm));
            OnPropertyChanged(nameof(ReplaceTerm));
            OnPropertyChanged(nameof(SearchTermStatus));
        }

        /// <summary>
        /// Only non-default state is written: active-only is written only when false, and criteria
        /// only when set. This matches the defaults Read falls back to.
        /// </summary>
        public override void Write(IWriter writer)
        {
            base.Write(writer);

            if (IsActiveCodeOnly != true)
            {
                writer.WriteBoolean("isActiveOnly", IsActiveCodeOnly);
            }

            if (HasSearchCriteria)
            {
                writer.Write("criteria", Criteria);
            }
        }

        /// <summary>
        /// Lets the subclass decide how the debounced selection notification is dispatched.
        /// </summary>
        protected abstract void InvokeEvent(Action action);

        /// <summary>
        /// The factories supply the concrete item types. The document overload runs once per
        /// searched document and the match overload once per appended match.
        /// </summary>
        protected abstract TCodesItem CreateItem(ICode code);

        protected abstract TMatchItem CreateItem(SearchMatch match);

        /// <summary>
        /// These messages become the failure text of SearchTermStatus when the criteria reject a
        /// term or toggle.
        /// </summary>
        protected abstract string GetSearchTermErrorMessage();

        protected abstract string GetIsWholeWordErrorMessage();

        protected abstract string GetIsCaseSensitiveErrorMessage();

        protected abstract string GetIsRegexErrorMessage();
    }
}
