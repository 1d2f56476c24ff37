/*
 * Shows a call stack model's tree of tasks and frames in a single-selection tree grid, with header
 * buttons bound to the model's context-locking and collapse commands. The model arrives as the
 * DataContext. Bindings feed the title, the context id and the tree store from it. The control
 * also keeps the model to follow its tree's CollectionChanged event, and moves that subscription
 * whenever a different model is assigned. Tree expand and collapse events go to each item's
 * TryExpand and TryReduce, and the selected item is written back to the model. Rows are painted by
 * ItemDrawable instances made by ItemCell; over a row's lock hitbox they show the model's
 * task-lock tip, and a click there toggles the context's lock instead of expanding the row.
 */
using System;
using System.Linq;
using Eto.Drawing;
using Eto.Forms;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;

using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.UI;

namespace RhinoCodeEditor.Components
{
    public class EditorCallStack : ConsoleTreeTray<IEditorCallStack>
    {
        /// <summary>
        /// The only column's cell, kept so that later theme and task-lock tip changes can be pushed
        /// to it.
        /// </summary>
        protected readonly ItemCell m_dataCell;
        /// <summary>
        /// The model whose Tree CollectionChanged event is currently subscribed, or null when there
        /// is none; it is compared by reference to skip re-subscribing.
        /// </summary>
        protected IEditorCallStack m_cachedvm;

        public EditorCallStack()
            : base()
        {
            #region UI

            // Each tray item is inserted at index 0, so later inserts land in front: after all
            // three calls the left tray reads collapse, toggle, separator.
            m_header.LeftTray.InsertSeparatorToTray(0, true)
            .ThemeBinding.Bind(this, t => t.Theme);

            var toggle = new ToggleButton(true);

            // The toggle's command is looked up on whatever IEditorCallStack is the data context.
            toggle.CommandBinding
            .BindDataContext<IEditorCallStack>(m => m.ToggleLockingContextsCommand);

            toggle.ThemeBinding.Bind(this, t => t.Theme);

            m_header.LeftTray.InsertToTray(0, toggle, false);

            var collapse = new PushButton(true);

            collapse.CommandBinding
            .BindDataContext<IEditorCallStack>(m => m.CollapseCommand);

            collapse.ThemeBinding.Bind(this, t => t.Theme);

            m_header.LeftTray.InsertToTray(0, collapse, false);

            m_dataCell = new ItemCell(m_tree);
            m_tree.Columns.Add(m_dataCell.CreateColumn());

            // With single selection, OnSelectedChanged sees at most one selected item.
            m_tree.AllowMultipleSelection = false;

            m_tree.DataStoreBinding.BindDataContext<IEditorCallStack>(m => m.Tree);

            m_tree.Expanded += OnTreeExpanded;
            m_tree.Collapsed += OnTreeReduced;

            // The tip flows one way: the model's TaskLockTip goes to SetTaskLockTip, then to
            // m_dataCell, then to every drawable bound in BindDrawable, where it becomes the
            // tooltip over the lock hitbox.
            this.BindDataContext(
                Binding.Delegate<EditorCallStack, string>(null, SetTaskLockTip),
                Binding.Property<IEditorCallStack, string>(m => m.TaskLockTip));

            #endregion

            #region Connections

            TitleBinding.BindDataContext<IEditorCallStack>(m => m.Title);
            ShowContextIdBinding.BindDataContext<IEditorCallStack>(m => m.RunContext.TrackContextId);
            HasNewContextBinding.BindDataContext<IEditorCallStack>(m => m.RunContext.HasNewContext);
            ContextIdBinding.BindDataContext<IEditorCallStack>(m => m.RunContext.ContextId);

            #endregion
        }

        protected override void OnSelectedChanged(EventArgs e)
        {
            IEditorCallStack model = GetModel();
            // With no model there is nothing to write the selection to.
            if (model is null) return;

            // Takes the first selected call stack item, or null when the selection is empty or
            // holds something else, so clearing the tree selection also clears the model's.
            model.Selected = m_tree.SelectedItems
                .OfType<ICallStackItem>()
                .FirstOrDefault();

        }

        protected override void OnDataContextChanged(EventArgs e)
        {
            base.OnDataContextChanged(e);

            // Any other context, null included, falls to the else branch and releases the cached
            // model.
            if (DataContext is IEditorCallStack vm)
            {
                // Reassigning the same model returns early, so its handler is not detached and
                // attached again.
                if (vm == m_cachedvm) return;

                // The old model is released before the new one is cached, so only one model's tree
                // has this control's handler attached.
                DropVM();
                CacheVM(vm);
            }

            else DropVM();
        }

        protected override void OnThemeChanged()
        {
            base.OnThemeChanged();

            // Passes the new theme on to the column cell so the rows can use it.
            m_dataCell.Theme = Theme;
        }

        protected virtual void OnTreeExpanded
            (object sender, TreeGridViewItemEventArgs e)
        {
            // Exceptions from the item are logged rather than rethrown, so a failing expansion
            // does not escape the tree's event handler.
            try
            {
                // Only items that report IsExpandable are asked to expand; other nodes are
                // ignored.
                if (e.Item is ICallStackItem item && item.IsExpandable)
                {
                    item.TryExpand();
                }
            }
            catch (Exception error)
            {
                RhinoCode.Logger.Error
                    ($"Error expanding callstack tree item | {error}");
            }
        }

        protected virtual void OnTreeReduced
            (object sender, TreeGridViewItemEventArgs e)
        {
            try
            {
                // TryReduce is called only on items that still report Expanded.
                if (e.Item is ICallStackItem item && item.Expanded)
                {
                    item.TryReduce();
                }
            }
            catch (Exception error)
            {
                RhinoCode.Logger.Error
                    ($"Error reducing callstack tree item  | {error}");
            }

        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Detaches the tree handlers so the tree no longer calls into this control once it
                // is disposed.
                m_tree.Collapsed -= OnTreeReduced;
                m_tree.Expanded -= OnTreeExpanded;
            }

            base.Dispose(disposing);
        }

        private void CacheVM(IEditorCallStack vm)
        {
            m_cachedvm = vm;
            // Must be paired with DropVM on every model change, or handlers would pile up on old
            // models' trees.
            m_cachedvm.Tree.CollectionChanged += OnModelDataExpanded;
        }
        private void DropVM()
        {
            // The null check lets DropVM run on the first assignment and run again without harm.
            if (m_cachedvm is not null)
            {
                m_cachedvm.Tree.CollectionChanged -= OnModelDataExpanded;
                m_cachedvm = null;
            }
        }

        private void SetTaskLockTip(EditorCallStack ec, string t)
        {
            // The cell passes the tip on to every drawable bound to it.
            m_dataCell.TaskLockTip = t;
        }


        /// <summary>
        /// Paints one row and tracks whether the pointer is over that row's lock hitbox; the hover
        /// state chooses the tooltip and decides whether a click toggles the context lock.
        /// </summary>
        protected class ItemDrawable : TreeItemDrawable<ICallStackItem>
        {
            protected bool m_showLock;
            protected bool m_locked;

            /// <summary>
            /// True while the pointer lies inside m_taskLockHitbox.
            /// </summary>
            protected bool m_taskLockHover;

            public BindableBinding<ItemDrawable, string> TaskLockTipBinding
            {
                get
                {
                    // Each get creates a new binding to TaskLockTip; ItemCell binds it to its own
                    // property in BindDrawable.
                    return new BindableBinding<ItemDrawable, string>
                        (this, Binding.Property<string>(nameof(TaskLockTip)));
                }
            }

            public string TaskLockTip
            {
                get { return m_taskLockTip; }
                set
                {
                    // Null is stored as empty, and the change event fires only when the text
                    // differs, so repeated identical updates raise nothing.
                    var val = value ?? string.Empty;
                    if (m_taskLockTip != val)
                    {
                        m_taskLockTip = val;
                        OnPropertyChanged(nameof(TaskLockTip));
                    }
                }
            }
            protected string m_taskLockTip = string.Empty;

            /// <summary>
            /// The lock glyph's area in this drawable's coordinates; an empty rectangle contains no
            /// point, so hover stays false while it is empty.
            /// </summary>
            protected RectangleF m_taskLockHitbox = RectangleF.Empty;

            public ItemDrawable(TreeGridView tree) : base(tree)
            {
                // When the lock's visibility changes, the old hitbox no longer applies, so it is
                // emptied and the row repainted.
                this.BindDataContext(
                    Binding.Delegate<ItemDrawable, bool>
                        (null, (d, v) => { m_taskLockHitbox = RectangleF.Empty; Invalidate(); }),
                    Binding.Property<ICallStackContextItem, bool>
                        (m => m.IsShowingContextLock));


                // A change in lock state only needs a repaint.
                this.BindDataContext(
                    Binding.Delegate<ItemDrawable, bool>
                        (null, (d, v) => Invalidate()),
                    Binding.Property<ICallStackContextItem, bool>
                        (m => m.IsLockedContext));
            }

            protected override void OnSizeChanged(EventArgs e)
            {
                base.OnSizeChanged(e);
                // Skips zero-sized layouts; otherwise hover is checked again against the current
                // pointer, since a resize can move the hitbox under a pointer that has not moved.
                if (Size.Width > 0 && Size.Height > 0)
                {
                    if (DataContext is not null)
                    {
                        var m = Mouse.Position;
                        // Converts the screen position to local coordinates to match the hitbox.
                        var l = PointFromScreen(m);

                        m_taskLockHover = m_taskLockHitbox.Contains(l);
                    }
                    else m_taskLockHover = false;
                }
            }
            protected override void OnMouseMove(MouseEventArgs e)
            {
                base.OnMouseMove(e);

                m_taskLockHover = m_taskLockHitbox.Contains(e.Location);

                // Over the lock the tip is shown; anywhere else the item's description is shown,
                // or no tooltip when no item is bound.
                if (m_taskLockHover) ToolTip = m_taskLockTip;
                else ToolTip = Item?.Description;

                Invalidate();
            }
            protected override void OnMouseLeave(MouseEventArgs e)
            {
                base.OnMouseLeave(e);
                m_taskLockHover = false;

                ToolTip = null;

                Invalidate();
            }

            /// <summary>
            /// Down and up work as a pair: mouse down only marks the event handled, and the lock is
            /// toggled on mouse up.
            /// </summary>
            protected override void OnMouseDown(MouseEventArgs e)
            {
                base.OnMouseDown(e);

                if (m_taskLockHover)
                {
                    // We don't want the tree to expand/reduce
                    e.Handled = true;
                }
            }

            protected override void OnMouseUp(MouseEventArgs e)
            {
                base.OnMouseUp(e);

                if (m_taskLockHover)
                {
                    // Only context items toggle; task and frame rows ignore clicks on the hitbox.
                    if (Item is ICallStackContextItem context)
                    {
                        context.IsLockedContext = !context.IsLockedContext;
                        Invalidate();
                    }
                }

            }

            /// <summary>
            /// Maps the task state to a task icon, and any state not listed falls back to the
            /// awaiting icon; returns whatever the theme lookup reports.
            /// </summary>
            protected bool TryGetIcon(ICallStackItem item, out Icon icon)
            {
                var @case = item.State;

                var ic = @case switch
                {
                    CallStackTaskState.PausedOnBreakPoint => Icons.TaskPausedOnBreakPoint,
                    CallStackTaskState.Paused => Icons.TaskPaused,
                    CallStackTaskState.CompletedErrored => Icons.TaskCompletedErrored,
                    CallStackTaskState.Completed => Icons.TaskCompleted,
                    CallStackTaskState.Stopped => Icons.TaskStopped,
                    CallStackTaskState.Disconnected => Icons.TaskDisconnected,
                    CallStackTaskState.Awaiting => Icons.TaskAwaiting,
                    _ => Icons.TaskAwaiting
                };

                return Theme.TryGetIcon(ic, out icon, IconStyle.Default);
            }

            /// <summary>
            /// Frames that are not current keep the plain stack icon, as does a current frame whose
            /// parent is not a call stack item; otherwise the current frame follows its task's
            /// state, so a task PausedOnBreakPoint gives FramePausedOnBreakPoint.
            /// </summary>
            protected bool TryGetIcon(ICallStackFrameItem item, out Icon icon)
            {
                var ic = Icons.FrameStack;

                if (item.IsCurrent)
                {
                    if (item.Parent is ICallStackItem task)
                    {
                        ic = task.State switch
                        {
                            CallStackTaskState.PausedOnBreakPoint => Icons.FramePausedOnBreakPoint,
                            CallStackTaskState.Paused => Icons.FramePaused,
                            CallStackTaskState.CompletedErrored => Icons.FrameCompletedErrored,
                            CallStackTaskState.Completed => Icons.FrameCompleted,
                            CallStackTaskState.Stopped => Icons.FrameStopped,
                            CallStackTaskState.Disconnected => Icons.FrameDisconnected,
                            CallStackTaskState.Awaiting => Icons.FrameAwaiting,
                            _ => Icons.FrameAwaiting
                        };
                    }

                }

                return Theme.TryGetIcon(ic, out icon, IconStyle.Default);
            }


        }

        /// <summary>
        /// Column cell that creates an ItemDrawable for each row and holds the task-lock tip they
        /// all share.
        /// </summary>
        protected class ItemCell :
            TreeItemCell<ItemDrawable, ICallStackItem>
        {
            public string TaskLockTip
            {
                get { return m_taskLockTip; }
                set
                {
                    var val = value ?? string.Empty;
                    if (m_taskLockTip != val)
                    {
                        m_taskLockTip = val;
                        OnPropertyChanged(nameof(TaskLockTip));
                    }
                }
            }
            protected string m_taskLockTip = string.Empty;

            public ItemCell(TreeGridView tree) : base(tree) { }

            /// <summary>
            /// Each row gets its own drawable over the same tree.
            /// </summary>
            protected override ItemDrawable CreateDrawable()
                => new ItemDrawable(m_tree);

            protected override void BindDrawable
                (ItemDrawable drawable, CellEventArgs args)
            {
                base.BindDrawable(drawable, args);

                // Because every drawable is bound to the cell's tip, a later change reaches all
                // rows without walking them.
                drawable.TaskLockTipBinding
                .Bind(this, c => c.TaskLockTip);
            }
        }
    }
}
