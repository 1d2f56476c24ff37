/*
 * Builds and maintains the debugger's variables tree: when execution pauses or the selected
 * call-stack frame changes, RefreshItems reads the frame's slots and groups them under module,
 * private and frame scope items. Pinned watch expressions are then evaluated and put ahead of the
 * other top-level items. The expand state of the old tree is captured before the rebuild and
 * reapplied afterwards, so expanded nodes stay open across steps. Two remembered frames decide
 * which values are flagged as modified since the previous pause. Display toggles, search text and
 * pin changes each trigger a fresh refresh, and the toggles are persisted through Read and Write.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Execution.Debugging;
using Rhino.Runtime.Code.Serialization;

namespace Rhino.Runtime.Code.Editor.Aspects
{
    /// <summary>
    /// Top-level items are BaseScopeItem nodes, and children are created lazily when a node
    /// expands. The subclass supplies the concrete item types through the Create factory methods
    /// and supplies the error strings.
    /// </summary>
    public abstract class VariablesAspect : DebugAspect<VariablesAspect.BaseScopeItem, IScopeItem>, IVariablesAspect
    {
        #region Model Types

        /// <summary>
        /// Base node of the variables tree. CanInspect mirrors the owning aspect through a binding,
        /// and each change calls OnCanInspectChanged so that subclasses can recompute IsExpandable.
        /// </summary>
        public abstract class BaseScopeItem : DebugItem, IScopeItem
        {
            /// <summary>
            /// The owning aspect, used for its settings, its watch list and its child-item
            /// factories.
            /// </summary>
            protected readonly VariablesAspect m_model;
            protected bool m_modified;
            protected bool m_canInspect;

            public ScopeItemKind ScopeKind { get; }

            /// <summary>
            /// Setter is protected because the value is pushed in from the model binding set up in
            /// the constructor.
            /// </summary>
            public bool CanInspect
            {
                get => m_canInspect;
                protected set
                {
                    if (m_canInspect != value)
                    {
                        m_canInspect = value;

                        OnPropertyChanged(nameof(CanInspect));
                        // Runs after the notification so subclasses see the new value when they
                        // recompute IsExpandable.
                        OnCanInspectChanged();
                    }
                }
            }

            public bool IsModified
            {
                get => m_modified;
                protected set
                {
                    if (m_modified != value)
                    {
                        m_modified = value;
                        OnPropertyChanged(nameof(IsModified));
                    }
                }
            }

            protected BaseScopeItem(VariablesAspect model, ScopeItemKind scopeKind)
            {
                m_model = model;
                ScopeKind = scopeKind;

                // Keeps CanInspect in step with the aspect's CanInspect until Freeze disposes the
                // bindings.
                this.Bind((bool v) => CanInspect = v, model, nameof(model.CanInspect));
            }

            /// <summary>
            /// Collapses an expanded node and expands a collapsed one. Nodes that are not
            /// expandable are left alone.
            /// </summary>
            public Task TryToggleExpand()
            {
                if (IsExpandable)
                {
                    return (Expanded ? TryReduce() : TryExpand());
                }
                return Task.CompletedTask;
            }

            public abstract Task TryExpand();

            /// <summary>
            /// Collapses the whole subtree, deepest state included, so that reopening this node
            /// shows its children collapsed. The children's returned tasks are not awaited.
            /// </summary>
            public virtual Task TryReduce()
            {
                m_childs.ForEach(static c => c.TryReduce());
                Expanded = false;

                return Task.CompletedTask;
            }

            /// <summary>
            /// Turns the node into a static snapshot: children are dropped, bindings to the
            /// aspect's settings are disposed so it stops following them, and it can no longer be
            /// expanded.
            /// </summary>
            public virtual void Freeze()
            {
                DropChildren();
                Bindings.Dispose();

                IsExpandable = false;
                Expanded = false;
            }

            protected virtual void OnErrorKindChanged()
            {
            }

            protected abstract void OnCanInspectChanged();
        }

        /// <summary>
        /// Grouping node (module, private, frame private, member private). Its children are added
        /// up front through AddExprItem rather than computed on expansion.
        /// </summary>
        public abstract class ExecScopeItem : BaseScopeItem
        {
            public ExecExpression Expression { get; }

            /// <summary>
            /// Title-only scope such as Module or FramePrivate, which has no expression of its own.
            /// </summary>
            protected ExecScopeItem(VariablesAspect model, ScopeItemKind kind, string title, bool expanded)
                : base(model, kind)
            {
                Expression = ExecExpression.Empty;
                Expanded = expanded;
                Title = title;
            }

            /// <summary>
            /// Scope tied to a value, used for the group of private members nested under an
            /// expanded value. It takes that value's expression so the comparer can tell such
            /// groups apart.
            /// </summary>
            protected ExecScopeItem(VariablesAspect model, ScopeItemKind kind, ExecValue value, string title, bool expanded)
                : base(model, kind)
            {
                Expression = value.Expression;
                Expanded = expanded;
                Title = title;
            }

            /// <summary>
            /// A scope is expandable only when it has at least one child and inspection is allowed.
            /// An empty scope therefore shows no expander.
            /// </summary>
            public void AddExprItem(BaseScopeItem item)
            {
                item.Parent = this;
                m_childs.Add(item);
                IsExpandable = (m_childs.Count > 0) && CanInspect;
            }

            /// <summary>
            /// Children already exist, so expanding only flips the flag.
            /// </summary>
            public override Task TryExpand()
            {
                SetExpanded(true);
                return Task.CompletedTask;
            }

            protected override void OnCanInspectChanged()
            {
                IsExpandable = (m_childs.Count > 0) && CanInspect;
            }
        }

        /// <summary>
        /// Node for one evaluated value or slot. Its children are produced on first expansion by
        /// asking the value to expand into slots, and they are then cached.
        /// </summary>
        public abstract class ExecExprItem : BaseScopeItem, IExecExprItem
        {
            protected readonly ExecValue m_value;
            /// <summary>
            /// Set after the first expansion attempt, successful or not, so later expansions reuse
            /// the existing children.
            /// </summary>
            protected bool m_hasExpanded;
            protected bool m_showTypes;
            protected bool m_showFullTypes;
            protected bool m_canPreview;

            ExecValue IExecExprItem.Value => m_value;

            public ExecExpression Expression { get; }

            /// <summary>
            /// Pin state is not stored on the item. It reads and writes the aspect's watch list,
            /// and setting it triggers a full refresh through BeginWatch or EndWatch.
            /// </summary>
            public bool IsPinned
            {
                get => m_model.IsWatching(m_value.Expression);
                set
                {
                    if (value)
                    {
                        m_model.BeginWatch(m_value.Expression);
                        return;
                    }
                    m_model.EndWatch(m_value.Expression);
                }
            }

            public bool ShowTypes
            {
                get => m_showTypes;
                set
                {
                    if (m_showTypes != value)
                    {
                        m_showTypes = value;
                        OnPropertyChanged(nameof(ShowTypes));
                    }
                }
            }

            public bool ShowFullTypes
            {
                get => m_showFullTypes;
                set
                {
                    if (m_showFullTypes != value)
                    {
                        m_showFullTypes = value;
                        OnPropertyChanged(nameof(ShowFullTypes));
                    }
                }
            }

            public bool CanPreview
            {
                get => m_canPreview;
                set
                {
                    if (m_canPreview != value)
                    {
                        m_canPreview = value;
                        OnPropertyChanged(nameof(CanPreview));
                    }
                }
            }

            /// <summary>
            /// True only when the node is open and its value is unrolled. Its notification is
            /// raised at the end of TryExpand.
            /// </summary>
            public bool ExpandedSequence => Expanded && m_value.IsUnrolled;

            protected ExecExprItem(VariablesAspect model, ScopeItemKind kind, ExecValue value, bool isModified, Message message)
                : base(model, kind)
            {
                // A null value is rejected up front because the title, expression and
                // expandability are all derived from it.
                if (value == null)
                {
                    throw new ArgumentNullException(nameof(value));
                }

                m_value = value;
                m_title = m_value.Expression.ExpressionString;
                // A value whose message is an error is never expandable and never marked modified,
                // even if the caller passed isModified as true.
                m_isExpandable = m_value.CanExpand && !message.IsError;
                m_modified = isModified && !message.IsError;
                Message = message;
                Expression = m_value.Expression;

                // Type display follows the aspect's ShowTypes and ShowFullTypes toggles through
                // bindings.
                this.Bind((bool v) => ShowTypes = v, model, nameof(model.ShowTypes));
                this.Bind((bool v) => ShowFullTypes = v, model, nameof(model.ShowFullTypes));
            }

            public virtual void TogglePreview()
            {
                m_model.OnItemPreviewToggled(this);
            }

            /// <summary>
            /// First expansion builds the children. Slots from the value are ordered, and private
            /// ones are gathered under a MemberPrivate group that appears first, or are dropped
            /// when private access is off. The remaining slots become direct children. For example,
            /// members b, a and a private c with private access on give [private group {c}, a, b].
            /// </summary>
            public override Task TryExpand()
            {
                if (!IsExpandable)
                {
                    return Task.CompletedTask;
                }

                // Children were built on an earlier expansion, so they are reopened without
                // re-evaluating the value.
                if (m_hasExpanded)
                {
                    SetExpanded(true);
                    return Task.CompletedTask;
                }

                DropChildren();

                // ShowSequenceItems is passed through so the value decides whether to include
                // sequence elements among its slots.
                if (m_value.TryExpand(out var slots, m_model.ShowSequenceItems))
                {
                    var slotsOrdered = OrderSlots(slots);

                    if (slotsOrdered.Any())
                    {
                        ExecScopeItem? privateItem = null;

                        if (m_model.IncludePrivateAccess)
                        {
                            // The group starts expanded while a search is active so that matching
                            // private members are visible.
                            privateItem = m_model.CreateScopeItem(ScopeItemKind.MemberPrivate, m_value, m_model.HasSearchTerm);
                            m_childs.Add(privateItem);
                        }

                        foreach (var member in slotsOrdered)
                        {
                            // Child creation can fail when there are no debug controls, or when
                            // the child does not match the current search. Such slots are skipped.
                            if (m_model.TryCreateChildVarItem(member, out var memberItem))
                            {
                                if (member.Id.Access.HasFlag(ExecSlotAccess.Private))
                                {
                                    // With private access off, privateItem is null and the private
                                    // member is silently discarded.
                                    privateItem?.AddExprItem(memberItem);
                                    continue;
                                }
                                m_childs.Add(memberItem);
                            }
                        }
                    }

                    // Expansion can succeed yet yield no children, for example when the search
                    // filters them all out. The node then loses its expander.
                    IsExpandable = m_childs.Count > 0;
                    Message = Message.None;
                }
                else
                {
                    IsExpandable = false;
                    // Reuses m_msgId for the warning, so a repeated failure on this item produces
                    // a message with the same id.
                    Message = new Message(m_msgId, GetExpandErrorMessage(this), MessageKind.Warning);
                }

                m_hasExpanded = true;

                // Opens the node only if it ended up with children and carries no error.
                SetExpanded(IsExpandable && !Message.IsError);
                OnPropertyChanged(nameof(ExpandedSequence));
                return Task.CompletedTask;
            }

            public override void Freeze()
            {
                base.Freeze();

                IsModified = false;
            }

            /// <summary>
            /// Returns an empty string when types are hidden. Otherwise it returns the short or
            /// full representation depending on ShowFullTypes.
            /// </summary>
            public string GetCurrentTypeRepr()
            {
                if (!m_showTypes)
                {
                    return string.Empty;
                }

                if (!m_showFullTypes)
                {
                    return GetTypeRepr(false);
                }

                return GetTypeRepr(true);
            }

            public virtual string GetTypeRepr(bool full)
            {
                return m_value.GetTypeRepr(full);
            }

            /// <summary>
            /// Keeps the original order when the first slot's expression ends in a Sequence token,
            /// so indexed elements stay in index order. Otherwise it sorts slots by identifier. An
            /// empty array is returned as is.
            /// </summary>
            protected IEnumerable<ExecSlot> OrderSlots(ExecSlot[] slots)
            {
                if (slots.Length == 0)
                {
                    return slots;
                }

                var type = slots[0];

                if (type.Expression.Tokens.Length > 0)
                {
                    var token = type.Expression.Tokens[type.Expression.Tokens.Length - 1];
                    if (token.Kind == ExecExpressionTokenKind.Sequence)
                    {
                        return slots;
                    }
                }

                return slots.OrderBy(static m => m.Id.Identifier);
            }

            protected abstract string GetExpandErrorMessage(IExecExprItem item);

            /// <summary>
            /// Recomputed from the value, so a node that lost inspection can regain its expander
            /// when inspection returns.
            /// </summary>
            protected override void OnCanInspectChanged()
            {
                IsExpandable = m_value?.CanExpand == true && CanInspect;
            }
        }

        /// <summary>
        /// Node for a pinned watch expression, exposing the evaluated value directly.
        /// </summary>
        public abstract class ExecValueItem : ExecExprItem, IValueItem, IWatchItem
        {
            public ExecValue Value { get; }

            protected ExecValueItem(VariablesAspect model, ScopeItemKind kind, ExecValue value, bool isModified, Message message)
                : base(model, kind, value, isModified, message)
            {
                Value = value;
            }
        }

        /// <summary>
        /// Node for a named slot. Its title is the slot identifier rather than the full expression
        /// string.
        /// </summary>
        public abstract class ExecVSlotItem : ExecExprItem, ISlotItem
        {
            protected bool m_showSlotTypes;

            public ExecSlot Slot { get; }

            public bool ShowSlotTypes
            {
                get => m_showSlotTypes;
                set
                {
                    if (m_showSlotTypes != value)
                    {
                        m_showSlotTypes = value;
                        OnPropertyChanged(nameof(ShowSlotTypes));
                    }
                }
            }

            protected ExecVSlotItem(VariablesAspect model, ScopeItemKind kind, ExecSlot slot, bool isModified, Message message)
                : base(model, kind, slot, isModified, message)
            {
                m_title = slot.Id.Identifier;
                Slot = slot;

                // Follows the aspect's ShowSlotTypes toggle, which selects which type GetTypeRepr
                // reports.
                this.Bind((bool v) => ShowSlotTypes = v, model, nameof(model.ShowSlotTypes));
            }

            /// <summary>
            /// With ShowSlotTypes on, it reports the type from the slot's Id. Otherwise it reports
            /// the type of the slot itself.
            /// </summary>
            public override string GetTypeRepr(bool full)
            {
                return m_showSlotTypes ? Slot.Id.GetTypeRepr(full) : Slot.GetTypeRepr(full);
            }
        }

        /// <summary>
        /// Identity used to carry expand states across a rebuild, since every refresh creates new
        /// item objects. Scope items match on kind plus expression, and value and slot items match
        /// on expression alone. Items of the two families never match each other.
        /// </summary>
        protected class ScopeItemComparer : IEqualityComparer<BaseScopeItem>
        {
            public bool Equals(BaseScopeItem? left, BaseScopeItem? right)
            {
                if (left is ExecScopeItem leftScope && right is ExecScopeItem rightScope)
                {
                    return (leftScope.ScopeKind == rightScope.ScopeKind) && (leftScope.Expression == rightScope.Expression);
                }

                if (left is ExecExprItem leftExpr && right is ExecExprItem rightExpr)
                {
                    return leftExpr.Expression == rightExpr.Expression;
                }

                return false;
            }

            /// <summary>
            /// Scope items hash by kind alone, and expression items by their full type
            /// representation, so two equal items of the same family land in the same bucket only
            /// when these agree.
            /// </summary>
            public int GetHashCode(BaseScopeItem obj)
            {
                switch (obj)
                {
                    case ExecScopeItem scope: return scope.ScopeKind.GetHashCode();
                    case ExecExprItem expr: return expr.GetTypeRepr(true).GetHashCode();
                    default: return obj.GetHashCode();
                }
            }
        }

        protected interface IParentOnly
        {
            void TryForceExpand();
        }

        #endregion Model Types

        #region Members

        /// <summary>
        /// Call stack whose CurrentFrame changes drive a refresh. It is subscribed and unsubscribed
        /// through the CallStack setter.
        /// </summary>
        protected ICallStackAspect? m_callstack;

        /// <summary>
        /// Holds the pinned expressions. It can become null after Dispose, which is why every use
        /// is null-conditional.
        /// </summary>
        protected IWatchExpressionAspect m_watch = new WatchExpressionAspect();

        protected bool m_includePrivates;
        protected bool m_includePinnedOnly;
        protected bool m_showTypes;
        protected bool m_showFullTypes;
        protected bool m_showSlotTypes;
        /// <summary>
        /// On by default, so Write only stores this flag when it is off.
        /// </summary>
        protected bool m_showSequenceItems = true;

        /// <summary>
        /// Frame captured at the most recent pause. At the next pause it becomes the baseline for
        /// detecting modified values.
        /// </summary>
        protected ExecFrame m_frameForNextPause = ExecFrame.Empty;
        /// <summary>
        /// Frame from the pause before the current one. It is used as the "previous" frame when
        /// refreshing after a settings change.
        /// </summary>
        protected ExecFrame m_frameForRefresh = ExecFrame.Empty;
        /// <summary>
        /// Raw search text as entered. m_filterTerm holds the lowercase, trimmed form actually used
        /// for matching.
        /// </summary>
        protected string m_searchTerm = string.Empty;
        protected string m_filterTerm = string.Empty;
        /// <summary>
        /// Item currently shown in the preview, cleared whenever the item set changes.
        /// </summary>
        protected IExecExprItem? m_prevExpr;

        protected IToggleCommand? m_toggleIncludePrivateScopeCmd;
        protected IToggleCommand? m_toggleIncludePinnedCmd;
        protected IToggleCommand? m_toggleShowTypesCmd;
        protected IToggleCommand? m_toggleShowFullTypesCmd;
        protected IToggleCommand? m_toggleShowValueTypesCmd;
        protected IToggleCommand? m_toggleShowSequenceItemsCmd;
        protected ICommand? m_clearSearchCmd;
        protected ICommand? m_clearPinnedCmd;
        protected ICommand? m_prevFrameCmd;
        protected ICommand? m_nextFrameCmd;
        protected ICommand? m_collapseCmd;

        #endregion Members

        #region Properties

        /// <summary>
        /// Swapping the watch aspect gives subclasses a chance to detach from the old one before
        /// attaching to the new one.
        /// </summary>
        public IWatchExpressionAspect Watch
        {
            get => m_watch;
            set
            {
                if ((m_watch == value))
                {
                    return;
                }

                EndWatchAspect(m_watch);
                m_watch = value;
                BeginWatchAspect(m_watch);

                OnPropertyChanged(nameof(Watch));
            }
        }

        /// <summary>
        /// Moves the PropertyChanged subscription from the old call stack to the new one so that
        /// only the current one drives refreshes.
        /// </summary>
        public ICallStackAspect? CallStack
        {
            get => m_callstack;
            set
            {
                if (m_callstack == value)
                {
                    return;
                }

                EndCallStackAspect(m_callstack);
                m_callstack = value;
                BeginCallStackAspect(m_callstack);

                OnPropertyChanged(nameof(CallStack));
            }
        }

        /// <summary>
        /// False when there is no watch aspect.
        /// </summary>
        public bool HasPinned => m_watch?.HasItems ?? false;

        /// <summary>
        /// Changing this rebuilds the tree, because it controls whether private scopes and members
        /// are created at all.
        /// </summary>
        public bool IncludePrivateAccess
        {
            get => m_includePrivates;
            set
            {
                if (m_includePrivates != value)
                {
                    m_includePrivates = value;
                    OnPropertyChanged(nameof(IncludePrivateAccess));
                    RefreshItems(m_frameForRefresh);
                }
            }
        }

        /// <summary>
        /// Can only be turned on while something is pinned. For example, with no pins, setting true
        /// stores false, though it still notifies and refreshes.
        /// </summary>
        public bool IncludePinnedOnly
        {
            get => m_includePinnedOnly;
            set
            {
                if (m_includePinnedOnly != value)
                {
                    m_includePinnedOnly = value && HasPinned;
                    OnPropertyChanged(nameof(IncludePinnedOnly));
                    // CanSearch depends on this flag, so its notification is raised as well.
                    OnPropertyChanged(nameof(CanSearch));
                    RefreshItems(m_frameForRefresh);
                }
            }
        }

        /// <summary>
        /// Display-only setting. Items pick it up through their bindings, so no refresh is needed.
        /// </summary>
        public bool ShowTypes
        {
            get => m_showTypes;
            set
            {
                if (m_showTypes != value)
                {
                    m_showTypes = value;
                    OnPropertyChanged(nameof(ShowTypes));
                }
            }
        }

        public bool ShowFullTypes
        {
            get => m_showFullTypes;
            set
            {
                if (m_showFullTypes != value)
                {
                    m_showFullTypes = value;
                    OnPropertyChanged(nameof(ShowFullTypes));
                }
            }
        }

        public bool ShowSlotTypes
        {
            get => m_showSlotTypes;
            set
            {
                if (m_showSlotTypes != value)
                {
                    m_showSlotTypes = value;
                    OnPropertyChanged(nameof(ShowSlotTypes));
                }
            }
        }

        /// <summary>
        /// Changes which slots a value expands into, so the tree is rebuilt.
        /// </summary>
        public bool ShowSequenceItems
        {
            get => m_showSequenceItems;
            set
            {
                if (m_showSequenceItems != value)
                {
                    m_showSequenceItems = value;

                    OnPropertyChanged(nameof(ShowSequenceItems));
                    RefreshItems(m_frameForRefresh);
                }
            }
        }

        /// <summary>
        /// Whitespace-only text counts as no search, so filtering is skipped entirely.
        /// </summary>
        public bool HasSearchTerm => !string.IsNullOrWhiteSpace(m_searchTerm);

        public bool CanSearch => CanInspect && !IncludePinnedOnly;

        /// <summary>
        /// A null value is treated as empty, and setting the same text again does nothing. A new
        /// term updates both stored forms and rebuilds the tree.
        /// </summary>
        public string SearchTerm
        {
            get => m_searchTerm;
            set
            {
                var term = value ?? string.Empty;
                if (m_searchTerm?.Equals(term) == true)
                {
                    return;
                }

                SetSearchTerm(term);
                RefreshItems(m_frameForRefresh);
            }
        }

        public IExecExprItem? Preview
        {
            get => m_prevExpr;
            protected set
            {
                if (m_prevExpr == value)
                {
                    return;
                }
                m_prevExpr = value;
                OnPropertyChanged(nameof(Preview));
            }
        }

        public IToggleCommand? ToggleIncludePrivateScopeCommand
        {
            get => m_toggleIncludePrivateScopeCmd;
            set
            {
                if (m_toggleIncludePrivateScopeCmd == value)
                {
                    return;
                }
                m_toggleIncludePrivateScopeCmd = value;
                OnPropertyChanged(nameof(ToggleIncludePrivateScopeCommand));
            }
        }

        public IToggleCommand? ToggleIncludePinnedCommand
        {
            get => m_toggleIncludePinnedCmd;
            set
            {
                if (m_toggleIncludePinnedCmd == value)
                {
                    return;
                }
                m_toggleIncludePinnedCmd = value;
                OnPropertyChanged(nameof(ToggleIncludePinnedCommand));
            }
        }

        public IToggleCommand? ToggleShowTypesCommand
        {
            get => m_toggleShowTypesCmd;
            set
            {
                if (m_toggleShowTypesCmd == value)
                {
                    return;
                }
                m_toggleShowTypesCmd = value;
                OnPropertyChanged(nameof(ToggleShowTypesCommand));
            }
        }

        public IToggleCommand? ToggleShowFullTypesCommand
        {
            get => m_toggleShowFullTypesCmd;
            set
            {
                if (m_toggleShowFullTypesCmd == value)
                {
                    return;
                }
                m_toggleShowFullTypesCmd = value;
                OnPropertyChanged(nameof(ToggleShowFullTypesCommand));
            }
        }

        public IToggleCommand? ToggleShowSequenceItemsCommand
        {
            get => m_toggleShowSequenceItemsCmd;
            set
            {
                if (m_toggleShowSequenceItemsCmd == value)
                {
                    return;
                }
                m_toggleShowSequenceItemsCmd = value;
                OnPropertyChanged(nameof(ToggleShowSequenceItemsCommand));
            }
        }

        public IToggleCommand? ToggleShowValueTypesCommand
        {
            get => m_toggleShowValueTypesCmd;
            set
            {
                if (m_toggleShowValueTypesCmd == value)
                {
                    return;
                }
                m_toggleShowValueTypesCmd = value;
                OnPropertyChanged(nameof(ToggleShowValueTypesCommand));
            }
        }

        public ICommand? ClearSearchCommand
        {
            get => m_clearSearchCmd;
            set
            {
                if (m_clearSearchCmd == value)
                {
                    return;
                }
                m_clearSearchCmd = value;
                OnPropertyChanged(nameof(ClearSearchCommand));
            }
        }

        public ICommand? ClearPinnedCommand
        {
            get => m_clearPinnedCmd;
            set
            {
                if (m_clearPinnedCmd == value)
                {
                    return;
                }
                m_clearPinnedCmd = value;
                OnPropertyChanged(nameof(ClearPinnedCommand));
            }
        }

        public ICommand? PrevFrameCommand
        {
            get => m_prevFrameCmd;
            set
            {
                if (m_prevFrameCmd == value)
                {
                    return;
                }
                m_prevFrameCmd = value;
                OnPropertyChanged(nameof(PrevFrameCommand));
            }
        }

        public ICommand? NextFrameCommand
        {
            get => m_nextFrameCmd;
            set
            {
                if (m_nextFrameCmd == value)
                {
                    return;
                }
                m_nextFrameCmd = value;
                OnPropertyChanged(nameof(NextFrameCommand));
            }
        }

        public ICommand? CollapseCommand
        {
            get => m_collapseCmd;
            set
            {
                if (m_collapseCmd == value)
                {
                    return;
                }
                m_collapseCmd = value;
                OnPropertyChanged(nameof(CollapseCommand));
            }
        }

        #endregion Properties

        #region Constructors

        /// <summary>
        /// Keeps CanSearch notifications in step with CanInspect, since CanSearch is derived from
        /// it.
        /// </summary>
        protected VariablesAspect()
            : base(EqualityComparer<BaseScopeItem>.Default)
        {
            Bind(() => OnPropertyChanged(nameof(CanSearch)), this, nameof(CanInspect));
        }

        #endregion Constructors

        #region Public Methods

        public bool IsPinned(ExecExpression expression)
        {
            return IsWatching(expression);
        }

        public void Pin(ExecExpression expression)
        {
            BeginWatch(expression);
        }

        public void Unpin(ExecExpression expression)
        {
            EndWatch(expression);
        }

        public void UnpinAll()
        {
            EndWatch();
        }

        /// <summary>
        /// Expands every top-level item one level through its own TryExpand, then clears the
        /// preview.
        /// </summary>
        public void TryExpand()
        {
            m_items.ForEach(static i => i.TryExpand());
            OnScopeItemsChanged();
        }

        /// <summary>
        /// Collapses every top-level item along with its subtree.
        /// </summary>
        public void TryReduce()
        {
            m_items.ForEach(static i => i.TryReduce());
            OnScopeItemsChanged();
        }

        #endregion Public Methods

        #region Protected Methods

        /// <summary>
        /// Any change to the item set clears the preview.
        /// </summary>
        protected virtual void OnScopeItemsChanged()
        {
            Preview = null;
        }

        /// <summary>
        /// Modified markers are computed only when the selected frame is the one where execution
        /// last paused. Selecting any other stack frame passes a null previous frame, so nothing is
        /// flagged.
        /// </summary>
        protected virtual void OnCurrentFrameChanged(ExecFrame frame)
        {
            if (CanInspect)
            {
                var previous = frame.Equals(m_frameForNextPause) ? m_frameForRefresh : null;
                RefreshItems(frame, previous);
            }
        }

        protected virtual void BeginWatchAspect(IWatchExpressionAspect? watch)
        {
        }

        protected virtual void EndWatchAspect(IWatchExpressionAspect? watch)
        {
        }

        /// <summary>
        /// Subscribes to the call stack's PropertyChanged. The handler refreshes only on
        /// CurrentFrame changes.
        /// </summary>
        protected virtual void BeginCallStackAspect(ICallStackAspect? callstack)
        {
            if (callstack != null)
            {
                callstack.PropertyChanged += OnCallStackPropertyChanged;
            }
        }

        protected virtual void EndCallStackAspect(ICallStackAspect? callstack)
        {
            if (callstack != null)
            {
                callstack.PropertyChanged -= OnCallStackPropertyChanged;
            }
        }

        protected abstract ExecScopeItem CreateScopeItem(ScopeItemKind kind, bool expanded);
        protected abstract ExecScopeItem CreateScopeItem(ScopeItemKind kind, ExecValue value, bool expanded);

        protected abstract ExecValueItem CreateValueItem(ScopeItemKind kind, ExecValue value, bool isModified, Message message);
        protected abstract ExecVSlotItem CreateVSlotItem(ScopeItemKind kind, ExecSlot slot, bool isModified, Message message);

        /// <summary>
        /// A new session starts with no frame history, so the first refresh has nothing real to
        /// compare against.
        /// </summary>
        protected override void OnDebuggerAttached(Guid id, IExecTracer tracer)
        {
            base.OnDebuggerAttached(id, tracer);

            m_frameForRefresh = ExecFrame.Empty;
            m_frameForNextPause = ExecFrame.Empty;

            InvokeEvent(() => RefreshItems(m_frameForNextPause));
        }

        /// <summary>
        /// Clears frame history and search text, then rebuilds the tree for the detached state.
        /// </summary>
        protected override void OnDebuggerDetached(IExecTracer tracer)
        {
            base.OnDebuggerDetached(tracer);

            m_frameForRefresh = ExecFrame.Empty;
            m_frameForNextPause = ExecFrame.Empty;

            InvokeEvent(() =>
            {
                SetSearchTerm(string.Empty);
                RefreshItems(m_frameForNextPause);
            });
        }

        /// <summary>
        /// The refresh is queued through InvokeEvent. The two frame fields then shift: the previous
        /// pause's frame becomes the refresh baseline, and the current frame is remembered for the
        /// next pause.
        /// </summary>
        protected override void OnDebuggerPaused(IDebugControls controls)
        {
            base.OnDebuggerPaused(controls);

            InvokeEvent(() => RefreshItems(m_frameForNextPause));

            m_frameForRefresh = m_frameForNextPause;
            m_frameForNextPause = m_controls.Results.CurrentThread.CurrentFrame;
        }

        /// <summary>
        /// Drops all items directly without a rebuild, and forgets frame history.
        /// </summary>
        protected override void OnDebuggerReset(IDebugControls controls)
        {
            base.OnDebuggerReset(controls);

            m_frameForRefresh = ExecFrame.Empty;
            m_frameForNextPause = ExecFrame.Empty;

            m_items.Clear();
            OnScopeItemsChanged();
        }

        /// <summary>
        /// If a preview is already showing, a toggle from any item clears it rather than switching
        /// to that item.
        /// </summary>
        protected void OnItemPreviewToggled(ExecExprItem item)
        {
            if (Preview == null)
            {
                Preview = item;
                return;
            }
            Preview = null;
        }

        protected bool IsWatching(ExecExpression expression)
        {
            return m_watch?.IsWatching(expression) == true;
        }

        /// <summary>
        /// Pinning rebuilds the tree so that the expression appears among the pinned items and any
        /// frame slot with that expression leaves the frame list.
        /// </summary>
        protected void BeginWatch(ExecExpression expression)
        {
            m_watch?.BeginWatch(expression);
            RefreshItems(m_frameForRefresh);
            OnPropertyChanged(nameof(HasPinned));
        }

        protected void EndWatch(ExecExpression expression)
        {
            m_watch?.EndWatch(expression);
            OnWatchEnded();
        }

        protected void EndWatch()
        {
            m_watch?.EndWatch();
            OnWatchEnded();
        }

        /// <summary>
        /// After an unpin, pinned-only mode is switched off once no pins remain. That setter
        /// triggers a second refresh in that case.
        /// </summary>
        protected void OnWatchEnded()
        {
            RefreshItems(m_frameForRefresh);
            OnPropertyChanged(nameof(HasPinned));
            IncludePinnedOnly &= HasPinned;
        }

        /// <summary>
        /// Refreshes against the current thread's current frame. Nothing happens when no debug
        /// controls are attached.
        /// </summary>
        protected void RefreshItems(ExecFrame? previous)
        {
            if (m_controls == null)
            {
                return;
            }

            var frame = m_controls.Results.CurrentThread.CurrentFrame;
            RefreshItems(frame, previous);
        }

        /// <summary>
        /// Full rebuild. Expand states are captured and the frame's slots are grouped into scopes.
        /// Watch expressions are then evaluated, and the new top-level list is pinned items first,
        /// then scope and frame items. That last group is left out in pinned-only mode. The saved
        /// expand states are restored last.
        /// </summary>
        protected void RefreshItems(ExecFrame frame, ExecFrame? previous)
        {
            // A frame whose slots cannot be read is treated as having none, so only pinned items
            // remain.
            if (!frame.TryGetSlots(out var slots))
            {
                slots = Array.Empty<ExecSlot>();
            }

            var expandStates = new ExpandStates<BaseScopeItem>(new ScopeItemComparer());
            // Captured before m_items is replaced, keyed by ScopeItemComparer so new item objects
            // can be matched to old ones.
            GetExpandStates(expandStates, m_items);

            // Values are compared for modification only when the previous frame refers to the same
            // frame as the one being shown.
            var isSameFrame = previous != null && frame.Reference.References(previous.Reference.Uri);
            var scopeItems = new List<ExecValueItem>();
            var items = new List<BaseScopeItem>();

            if (CanInspect)
            {
                var hasSearch = HasSearchTerm;
                var moduleScope = default(ExecScopeItem);

                // The Module scope is created only when at least one public module slot exists.
                if (slots.Any(static s => (s.Id.Kind == ExecSlotKind.Module) && !s.Id.Access.HasFlag(ExecSlotAccess.Private)))
                {
                    moduleScope = CreateScopeItem(ScopeItemKind.Module, hasSearch);
                    items.Add(moduleScope);
                }

                var modulePrivateScope = default(ExecScopeItem);
                var hasModulePrivate = slots.Any(static s => (s.Id.Kind == ExecSlotKind.Module) && s.Id.Access.HasFlag(ExecSlotAccess.Private));

                if (m_includePrivates && hasModulePrivate)
                {
                    modulePrivateScope = CreateScopeItem(ScopeItemKind.ModulePrivate, hasSearch);
                    // The private module group is nested inside the Module scope rather than
                    // placed at top level.
                    moduleScope?.AddExprItem(modulePrivateScope);
                }

                var framePrivateScope = default(ExecScopeItem);
                var hasFramePrivate = slots.Any(static s => (s.Id.Kind == ExecSlotKind.Frame) && s.Id.Access.HasFlag(ExecSlotAccess.Private));

                if (m_includePrivates && hasFramePrivate)
                {
                    framePrivateScope = CreateScopeItem(ScopeItemKind.FramePrivate, hasSearch);
                    items.Add(framePrivateScope);
                }

                // Each slot is routed to its scope by GetSlotKind. Slots mapped to member kinds
                // match no case and are not added.
                foreach (var slot in slots)
                {
                    var kind = GetSlotKind(slot);
                    var modified = isSameFrame && frame.HasModified(slot, previous);

                    var ni = CreateVSlotItem(kind, slot, modified, GetValueMessage(slot));
                    // Under a search, PassesFilter may expand the item to check its children
                    // before it is kept or dropped.
                    if (hasSearch && !PassesFilter(ni))
                    {
                        continue;
                    }

                    var isWatching = m_watch?.IsWatching(slot.Expression) == true;

                    switch (kind)
                    {
                        case ScopeItemKind.ModulePrivate:
                            modulePrivateScope?.AddExprItem(ni);
                            break;
                        case ScopeItemKind.Module:
                            moduleScope?.AddExprItem(ni);
                            break;
                        case ScopeItemKind.FramePrivate:
                            framePrivateScope?.AddExprItem(ni);
                            break;
                        case ScopeItemKind.Frame:
                            // A frame slot that is also pinned is not listed twice. It appears
                            // only among the pinned items.
                            if (!isWatching)
                            {
                                items.Add(ni);
                            }
                            break;
                    }
                }
            }

            foreach (var expression in m_watch?.GetItems() ?? Enumerable.Empty<ExecExpression>())
            {
                ExecValueItem ni;

                // Pinned expressions stay listed even when inspection is off or evaluation fails.
                // They then show an error message instead of a value.
                if (CanInspect)
                {
                    if (frame.TryEval(expression, out var value))
                    {
                        var modified = isSameFrame && frame.HasModified(value, previous);

                        ni = CreateValueItem(ScopeItemKind.Expression, value, modified, GetValueMessage(value));
                    }
                    else
                    {
                        // A failed evaluation gets a fresh message id each refresh and is never
                        // marked modified.
                        var errored = ExecValue.Errored(expression);
                        var msg = new Message(Guid.NewGuid(), GetEvalErrorMessage(), MessageKind.Error);

                        ni = CreateValueItem(ScopeItemKind.Expression, errored, false, msg);
                    }
                }
                else
                {
                    var value = ExecValue.Missing(expression);
                    var msg = new Message(Guid.NewGuid(), GetMissingErrorMessage(), MessageKind.Error);

                    ni = CreateValueItem(ScopeItemKind.Expression, value, false, msg);
                }

                scopeItems.Add(ni);
            }

            // Pinned-only mode shows just the watch items. Otherwise the pinned items come first,
            // followed by the scope and frame items.
            if (m_includePinnedOnly)
            {
                m_items.ReplaceAny(scopeItems);
            }
            else
            {
                m_items.ReplaceAny(scopeItems.Concat<BaseScopeItem>(items));
            }

            // Restores expansion top-down, so a reopened parent creates its children before they
            // are checked.
            SetExpandStates(expandStates, m_items);
            OnScopeItemsChanged();
        }

        /// <summary>
        /// Factory used when a value expands into member slots. It returns false when there are no
        /// debug controls or when the slot fails the active search.
        /// </summary>
        protected bool TryCreateChildVarItem(ExecSlot slot, out ExecVSlotItem vi)
        {
            // The out parameter must be assigned before the early returns. Callers use it only
            // when the method returns true.
            vi = null !;

            if (m_controls == null)
            {
                return false;
            }

            var frame = m_controls.Results.CurrentThread.CurrentFrame;

            var kind = GetSlotKind(slot);
            // A member is flagged modified only when the current frame refers to the refresh
            // baseline frame and the slot changed since then.
            var modified = frame.Reference.References(m_frameForRefresh.Reference.Uri) && frame.HasModified(slot, m_frameForRefresh);

            vi = CreateVSlotItem(kind, slot, modified, GetValueMessage(slot));
            if (HasSearchTerm && !PassesFilter(vi))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Only errored values carry a message. The exception is attached when the value can supply
        /// one, otherwise a plain error message is used.
        /// </summary>
        protected Message GetValueMessage(ExecValue value)
        {
            if (value.Kind == ExecValueKind.Errored)
            {
                if (value.TryGetException(out var e))
                {
                    return new ErrorMessage(Guid.NewGuid(), GetEvalErrorMessage(), e);
                }
                return new Message(Guid.NewGuid(), GetEvalErrorMessage(), MessageKind.Error);
            }
            return Message.None;
        }

        protected abstract string GetMissingErrorMessage();
        protected abstract string GetEvalErrorMessage();

        /// <summary>
        /// Combines slot kind and the Private access flag into a scope kind. Member, property and
        /// item slots all map to Member kinds, and any other kind falls back to Frame.
        /// </summary>
        protected ScopeItemKind GetSlotKind(ExecSlot slot)
        {
            var isPrivate = slot.Id.Access.HasFlag(ExecSlotAccess.Private);

            switch (slot.Id.Kind)
            {
                case ExecSlotKind.Module: return isPrivate ? ScopeItemKind.ModulePrivate : ScopeItemKind.Module;
                case ExecSlotKind.Frame: return isPrivate ? ScopeItemKind.FramePrivate : ScopeItemKind.Frame;
                case ExecSlotKind.Member:
                case ExecSlotKind.Property:
                case ExecSlotKind.Item: return isPrivate ? ScopeItemKind.MemberPrivate : ScopeItemKind.Member;
                default: return ScopeItemKind.Frame;
            }
        }

        /// <summary>
        /// Only slots whose expression has at most two tokens are matched. Such a slot passes if
        /// its own identifier matches, or if expanding it yields a slot child that passes. Deeper
        /// expressions never pass. The expansion is a side effect, so a matching parent is left
        /// open.
        /// </summary>
        protected bool PassesFilter(ExecVSlotItem vi)
        {
            if (vi.Slot.Expression.Tokens.Length <= 2)
            {
                if (PassesFilter(vi.Slot))
                {
                    return true;
                }

                vi.TryExpand();

                return vi.Children.OfType<ExecVSlotItem>().Any(c => PassesFilter(c));
            }

            return false;
        }

        /// <summary>
        /// Case-insensitive substring match of the identifier against the lowercase, trimmed term.
        /// For example, term " Pt " becomes "pt" and matches identifier "MyPoint".
        /// </summary>
        protected bool PassesFilter(ExecSlot slot)
        {
            return slot.Id.Identifier.ToLower().Contains(m_filterTerm);
        }

        /// <summary>
        /// Walks the new tree and expands every item whose matched old counterpart was expanded.
        /// The walk then descends into the children that the expansion just produced.
        /// </summary>
        protected void SetExpandStates(IExpandStates<BaseScopeItem> states, IEnumerable<BaseScopeItem> items)
        {
            foreach (var item in items)
            {
                if (states.TryGetExpanded(item, out bool expanded) && expanded)
                {
                    item.TryExpand();
                }

                SetExpandStates(states, item.Children);
            }
        }

        /// <summary>
        /// Updates the stored term and its matching form and raises notifications. It does not
        /// refresh, so callers must rebuild the tree afterwards.
        /// </summary>
        protected void SetSearchTerm(string value)
        {
            m_searchTerm = value ?? string.Empty;
            m_filterTerm = m_searchTerm.ToLower().Trim();

            OnPropertyChanged(nameof(SearchTerm));
            OnPropertyChanged(nameof(HasSearchTerm));
        }

        /// <summary>
        /// Only a change of the selected frame triggers a refresh. A null frame is ignored.
        /// </summary>
        protected void OnCallStackPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ICallStackAspect.CurrentFrame))
            {
                var frame = m_callstack?.CurrentFrame;
                if (frame != null)
                {
                    OnCurrentFrameChanged(frame);
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Setting Watch to null runs EndWatchAspect on the current watch aspect and leaves
                // m_watch null, which later members tolerate through null-conditional access.
                Watch = null !;
            }
            base.Dispose(disposing);
        }

        #endregion Protected Methods

        #region Serialization

        /// <summary>
        /// Restored flags are written to the fields directly, without change notifications. The
        /// tree is rebuilt only if a flag that changes its contents was read.
        /// </summary>
        public override void Read(IReader reader)
        {
            base.Read(reader);

            var refresh = false;

            if (reader.TryReadBoolean("includePrivateScope", out var includePrivateScope))
            {
                m_includePrivates = includePrivateScope;
                refresh = true;
            }

            // The stored key "showSlotTypes" feeds ShowTypes, and "showSlotValueTypes" feeds
            // ShowSlotTypes. These key names must stay matched with Write.
            if (reader.TryReadBoolean("showSlotTypes", out var showSlotTypes))
            {
                m_showTypes = showSlotTypes;
            }

            if (reader.TryReadBoolean("showSlotValueTypes", out var showSlotValueTypes))
            {
                m_showSlotTypes = showSlotValueTypes;
            }

            if (reader.TryReadBoolean("showSequenceItems", out var showSequenceItems))
            {
                m_showSequenceItems = showSequenceItems;
                refresh = true;
            }

            if (refresh)
            {
                RefreshItems(m_frameForRefresh);
            }
        }

        /// <summary>
        /// Only non-default values are written: the three flags that default to off are stored when
        /// on, and ShowSequenceItems, which defaults to on, is stored only when off.
        /// </summary>
        public override void Write(IWriter writer)
        {
            base.Write(writer);

            if (m_includePrivates)
            {
                writer.WriteBoolean("includePrivateScope", m_includePrivates);
            }

            if (m_showTypes)
            {
                writer.WriteBoolean("showSlotTypes", m_showTypes);
            }

            if (m_showSlotTypes)
            {
                writer.WriteBoolean("showSlotValueTypes", m_showSlotTypes);
            }

            if (!m_showSequenceItems)
            {
                writer.WriteBoolean("showSequenceItems", m_showSequenceItems);
            }
        }

        #endregion Serialization
    }
}
