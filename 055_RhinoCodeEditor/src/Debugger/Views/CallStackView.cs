/*
 * Shows a debugger call stack as a tree of debug contexts, threads and frames, and draws each row
 * with a custom control. On each debug update, OnDebugUpdated rebuilds the tree from the debug
 * results. It keeps only contexts relevant to the current code, and CreateItem shapes each context
 * by how many threads it has. ItemCell gives every row an ItemDrawable bound to the row item and
 * its selection state. The drawable paints state icons, an optional lock toggle and text, and a
 * lock click is routed back through ToggleContextLock to raise ContextLockToggled.
 * ItemDrawable.UpdateTheme must run before painting, because icons, colours and icon size are
 * static and start empty or zero.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;

using Eto.Drawing;
using Eto.Forms;

using RhinoCodeEditor.Components;
using RhinoCodeEditor.Controls;
using RhinoCodeEditor.Themes;

using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Execution.Debugging;
using Rhino.UI;

namespace RhinoCodeEditor.Debugger.Views;

sealed class CallStackView : DebuggerItemView<DebuggerViewItem, TreeGridItem>
{
    #region Events

    /// <summary>
    /// Raised with the thread and frame to inspect, or with ExecThread.Empty and ExecFrame.Empty
    /// when nothing usable is selected.
    /// </summary>
    public event CallStackViewStackFrameSelectionChanged StackFrameSelectionChanged;
    /// <summary>
    /// Raised with the context whose lock icon was clicked; this view does not change the lock
    /// itself, and the listener is expected to call RefreshLocks.
    /// </summary>
    public event CallStackViewContextLockToggled ContextLockToggled;

    #endregion

    #region CallStackView

    /// <summary>
    /// The single column that holds every row; Expand lets it fill the grid width, and the drawable
    /// right-aligns thread names and positions against that width.
    /// </summary>
    readonly GridColumn _callStackColumn = new()
    {
        AutoSize = false,
        Resizable = false,
        Editable = false,
        Expand = true
    };

    public CallStackView()
    {
        // Each drawable created by the cell gets ToggleContextLock, so a lock click in any row
        // ends up as this view's ContextLockToggled event.
        _callStackColumn.DataCell = new ItemCell(ToggleContextLock);
        Columns.Add(_callStackColumn);
    }

    /// <summary>
    /// Only the top-level context items are touched; their IsShowingContextLock is two-way bound to
    /// the drawable, so the row repaints without a reload.
    /// </summary>
    public void RefreshLocksVisibility(bool showLocks)
    {
        foreach (DebugContextItem ctx in m_root.Children.OfType<DebugContextItem>())
            ctx.IsShowingContextLock = showLocks;
    }

    /// <summary>
    /// Sets both lock flags on every top-level context; a context counts as locked when its
    /// identity appears in lockedContexts, and an empty sequence unlocks all of them.
    /// </summary>
    public void RefreshLocks(IEnumerable<ContextIdentity> lockedContexts, bool showLocks)
    {
        foreach (DebugContextItem ctx in m_root.Children.OfType<DebugContextItem>())
        {
            ctx.IsShowingContextLock = showLocks;
            ctx.IsLockedContext = lockedContexts.Contains(ctx.Context);
        }
    }

    public override void View(Code code, IDebugControls controls)
    {
        OnDebugUpdated(code, controls);
    }

    public override void OnDebugStarted(Code code, IDebugControls controls)
    {
        Clear();
    }

    /// <summary>
    /// Rebuilds the whole tree each time, so items from an earlier update are never reused and
    /// expansion state comes only from CreateItem.
    /// </summary>
    public override void OnDebugUpdated(Code code, IDebugControls controls)
    {
        // Cleared before the run check, so an update with no runs still leaves an empty tree once
        // ReloadData runs.
        m_root.Children.Clear();

        IDebugData results = controls.Results;
        int runs = results.GetRunCount();
        if (runs <= 0)
        {
            ReloadData();
            return;
        }

        // OrderBy followed by Reverse lists contexts from the greatest to the smallest by their
        // own ordering.
        ContextIdentity[] contexts = results
            .GetContexts(runs)
            .OrderBy(c => c)
            .Reverse()
            .ToArray();

        foreach (ContextIdentity ctxId in GetCodeContexts(results, runs, contexts, code))
        {
            // Threads are read again here for each kept context and copied into an array, because
            // CreateItem chooses its layout from the thread count.
            DebugContextItem ctx = CreateItem(controls.State, results, ctxId, [.. results.GetThreads(runs, ctxId)]);
            m_root.Children.Add(ctx);
        }

        ReloadData();
    }

    /// <summary>
    /// Stopping rebuilds instead of clearing, so the final state of each context stays visible.
    /// </summary>
    public override void OnDebugStopped(Code code, IDebugControls controls)
    {
        OnDebugUpdated(code, controls);
    }

    public override void UpdateTheme()
    {
        // The drawable's colours and icons are static and shared by every row, so one static
        // refresh updates all rows at once.
        base.UpdateTheme();
        ItemDrawable.UpdateTheme();
    }

    /// <summary>
    /// Turns tree selection into StackFrameSelectionChanged; a null or unknown selection reports
    /// Empty thread and frame.
    /// </summary>
    protected override void OnSelectionChanged(EventArgs e)
    {
        base.OnSelectionChanged(e);
        if (SelectedItem is not DebuggerViewItem item)
        {
            OnThreadOrFrameDeselected();
            return;
        }

        // For a task item, its first child stands in for it. For example, a single-thread context
        // reports its first frame, and a multi-thread context reports its first thread item. If
        // the task has no children, the item itself is passed on, which fires no event unless it
        // is a thread or frame item.
        if (SelectedItem is DebugTaskItem taskItem
            && taskItem.Children.FirstOrDefault() is DebuggerViewItem childItem)
            OnThreadOrFrameSelected(childItem);
        else
            OnThreadOrFrameSelected(item);
    }

    void ToggleContextLock(ContextIdentity contextId)
    {
        ContextLockToggled?.Invoke(contextId);
    }

    void OnThreadOrFrameSelected(DebuggerViewItem item)
    {
        switch (item)
        {
            // A thread reports its current frame, falling back to ExecFrame.Empty when it has
            // none.
            case DebugThreadItem ti:
                StackFrameSelectionChanged?.Invoke(
                    ti.Thread, ti.Thread.CurrentFrame ?? ExecFrame.Empty);
                return;
            case DebugFrameItem fi:
                StackFrameSelectionChanged?.Invoke(fi.Thread, fi.Frame);
                return;
        }
    }

    void OnThreadOrFrameDeselected()
    {
        StackFrameSelectionChanged?.Invoke(ExecThread.Empty, ExecFrame.Empty);
    }

    #endregion

    #region Internals

    /// <summary>
    /// Lazily yields each context at most once; the break after each yield stops checking further
    /// threads of that context. A context is kept if any thread has no frames, or has one frame
    /// while its current frame is Empty, or has a frame whose reference points at the code's Uri. A
    /// context with no threads is never yielded.
    /// </summary>
    static IEnumerable<ContextIdentity> GetCodeContexts(
        IDebugData results,
        int runs,
        IEnumerable<ContextIdentity> contexts,
        Code code)
    {
        foreach (ContextIdentity context in contexts)
        {
            foreach (ExecThread thread in results.GetThreads(runs, context))
            {
                if (thread.Frames.Length == 0)
                {
                    yield return context;
                    break;
                }

                if (thread.Frames.Length == 1 && thread.CurrentFrame == ExecFrame.Empty)
                {
                    yield return context;
                    break;
                }

                if (thread.Frames.Any(f => f.Reference.References(code.Uri)))
                {
                    yield return context;
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Picks the tree shape by thread count. Zero threads gives a childless context item. One
    /// thread gives a context item whose children are the frames directly. More threads give a
    /// context item with one thread item per thread, each holding that thread's frames. An item is
    /// expanded only when its state is PausedOnBreakPoint.
    /// </summary>
    static DebugContextItem CreateItem(
        DebugControlsState controlState,
        IDebugData results,
        ContextIdentity context,
        ExecThread[] threads)
    {
        bool running = results.IsRunning(context);
        bool isCurrentContext = results.CurrentContext == context;

        switch (threads.Length)
        {
            case 0:
            {
                // With no thread to inspect, the state comes only from the controller state and
                // whether the context is still running.
                DebugTaskState state = GetTaskState(controlState, running);
                string description = state switch
                {
                    DebugTaskState.Disconnected => Localization.LocalizeString("Disconnected before being executed", 32),
                    DebugTaskState.Stopped => Localization.LocalizeString("Stopped before being executed", 31),
                    _ => Localization.LocalizeString("Waiting to be executed. Debugger is connected", 33)
                };
                return new DebugContextGenericItem(context, state, isCurrentContext)
                {
                    Description = description,
                    Expanded = false
                };
            }
            case 1:
            {
                ExecThread thread = threads[0];
                // The single thread counts as current when the context is the current context.
                DebugTaskState state = GetTaskState(controlState, thread, isCurrentContext);
                // GetTaskState for a thread returns only seven states, and the five listed here
                // leave Paused and PausedOnBreakPoint for GetDescription.
                string description = state switch
                {
                    DebugTaskState.Stopped => Localization.LocalizeString("Stopped", 34),
                    DebugTaskState.Disconnected => Localization.LocalizeString("Disconnected", 102),
                    DebugTaskState.Awaiting => Localization.LocalizeString("Not Started", 103),
                    DebugTaskState.CompletedErrored => Localization.LocalizeString("Completed with errors", 106),
                    DebugTaskState.Completed => Localization.LocalizeString("Completed", 107),
                    _ => GetDescription(thread.Id, state)
                };
                DebugContextThreadItem ctx = new(context, state, thread, isCurrentContext)
                {
                    Description = description,
                    Expanded = DebugTaskState.PausedOnBreakPoint == state
                };

                // Only the first frame in thread.Frames is flagged current in this layout, unlike
                // the multi-thread branch, which compares each frame with CurrentFrame.
                bool currFrame = true;
                foreach (ExecFrame frame in thread.Frames)
                {
                    ctx.Children.Add(new DebugFrameItem(thread, frame, currFrame));
                    currFrame = false;
                }

                return ctx;
            }
            default:
            {
                DebugTaskState state = GetTaskState(controlState, threads);
                string description = state switch
                {
                    DebugTaskState.Stopped => Localization.LocalizeString("Stopped", 306),
                    DebugTaskState.Disconnected => Localization.LocalizeString("Disconnected", 307),
                    DebugTaskState.Awaiting => Localization.LocalizeString("Not Started", 367),
                    DebugTaskState.CompletedErrored => Localization.LocalizeString("Completed with errors in at least one thread", 368),
                    DebugTaskState.Completed => Localization.LocalizeString("Completed on all threads", 382),
                    _ => Localization.LocalizeString("Paused on at least one thread", 418)
                };
                DebugContextGenericItem ctx = new(context, state, isCurrentContext)
                {
                    Description = description,
                    Expanded = DebugTaskState.PausedOnBreakPoint == state
                };

                foreach (ExecThread thread in threads)
                {
                    // A thread is current when its id matches the results' current thread, and
                    // only that thread can get PausedOnBreakPoint.
                    bool currentThread = results.CurrentThread.Id == thread.Id;
                    DebugTaskState threadState = GetTaskState(controlState, thread, currentThread);
                    DebugThreadItem threadItem = new(threadState, thread, currentThread)
                    {
                        Expanded = DebugTaskState.PausedOnBreakPoint == threadState
                    };
                    foreach (ExecFrame frame in thread.Frames)
                        threadItem.Children.Add(new DebugFrameItem(thread, frame, thread.CurrentFrame == frame));

                    ctx.Children.Add(threadItem);
                }

                return ctx;
            }
        }
    }

    /// <summary>
    /// Stopped and Disconnected controller states win. Otherwise a running context is Awaiting and
    /// a finished one is Completed.
    /// </summary>
    static DebugTaskState GetTaskState(DebugControlsState controlState, bool running)
    {
        return controlState switch
        {
            DebugControlsState.Stopped => DebugTaskState.Stopped,
            DebugControlsState.Disconnected => DebugTaskState.Disconnected,
            _ => running ? DebugTaskState.Awaiting : DebugTaskState.Completed
        };
    }

    static DebugTaskState GetTaskState(
        DebugControlsState controlState,
        ExecThread thread,
        bool current)
    {
        // The frame stack's own state takes priority: a completed stack reports Completed or
        // CompletedErrored whatever the controller state is.
        switch (thread.Frames.State)
        {
            case ExecFrameStackState.Completed:
                return DebugTaskState.Completed;
            case ExecFrameStackState.CompletedException:
                return DebugTaskState.CompletedErrored;
            // While rewinding, a thread that is neither stopped nor disconnected shows as
            // Awaiting, not Paused.
            case ExecFrameStackState.Rewinding:
                return controlState switch
                {
                    DebugControlsState.Stopped => DebugTaskState.Stopped,
                    DebugControlsState.Disconnected => DebugTaskState.Disconnected,
                    _ => DebugTaskState.Awaiting
                };
            default:
                // While the stack is live and the controller is paused, only the current thread is
                // PausedOnBreakPoint and the others are Paused. Controller states not listed also
                // map to Paused.
                return controlState switch
                {
                    DebugControlsState.Paused => current ? DebugTaskState.PausedOnBreakPoint : DebugTaskState.Paused,
                    DebugControlsState.Stopped => DebugTaskState.Stopped,
                    DebugControlsState.Disconnected => DebugTaskState.Disconnected,
                    _ => DebugTaskState.Paused
                };
        }
    }

    static DebugTaskState GetTaskState(DebugControlsState _1, ExecThread[] _2)
    {
        return DebugTaskState.Awaiting;
    }

    /// <summary>
    /// The first line says whether this thread hit the breakpoint or is waiting on another thread.
    /// Thread info, when TryGetThreadInfo finds any, goes on a second line.
    /// </summary>
    static string GetDescription(ExecThreadId threadId, DebugTaskState state)
    {
        StringBuilder builder = new();
        builder.Append(
            DebugTaskState.PausedOnBreakPoint == state
                ? Localization.LocalizeString("Paused on breakpoint", 528)
                : Localization.LocalizeString("Paused (Waiting for thread on breakpoint)", 538));
        if (DebugThreadItem.TryGetThreadInfo(threadId, out string info))
        {
            builder.AppendLine();
            builder.Append(info);
        }

        return builder.ToString();
    }

    #endregion

    #region ItemDrawable

    /// <summary>
    /// One drawable per row cell, painting an icon for the item's state, an optional lock toggle,
    /// right-aligned thread or position text, and the item's label. Icons and colours are static,
    /// shared by all instances and filled by UpdateTheme.
    /// </summary>
    sealed class ItemDrawable : Drawable, INotifyPropertyChanged
    {
        /// <summary>
        /// Width of the compact theme icon; it stays zero until UpdateTheme runs, and all paint
        /// layout is derived from it.
        /// </summary>
        static int s_iconSize;
        static Color s_textColor = Colors.Black;
        static Color s_activeTextColor = Colors.Black;
        static Color s_accentTextColor = Colors.Black;
        static Color s_accentActiveTextColor = Colors.Black;

        static Icon s_taskAwaitingIcon;
        static Icon s_taskPauseIcon;
        static Icon s_taskPauseBreakpointIcon;
        static Icon s_taskStopIcon;
        static Icon s_taskErrorIcon;
        static Icon s_taskUnpluggedIcon;
        static Icon s_taskDoneIcon;
        static Icon s_framePauseIcon;
        static Icon s_frameErrorIcon;
        static Icon s_frameStopIcon;
        static Icon s_frameUnpluggedIcon;
        static Icon s_frameStackIcon;

        #region Implementation

        readonly Action<ContextIdentity> _lockAction;
        /// <summary>
        /// Lock icon set looked up by IconStyle, combining on or off with hover or default.
        /// </summary>
        readonly static IconSet s_taskLockIcons = new("controls.context.lock");

        DebuggerViewItem _item;
        DualBinding<bool> _itemIsShowingLockBinding;
        DualBinding<bool> _itemIsLockedBinding;
        /// <summary>
        /// Lock icon area from the last paint. It is reset to empty on every paint, so hover and
        /// clicks only count where the lock was actually drawn.
        /// </summary>
        Rectangle _taskLockHitbox = Rectangle.Empty;

        bool _isSelected;
        bool _isShowingLock;
        bool _isLocked;
        bool _taskLockHover;

        /// <summary>
        /// An icon missing from the active theme leaves the previous one in place, or null if none
        /// was ever found, and null icons are skipped when painting.
        /// </summary>
        public static void UpdateTheme()
        {
            Theme theme = ThemeRegistry.ActiveTheme;

            s_iconSize = ThemeRegistry.ActiveTheme.GetIconSize(IconSize.Compact).Width;
            s_textColor = theme.TextColor;
            s_activeTextColor = theme.ActiveTextColor;
            s_accentTextColor = theme.AccentTextColor;
            s_accentActiveTextColor = theme.AccentActiveTextColor;
            s_taskLockIcons.UpdateTheme();

            if (theme.TryGetIcon("controls.context.taskAwaiting", out Icon icon))
                s_taskAwaitingIcon = icon;
            if (theme.TryGetIcon("controls.context.taskPause", out icon))
                s_taskPauseIcon = icon;
            if (theme.TryGetIcon("controls.context.taskPauseBreakpoint", out icon))
                s_taskPauseBreakpointIcon = icon;
            if (theme.TryGetIcon("controls.context.taskStop", out icon))
                s_taskStopIcon = icon;
            if (theme.TryGetIcon("controls.context.taskError", out icon))
                s_taskErrorIcon = icon;
            if (theme.TryGetIcon("controls.context.taskUnplugged", out icon))
                s_taskUnpluggedIcon = icon;
            if (theme.TryGetIcon("controls.context.taskDone", out icon))
                s_taskDoneIcon = icon;

            if (theme.TryGetIcon("controls.context.framePause", out icon))
                s_framePauseIcon = icon;
            if (theme.TryGetIcon("controls.context.frameStop", out icon))
                s_frameStopIcon = icon;
            if (theme.TryGetIcon("controls.context.frameError", out icon))
                s_frameErrorIcon = icon;
            if (theme.TryGetIcon("controls.context.frameUnplugged", out icon))
                s_frameUnpluggedIcon = icon;

            if (theme.TryGetIcon("controls.context.frameStack", out icon))
                s_frameStackIcon = icon;
        }

        public ItemDrawable(Action<ContextIdentity> action)
        {
            _lockAction = action;
        }

        public DebuggerViewItem Item
        {
            get => _item;
            // Switching items clears all per-item flags and unbinds the previous context's
            // bindings. Without the unbind, the old item's lock flags would keep driving this
            // drawable.
            set
            {
                if (_item == value)
                    return;

                _item = value;
                _isSelected = false;
                _isShowingLock = false;
                _isLocked = false;
                _taskLockHover = false;

                _itemIsShowingLockBinding?.Unbind();
                _itemIsLockedBinding?.Unbind();

                // Only context items carry lock flags, so other items keep both flags false and
                // get no bindings.
                if (_item is DebugContextItem ctx)
                {
                    _itemIsShowingLockBinding = this.Bind(
                        d => d.IsShowingLock,
                        ctx, i => i.IsShowingContextLock,
                        DualBindingMode.TwoWay);
                    _itemIsLockedBinding = this.Bind(
                        d => d.IsLocked,
                        ctx, i => i.IsLockedContext,
                        DualBindingMode.TwoWay);
                    ToolTip = ctx.Description;
                }

                OnPropertyChanged();
            }
        }

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (_isSelected == value)
                    return;

                _isSelected = value;
                OnPropertyChanged();
            }
        }

        public bool IsShowingLock
        {
            get => _isShowingLock;
            set
            {
                if (_isShowingLock == value)
                    return;

                _isShowingLock = value;
                OnPropertyChanged();
            }
        }

        public bool IsLocked
        {
            get => _isLocked;
            set
            {
                if (_isLocked == value)
                    return;

                _isLocked = value;
                OnPropertyChanged();
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            _taskLockHitbox = Rectangle.Empty;

            Graphics graphics = e.Graphics;
            Size size = Size;

            int padX, padY, margin, posX, posY;
            // The icon is centred vertically and the same gap is used horizontally. For example, a
            // 24-pixel row with 16-pixel icons gives a padding and margin of 4.
            padX = padY = Convert.ToInt32((size.Height - s_iconSize) / 2f);
            margin = padX;
            posX = padX;
            posY = padY;

            bool current = false;

            switch (Item)
            {
                case DebugTaskItem ti:
                {
                    Icon icon = GetTaskIcon(ti);
                    if (icon is not null)
                    {
                        graphics.DrawImage(
                            icon,
                            new Rectangle(posX, posY, s_iconSize, s_iconSize));
                    }

                    // The label is bold only for the current item whose state sorts before
                    // Completed in the enum's order.
                    current = ti is { IsCurrent: true, State: < DebugTaskState.Completed };

                    // The lock is drawn only for context items that are Paused or
                    // PausedOnBreakPoint and only while IsShowingLock is true. In every other case
                    // the hitbox stays empty.
                    if (ti is DebugContextItem ctxItem
                        && ctxItem.State is DebugTaskState.Paused or DebugTaskState.PausedOnBreakPoint)
                    {
                        if (IsShowingLock)
                        {
                            // The lock sits right after the state icon. With a padding of 4 and an
                            // icon of 16, it starts at x 24, and the label later moves past it.
                            posX += padX + s_iconSize;

                            _taskLockHitbox = new(posX, posY, s_iconSize, s_iconSize);
                            IconStyle style = (IsLocked ? IconStyle.On : IconStyle.Off)
                                              | (_taskLockHover ? IconStyle.Hover : IconStyle.Default);
                            if (s_taskLockIcons.TryGetIcon(style, out Icon lockIcon))
                            {
                                graphics.DrawImage(lockIcon, _taskLockHitbox);
                            }
                        }
                    }

                    if (ti is DebugContextThreadItem cti && cti.Thread != ExecThread.Empty)
                    {
                        // The thread name is right-aligned with two paddings of space from the
                        // right edge: x equals width minus padding, minus padding, minus text
                        // width.
                        int x = size.Width - padX;
                        string txt = DebugThreadItem.GetThreadName(cti.Thread.Id);
                        Font threadFont = current ? SystemFonts.Bold() : SystemFonts.Default();
                        Size threadSize = (Size)graphics.MeasureString(threadFont, txt);
                        x -= padX + threadSize.Width;
                        float y = (size.Height - threadSize.Height) / 2f;
                        graphics.DrawText(
                            threadFont,
                            IsSelected ? s_accentTextColor : s_textColor,
                            x,
                            y,
                            txt);
                    }
                }
                    break;
                case DebugFrameItem fi:
                    // Frames are indented by one extra padding below their parent. The icon
                    // rectangle uses padX as its y, which equals padY.
                    posX += padX;
                    RectangleF rect = new(posX, padX, s_iconSize, s_iconSize);
                    Icon frameIcon = GetFrameIcon(fi);
                    if (frameIcon is not null)
                        graphics.DrawImage(frameIcon, rect);
                    string posTxt = fi.Frame.Reference.Position.ToString();
                    Font normalFont = SystemFonts.Default();
                    SizeF posSz = graphics.MeasureString(normalFont, posTxt);
                    // The frame's source position is right-aligned, leaving two paddings of space
                    // at the right edge.
                    float startX = size.Width - padX * 2 - posSz.Width;
                    float startY = (size.Height - posSz.Height) / 2;
                    graphics.DrawText(
                        normalFont,
                        IsSelected ? s_accentTextColor : s_textColor,
                        startX,
                        startY,
                        posTxt);
                    break;
            }

            // The label comes from the item's first value. Its x adds margin, icon width and
            // margin to the current position. For example, a task row without a lock draws at 4 +
            // 4 + 16 + 4 = 28, and a frame row draws at 32.
            string text = Item?.Values[0] as string;
            if (text is not null)
            {
                posX += margin;
                posX += s_iconSize;
                posX += margin;

                Font boldFont = current ? SystemFonts.Bold() : SystemFonts.Default();
                SizeF txtSize = graphics.MeasureString(boldFont, text);
                float y = (size.Height - txtSize.Height) / 2f;
                graphics.DrawText(
                    boldFont,
                    IsSelected ? s_accentActiveTextColor : s_activeTextColor,
                    posX,
                    y,
                    text);
            }
        }

        static Icon GetTaskIcon(DebugTaskItem ti)
        {
            return ti.State switch
            {
                DebugTaskState.PausedOnBreakPoint => s_taskPauseBreakpointIcon,
                DebugTaskState.Paused => s_taskPauseIcon,
                DebugTaskState.CompletedErrored => s_taskErrorIcon,
                DebugTaskState.Completed => s_taskDoneIcon,
                DebugTaskState.Stopped => s_taskStopIcon,
                DebugTaskState.Disconnected => s_taskUnpluggedIcon,
                _ => s_taskAwaitingIcon,
            };
        }

        /// <summary>
        /// Only the current frame of a task item reflects the task's state; every other frame, and
        /// any state not listed, gets the plain stack icon.
        /// </summary>
        static Icon GetFrameIcon(DebugFrameItem fi)
        {
            if (fi.IsCurrent && fi.Parent is DebugTaskItem pi)
            {
                switch (pi.State)
                {
                    case DebugTaskState.PausedOnBreakPoint:
                    case DebugTaskState.Paused:
                        return s_framePauseIcon;
                    case DebugTaskState.Awaiting:
                    case DebugTaskState.Stopped:
                    case DebugTaskState.Completed:
                        return s_frameStopIcon;
                    case DebugTaskState.CompletedErrored:
                        return s_frameErrorIcon;
                    case DebugTaskState.Disconnected:
                        return s_frameUnpluggedIcon;
                }
            }

            return s_frameStackIcon;
        }

        #endregion

        #region INotifyPropertyChanged

        /// <inheritdoc />
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Every property change repaints the row before notifying, and the notification is what
        /// lets the two-way bindings push the lock flags back to the item.
        /// </summary>
        private void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string memberName = null)
        {
            Invalidate();

            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(memberName));
        }

        #endregion

        #region Mouse

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            // Hover is tested against the hitbox from the last paint, so it can only be true where
            // the lock was drawn.
            _taskLockHover = _taskLockHitbox.Contains(e.Location);
            ToolTip = _taskLockHover
                ? Localization.LocalizeString("Follow This Call Stack", 26)
                : (Item as DebugContextItem)?.Description;

            Invalidate();
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);

            _taskLockHover = false;
            ToolTip = (Item as DebugContextItem)?.Description;

            Invalidate();
        }

        /// <summary>
        /// A press on the lock is marked handled so it is consumed by the lock and not passed on as
        /// an ordinary row press.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);

            if (_taskLockHover)
                e.Handled = true;
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);

            // The lock toggles on release, only while the pointer is still over the lock and the
            // item is a context; the action raises the view's ContextLockToggled.
            if (_taskLockHover && Item is DebugContextItem ctx)
                _lockAction(ctx.Context);
        }

        #endregion
    }

    sealed class ItemCell : BaseCustomCell
    {
        readonly Action<ContextIdentity> _action;

        public ItemCell(Action<ContextIdentity> action)
        {
            _action = action;
        }

        /// <summary>
        /// Each new cell control binds its Item to the row's data context and its IsSelected to the
        /// cell's selection state, so the drawable repaints when either changes.
        /// </summary>
        protected override Control OnCreateCell(CellEventArgs args)
        {
            base.OnCreateCell(args);

            ItemDrawable result = new(_action);
            result.BindDataContext(c => c.Item, (DebuggerViewItem m) => m);
            result.Bind(c => c.IsSelected, args, a => a.IsSelected);

            return result;
        }
    }

    #endregion
}
