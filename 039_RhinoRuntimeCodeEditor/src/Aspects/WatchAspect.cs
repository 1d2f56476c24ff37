/*
 * Keeps a list of watched expressions, each wrapped in an item that pairs the expression with the
 * value it had when it was added. BeginWatch evaluates the expression in the current frame of the
 * current thread and asks the subclass, through CreateItem, to build the item. EndWatch and a
 * debugger reset remove items, and each change ends with OnWatchItemsChanged. Seen through
 * IListAspect<ExecExpression>, the same list is bare expressions; items expand and reduce as a
 * tree.
 */
using Rhino.Runtime.Code.Execution;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Runtime.Code.Editor.Aspects
{
    //- this aspect does NOT implement IControlsAspect ⟘
    //- this aspect does NOT implement IBindingsAspect ⟘
    //- this aspect does deal with projection of results
    //  and formulate context for evaluations and tooltips,
    //- this aspect does deal with code context projections
    //  and what code should be compiled,
    //- this aspect does NOT handle error transports,
    public abstract class WatchAspect :
        DebugAspect<WatchAspect.WatchItem, IWatchItem>,
        IWatchAspect
    {
        /// <summary>
        /// Items are compared with the default WatchItem comparer; lookups by expression do not use
        /// it and go through TryFind.
        /// </summary>
        public WatchAspect()
            : base(EqualityComparer<WatchItem>.Default)
        { }

        #region IListAspect

        /// <summary>
        /// Projects each WatchItem wrapper to its ExecExpression.
        /// </summary>
        IEnumerable<ExecExpression> IListAspect<ExecExpression>.CastEnumerable()
            => this.GetItems().Select(i => i.Expression);

        /// <summary>
        /// Same projection as CastEnumerable: callers of the expression-typed list get each item's
        /// Expression in list order.
        /// </summary>
        IEnumerable<ExecExpression> IListAspect<ExecExpression>.GetItems()
            => this.GetItems().Select(i => i.Expression);

        /// <summary>
        /// Looks the wrapper up by index and returns only its expression, dropping the evaluated
        /// value.
        /// </summary>
        ExecExpression IListAspect<ExecExpression>.GetItemAt(int index)
            => this.GetItemAt(index).Expression;

        #endregion

        #region implementors

        /// <summary>
        /// Subclasses build the concrete item; value is null when the expression could not be
        /// evaluated in the current frame.
        /// </summary>
        protected abstract WatchItem CreateItem(
                        ExecExpression expression, ExecValue value);

        /// <summary>
        /// Hook run after each change this class makes to the item list; the base does nothing.
        /// </summary>
        protected virtual void OnWatchItemsChanged() { }

        #endregion

        /// <summary>
        /// Linear search through TryFind, comparing expressions with Equals.
        /// </summary>
        public bool IsWatching(ExecExpression expression)
        {
            WatchItem resItem;
            return TryFind(expression, out resItem);
        }
        public void BeginWatch(ExecExpression expression)
        {
            // Without debugger controls there is no frame to evaluate in, so nothing is added and
            // no change is raised.
            if (m_controls == null) return;

            // A failed evaluation still adds the watch, with a null value, so the expression stays
            // listed.
            if (m_controls.Results
                .CurrentThread
                .CurrentFrame
                .TryEval(expression, out var value))
            {
                this.m_items.Add(
                    this.CreateItem(expression, value));
            }
            else
            {
                this.m_items.Add(
                    this.CreateItem(expression, null));
            }
            this.OnWatchItemsChanged();
        }
        /// <summary>
        /// Removes only the first item whose expression matches; if none does, the list is
        /// untouched and no change is raised.
        /// </summary>
        public void EndWatch(ExecExpression expression)
        {
            WatchItem resItem;
            if (TryFind(expression, out resItem))
            {
                this.m_items.Remove(resItem);
                this.OnWatchItemsChanged();
            }
        }
        /// <summary>
        /// Drops every watch and raises the change hook even when the list was already empty.
        /// </summary>
        public void EndWatch()
        {
            this.m_items.RemoveAny();
            this.OnWatchItemsChanged();
        }

        /// <summary>
        /// Base reset runs first, then all watches are cleared, so no watch carries over a debugger
        /// reset.
        /// </summary>
        protected override void
            OnDebuggerReset(Execution.Debugging.IDebugControls controls)
        {
            base.OnDebuggerReset(controls);
            this.m_items.Clear();
            this.OnWatchItemsChanged();
        }

        /// <summary>
        /// Returns the first item whose Expression equals the given one; item is null when none
        /// matches.
        /// </summary>
        protected bool TryFind(ExecExpression expression, out WatchItem item)
        {
            item = null;
            foreach (var i in this.m_items)
            {
                if (i.Expression.Equals(expression))
                {
                    item = i; return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Wraps one watched expression with its value and tree state; both are fixed at
        /// construction.
        /// </summary>
        public abstract class WatchItem : DebugItem, IWatchItem
        {
            #region fields

            protected readonly WatchAspect m_model;
            protected bool m_modified;
            protected bool m_hasExpanded;

            #endregion

            #region props

            public ExecExpression Expression { get; }
            public ExecValue Value { get; }

            #endregion

            #region props

            public bool IsModified
            {
                get => this.m_modified;
                // Raises a property change only when the value actually differs.
                protected set
                {
                    if (m_modified != value)
                    {
                        m_modified = value;
                        OnPropertyChanged(nameof(IsModified));
                    }
                }
            }
            #endregion

            #region ctor

            public WatchItem(WatchAspect model,
                ExecExpression expression, ExecValue value)
            {
                this.m_model = model;
                this.Expression = expression;
                this.Value = value;
            }

            #endregion

            #region public methods

            /// <summary>
            /// Does nothing for items that are not expandable; otherwise picks TryReduce or
            /// TryExpand from the current Expanded state.
            /// </summary>
            public System.Threading.Tasks.Task TryToggleExpand()
            {
                if (this.IsExpandable)
                {
                    if (this.Expanded)
                    {
                        return this.TryReduce();
                    }
                    else
                    {
                        return this.TryExpand();
                    }
                }
                return System.Threading.Tasks.Task.CompletedTask;
            }

            /// <summary>
            /// The base version completes at once without changing state.
            /// </summary>
            public virtual System.Threading.Tasks.Task TryExpand()
            {
                return System.Threading.Tasks.Task.CompletedTask;
            }

            public virtual System.Threading.Tasks.Task TryReduce()
            {
                // Children are reduced first, recursively, before this item collapses; the tasks
                // they return are not awaited.
                this.m_childs.ForEach(c => c.TryReduce());
                this.Expanded = false;
                return System.Threading.Tasks.Task.CompletedTask;
            }

            /// <summary>
            /// After freezing, IsExpandable is false, so TryToggleExpand does nothing on this item.
            /// </summary>
            public virtual void Freeze()
            {
                this.DropChildren();
                IsExpandable = false;
                Expanded = false;
            }

            #endregion
        }
    }
}
