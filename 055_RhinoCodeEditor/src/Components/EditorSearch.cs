/*
 * Shows search and replace controls for an IEditorSearch data context: a search box tray, a
 * replace box tray, three toggle buttons in the header and a tree of results. The constructor sets
 * up all bindings once. Each value of the model's CanSearch then goes to SwapContents, which
 * either builds the layout inside m_container or clears it. OnDataContextChanged keeps at most one
 * cached view model and subscribes to its Tree's CollectionChanged until the context changes or
 * goes away. Each tree row is drawn by an ItemDrawable made by ItemCell, which hands down the
 * model's replace commands so a row's replace button can run them.
 */
using System;
using System.ComponentModel;
using System.Threading;
using Eto.Drawing;
using Eto.Forms;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.UI;
namespace RhinoCodeEditor.Components
{
    /// <summary>
    /// Editor search and replace UI.
    /// </summary>
    /// <typeparam name="TModel">Type assignable to <see cref="IEditorSearch"/>.</typeparam>
    public abstract partial class EditorSearch<TModel>
        : EditorBrowserPanel<TModel, ISearchItem>
        where TModel : class, IEditorSearch
    {
        /// <summary>
        /// Cell for the tree's only column. It gets the model's replace commands through the
        /// delegate bindings in the constructor, and its theme is set in OnThemeChanged.
        /// </summary>
        protected readonly ItemCell m_dataCell;

        protected readonly SearchBoxTray m_searchTextTray;
        protected readonly ReplaceBoxTray m_replaceTextTray;

        /// <summary>
        /// The view model currently subscribed to. OnDataContextChanged compares it by reference,
        /// so assigning the same instance again does not unsubscribe and resubscribe.
        /// </summary>
        protected IEditorSearch? m_cachedvm;

        /// <summary>
        /// Builds the main components and sets bindings.
        /// </summary>
        public EditorSearch()
        {
            m_searchTextTray = new SearchBoxTray(100);
            // Both trays get a bottom border and padding of one, which separates them from the
            // rows stacked under them in SwapContents.
            m_searchTextTray.BorderBottom = 1;
            m_searchTextTray.PaddingBottom = 1;

            m_replaceTextTray = new ReplaceBoxTray();
            m_replaceTextTray.BorderBottom = 1;
            m_replaceTextTray.PaddingBottom = 1;

            // The three toggles follow one pattern: each takes its command from the model, is
            // visible only while CanSearch is true and follows the panel theme. They go into the
            // header's right tray in the order match case, whole word, regex.
            var btnMatchCase = new ToggleButton(true);
            btnMatchCase.CommandBinding.BindDataContext((IEditorSearch m) => m.ToggleMatchCaseCommand, DualBindingMode.OneWay);
            btnMatchCase.VisibleBinding.BindDataContext((IEditorSearch m) => m.CanSearch, DualBindingMode.OneWay);
            btnMatchCase.ThemeBinding.Bind(this, t => t.Theme, DualBindingMode.OneWay);
            m_header.RightTray.AddToTray(btnMatchCase);

            var btnWholeWord = new ToggleButton(true);
            btnWholeWord.CommandBinding.BindDataContext((IEditorSearch m) => m.ToggleWholeWordCommand, DualBindingMode.OneWay);
            btnWholeWord.VisibleBinding.BindDataContext((IEditorSearch m) => m.CanSearch, DualBindingMode.OneWay);
            btnWholeWord.ThemeBinding.Bind(this, t => t.Theme, DualBindingMode.OneWay);
            m_header.RightTray.AddToTray(btnWholeWord);

            var btnRegex = new ToggleButton(true);
            btnRegex.CommandBinding.BindDataContext((IEditorSearch m) => m.ToggleRegexCommand, DualBindingMode.OneWay);
            btnRegex.VisibleBinding.BindDataContext((IEditorSearch m) => m.CanSearch, DualBindingMode.OneWay);
            btnRegex.ThemeBinding.Bind(this, t => t.Theme, DualBindingMode.OneWay);
            m_header.RightTray.AddToTray(btnRegex);

            m_header.MessagesBinding.BindDataContext((IEditorSearch m) => m.Messages, DualBindingMode.OneWay);

            // This binding is left at Eto's default two-way mode, unlike the one-way bindings
            // around it, so text typed into the box reaches SearchTerm. ReplaceTerm below works
            // the same way.
            m_searchTextTray.SearchBox.TextBinding.BindDataContext((IEditorSearch m) => m.SearchTerm);
            m_searchTextTray.SearchBox.PlaceholderTextBinding.BindDataContext((IEditorSearch m) => m.SearchPlaceholder, DualBindingMode.OneWay);
            m_searchTextTray.SearchBox.StatusBinding.BindDataContext((IEditorSearch m) => m.SearchTermStatus, DualBindingMode.OneWay);
            m_searchTextTray.SearchBox.EnabledBinding.BindDataContext((IEditorSearch m) => m.CanSearch, DualBindingMode.OneWay);
            m_searchTextTray.PrevMatchCommandBinding.BindDataContext((IEditorSearch m) => m.FindPrevMatchCommand, DualBindingMode.OneWay);
            m_searchTextTray.NextMatchCommandBinding.BindDataContext((IEditorSearch m) => m.FindNextMatchCommand, DualBindingMode.OneWay);
            m_searchTextTray.PrevTermCommandBinding.BindDataContext((IEditorSearch m) => m.PrevTermCommand, DualBindingMode.OneWay);
            m_searchTextTray.NextTermCommandBinding.BindDataContext((IEditorSearch m) => m.NextTermCommand, DualBindingMode.OneWay);
            m_searchTextTray.ClearCommandBinding.BindDataContext((IEditorSearch m) => m.ClearSearchCommand, DualBindingMode.OneWay);
            m_searchTextTray.ThemeBinding.Bind(this, t => t.Theme, DualBindingMode.OneWay);

            m_replaceTextTray.ReplaceBox.TextBinding.BindDataContext((IEditorSearch m) => m.ReplaceTerm);
            m_replaceTextTray.ReplaceBox.PlaceholderTextBinding.BindDataContext((IEditorSearch m) => m.ReplacePlaceholder, DualBindingMode.OneWay);
            // The replace box is enabled, and its whole tray is visible, only while CanReplace is
            // true.
            m_replaceTextTray.ReplaceBox.EnabledBinding.BindDataContext((IEditorSearch m) => m.CanReplace, DualBindingMode.OneWay);
            m_replaceTextTray.ReplaceNextCommandBinding.BindDataContext((IEditorSearch m) => m.ReplaceNextCommand, DualBindingMode.OneWay);
            m_replaceTextTray.ReplaceAllCommandBinding.BindDataContext((IEditorSearch m) => m.ReplaceAllCommand, DualBindingMode.OneWay);
            m_replaceTextTray.VisibleBinding.BindDataContext((IEditorSearch m) => m.CanReplace, DualBindingMode.OneWay);
            m_replaceTextTray.ThemeBinding.Bind(this, t => t.Theme, DualBindingMode.OneWay);

            m_dataCell = new ItemCell();
            m_tree.Columns.Add(m_dataCell.CreateColumn());
            // With single selection, OnTreeSelection marks at most one item as selected.
            m_tree.AllowMultipleSelection = false;

            _ = m_tree.BindDataContext((ControlTree c) => c.Enabled, (IEditorSearch m) => m.CanSearch, DualBindingMode.OneWay);
            // DataStore is also assigned directly in OnDataContextChanged and cleared in DropVM.
            _ = m_tree.BindDataContext((ControlTree c) => c.DataStore, (IEditorSearch m) => m.Tree, DualBindingMode.OneWay);
            m_tree.SelectionChanged += OnTreeSelection;

            // These delegate bindings have no getter, so they only push the model's commands into
            // m_dataCell. ReplaceAllCommand becomes the per-file ReplaceMatchesCommand and
            // ReplaceNextCommand becomes the per-match ReplaceMatchCommand.
            _ = this.BindDataContext(
                Binding.Delegate<EditorSearch<TModel>, ICommand<ISearchCodesItem>>(null, (p, c) => p.m_dataCell.ReplaceMatchesCommand = c),
                Binding.Property((IEditorSearch m) => m.ReplaceAllCommand),
                DualBindingMode.OneWay);
            _ = this.BindDataContext(
                Binding.Delegate<EditorSearch<TModel>, ICommand<ISearchMatchItem>>(null, (p, c) => p.m_dataCell.ReplaceMatchCommand = c),
                Binding.Property((IEditorSearch m) => m.ReplaceNextCommand),
                DualBindingMode.OneWay);

            // Every CanSearch value that arrives runs SwapContents, which rebuilds or clears the
            // panel content.
            _ = this.BindDataContext(
                Binding.Delegate<EditorSearch<TModel>, bool>(null, (p, v) => p.SwapContents(v)),
                Binding.Property((IEditorSearch m) => m.CanSearch),
                DualBindingMode.OneWay);
            TitleBinding.BindDataContext((IEditorSearch m) => m.Title, DualBindingMode.OneWay);

            // The panel starts empty until a data context reports CanSearch as true.
            SwapContents(false);
        }

        /// <summary>
        /// Gives focus to the main search box.
        /// </summary>
        public void FocusSearchBox()
        {
            m_searchTextTray.SearchBox.Focus();
        }

        protected override void OnDataContextChanged(EventArgs e)
        {
            base.OnDataContextChanged(e);

            // Only IEditorSearch contexts are cached. Any other value, null included, just drops
            // the previous model.
            if (DataContext is IEditorSearch vm)
            {
                // Returning early for the same instance keeps the CollectionChanged handler from
                // being attached twice.
                if (ReferenceEquals(vm, m_cachedvm))
                    return;

                // The old model is dropped first so its Tree no longer calls back into this panel.
                // DropVM also sets DataStore to null, and the next lines set it to the new Tree.
                DropVM();
                CacheVM(vm);
                m_tree.DataStore = vm.Tree;
            }
            else
            {
                DropVM();
            }
        }
        protected override void OnThemeChanged()
        {
            base.OnThemeChanged();
            // Passes the panel theme to the cell, since the constructor's theme bindings cover
            // only the trays and buttons.
            m_dataCell!.Theme = Theme;
        }

        protected virtual void OnTreeSelection(object? sender, EventArgs e)
        {
            if (GetModel() is IEditorSearch vm)
            {
                // UnSelect runs on the model first, then each item still selected in the tree gets
                // IsSelected set. A change that leaves nothing selected therefore only reaches
                // UnSelect.
                vm.UnSelect();

                foreach (var item in m_tree.SelectedItems)
                {
                    // Selected entries that are not ISearchItem are skipped.
                    if (item is ISearchItem eitem)
                    {
                        eitem!.IsSelected = true;
                    }
                }
            }
        }

        /// <summary>
        /// A true value builds a new TableLayout each time it arrives. The two trays keep their
        /// natural height and the tree is the only row that scales.
        /// </summary>
        protected void SwapContents(bool canSearch)
        {
            if (canSearch)
            {
                var panel = m_container;

                var layout = new TableLayout();
                layout.BackgroundColor = Colors.Transparent;

                layout.Rows.Add(new(m_searchTextTray)
                {
                    ScaleHeight = false
                });

                layout.Rows.Add(new(m_replaceTextTray)
                {
                    ScaleHeight = false
                });

                // ScaleHeight true lets the tree take all the height the trays leave over.
                layout.Rows.Add(new(m_tree)
                {
                    ScaleHeight = true
                });

                panel.Content = layout;
            }
            else
            {
                // The trays and tree stay alive in their fields, so a later true value can put
                // them back into a new layout.
                m_container.Content = null;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Removes the handler added in the constructor.
                m_tree.SelectionChanged -= OnTreeSelection;
            }

            base.Dispose(disposing);
        }

        // caching

        private void CacheVM(IEditorSearch vm)
        {
            m_cachedvm = vm;
            // The handler stays attached until DropVM removes it.
            m_cachedvm.Tree.CollectionChanged += OnModelDataExpanded;
        }

        private void DropVM()
        {
            // When nothing is cached this does nothing, so it can run on every context change.
            if (m_cachedvm is not null)
            {
                m_cachedvm.Tree.CollectionChanged -= OnModelDataExpanded;
                m_cachedvm = null;
                m_tree.DataStore = null;
            }
        }

        // classes

        /// <summary>
        /// Tree item drawable for drawing <see cref="ISearchFileItem"/>
        /// and <see cref="ISearchLineItem"/>.
        /// </summary>
        protected partial class ItemDrawable
            : SelectableDrawable
        {
            protected const int HIGHLIGHT_PAD = 2;

            /// <summary>
            /// Area of the replace button in the row's own coordinates. It starts empty, and the
            /// hover checks below test points against it.
            /// </summary>
            protected RectangleF m_replaceButtonHitbox = RectangleF.Empty;

            protected ICommand<ISearchCodesItem>? m_replaceMatchesCmd;
            protected ICommand<ISearchMatchItem>? m_replaceMatchCmd;

            /// <summary>
            /// The hover flags are updated on mouse move, on mouse leave and on resize.
            /// m_replaceButtonHover alone decides whether a press or release counts as a replace
            /// click.
            /// </summary>
            protected bool m_replaceButtonHover = false;
            protected bool m_itemHover = false;

#nullable disable
            /// <summary>
            /// The setter raises OnPropertyChanged only when a different instance is assigned.
            /// ItemCell sets the value through a one-way binding.
            /// </summary>
            public ICommand<ISearchCodesItem> ReplaceMatchesCommand
            {
                get => m_replaceMatchesCmd;
                set
                {
                    if (ReferenceEquals(m_replaceMatchesCmd, value))
                        return;

                    m_replaceMatchesCmd = value;
                    OnPropertyChanged();
                }
            }

            public ICommand<ISearchMatchItem> ReplaceMatchCommand
            {
                get => m_replaceMatchCmd;
                set
                {
                    if (ReferenceEquals(m_replaceMatchCmd, value))
                        return;

                    m_replaceMatchCmd = value;
                    OnPropertyChanged();
                }
            }
#nullable restore

            /// <summary>
            /// Retrieves <see cref="ISearchCodesItem"/> from
            /// <see cref="DataContext"/>.
            /// </summary>
            public bool TryGetCodesItem(out ISearchCodesItem? item)
            {
                item = null;

                if (DataContext is ISearchCodesItem result)
                {
                    item = result;
                    return true;
                }

                return false;
            }

            /// <summary>
            /// Same as TryGetCodesItem, for a DataContext that is an ISearchMatchItem.
            /// </summary>
            public bool TryGetMatchItem(out ISearchMatchItem? item)
            {
                item = null;

                if (DataContext is ISearchMatchItem result)
                {
                    item = result;
                    return true;
                }

                return false;
            }

            protected override void OnThemeChanged()
            {
                base.OnThemeChanged();
            }

            protected override void OnSizeChanged(EventArgs e)
            {
                base.OnSizeChanged(e);

                // Recomputes hover from the current cursor, so the flags stay right when the row
                // is resized under a mouse that has not moved. Zero-sized rows are skipped.
                if (Size.Width > 0 && Size.Height > 0)
                {
                    if (DataContext is not null)
                    {
                        // Mouse.Position is in screen coordinates. It is converted to this
                        // control's coordinates and truncated to whole units before the hitbox
                        // test.
                        var pos = (Point)PointFromScreen(Mouse.Position);
                        m_replaceButtonHover = m_replaceButtonHitbox.Contains(pos);
                        m_itemHover = Bounds.Contains(pos);
                    }
                    else
                    {
                        m_replaceButtonHover = false;
                        m_itemHover = false;
                    }
                }
            }

            protected override void OnPaint(PaintEventArgs e)
            {
                // Without a theme nothing is drawn.
                if (Theme is null)
                    return;

                // A codes item is checked first. A context that is neither kind draws nothing.
                if (TryGetCodesItem(out var citem))
                {
                    DrawCodesItem(e, citem!);
                }
                else if (TryGetMatchItem(out var mitem))
                {
                    DrawMatchItem(e, mitem!);
                }
            }

            protected override void OnMouseMove(MouseEventArgs e)
            {
                base.OnMouseMove(e);

                // Any move inside the row marks it hovered. Invalidate repaints it so the button's
                // hover state shows.
                m_itemHover = true;

                m_replaceButtonHover = m_replaceButtonHitbox.Contains(e.Location);

                Invalidate();
            }

            protected override void OnMouseLeave(MouseEventArgs e)
            {
                base.OnMouseLeave(e);

                m_replaceButtonHover = false;
                m_itemHover = false;

                Invalidate();
            }

            protected override void OnMouseDown(MouseEventArgs e)
            {
                base.OnMouseDown(e);

                // The press is marked handled only when it lands on the replace button.
                if (m_replaceButtonHover)
                {
                    e.Handled = true;
                }
            }

            /// <summary>
            /// Being async void, this handler is not awaited by its caller, so any exception from
            /// the base call or a command is caught and logged here.
            /// </summary>
            protected override async void OnMouseUp(MouseEventArgs e)
            {
                try
                {
                    base.OnMouseUp(e);

                    // Uses the hover flag from the last move or resize rather than the release
                    // location.
                    if (m_replaceButtonHover)
                    {
                        // A codes item runs the replace-all command for that item and a match item
                        // runs the single-match command. If the matching command has not been
                        // delivered yet, nothing happens.
                        if (TryGetCodesItem(out var ci))
                        {
                            if (m_replaceMatchesCmd is not null)
                                await m_replaceMatchesCmd.Execute(ci!, CancellationToken.None);
                        }
                        else if (TryGetMatchItem(out var mi))
                        {
                            if (m_replaceMatchCmd is not null)
                                await m_replaceMatchCmd.Execute(mi!, CancellationToken.None);
                        }
                    }
                }
                catch (Exception ex)
                {
                    RhinoCode.Logger.Error($"Error replacing match from tree item | {ex}");
                }
            }
        }

        /// <summary>
        /// Cell for <see cref="ItemDrawable"/>.
        /// </summary>
        protected class ItemCell : SelectableItemCell<ItemDrawable>
        {
            protected ICommand<ISearchCodesItem>? m_replaceMatchesCmd;
            protected ICommand<ISearchMatchItem>? m_replaceMatchCmd;

            public ICommand<ISearchCodesItem>? ReplaceMatchesCommand
            {
                get => m_replaceMatchesCmd;
                set
                {
                    if (ReferenceEquals(m_replaceMatchesCmd, value))
                        return;

                    m_replaceMatchesCmd = value;
                    OnPropertyChanged();
                }
            }

            public ICommand<ISearchMatchItem>? ReplaceMatchCommand
            {
                get => m_replaceMatchCmd;
                set
                {
                    if (ReferenceEquals(m_replaceMatchCmd, value))
                        return;

                    m_replaceMatchCmd = value;
                    OnPropertyChanged();
                }
            }

            protected override ItemDrawable CreateDrawable()
            {
                // A new drawable is made on each call.
                return new ItemDrawable();
            }

            protected override void BindDrawable(ItemDrawable drawable, CellEventArgs args)
            {
                base.BindDrawable(drawable, args);

                // One-way bindings from cell to drawable, so later command changes on the cell
                // also reach drawables that are already bound.
                _ = drawable.Bind(d => d.ReplaceMatchesCommand, this, c => c.ReplaceMatchesCommand, DualBindingMode.OneWay);
                _ = drawable.Bind(d => d.ReplaceMatchCommand, this, c => c.ReplaceMatchCommand, DualBindingMode.OneWay);
            }
        }
    }
}
