/*
 * A headered tree panel that lists environs items from an IEditorEnvirons view model, with a
 * search box above the tree. The constructor binds the search text two-way to SearchTerm, the
 * tree's DataStore to the model's Tree, and IsBusy to a progress message that is pushed to or
 * popped from the header. Selecting a row writes the selected item back to the model's Selected.
 * When the DataContext changes, the panel swaps its cached model and moves its
 * Tree.CollectionChanged subscription from the old model to the new one.
 */
using System.Linq;
using Eto.Drawing;
using Eto.Forms;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Environments;
using Rhino.Runtime.Code.Languages;
using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.UI;

namespace RhinoCodeEditor.Components
{
    public class PackageListPanel: EditorTreeHeaderedPanel<IEditorEnvirons>
    {
        protected readonly ProgressMessage m_busyMsg;
        protected readonly SearchBoxTray m_searchTextTray;
        protected readonly ItemCell m_dataCell;

        /// <summary>
        /// The model currently subscribed to, kept so the handler is detached from the same
        /// instance it was attached to, even after the DataContext has moved on.
        /// </summary>
        protected IEditorEnvirons m_cachedvm;

        #region  Cells

        protected class ItemDrawable : TreeItemDrawable<IEnvironsItem>
        {
            public ItemDrawable(TreeGridView tree) : base(tree) { }

            /// <summary>
            /// Picks the icon by item kind: a language by its own id, an environ by the shared
            /// Environ icon, and a package by the id of its language's environs. Returns false with
            /// a default icon when the kind is unmatched or the item lacks the expected object.
            /// </summary>
            protected bool TryGetIcon(IEnvironsItem item, out Icon icon)
            {
                switch (item.Kind)
                {
                    case EnvironsItemKind.Language:
                        if (item.TryGet(out ILanguage lang))
                            return Theme.TryGetIcon(lang.Id, out icon);
                        break;
                    case EnvironsItemKind.Environ:
                        if (item.TryGet(out IEnviron _))
                            return Theme.TryGetIcon(Icons.Environ, out icon);
                        break;
                    case EnvironsItemKind.Package:
                        // A package item must yield both a package and a language, and the icon
                        // comes from the language.
                        if (item.TryGet(out IPackage _) && item.TryGet(out ILanguage packageLang))
                            return Theme.TryGetIcon(packageLang.Environs.Id, out icon);
                        break;
                }
                icon = default;
                return false;
            }
        }

        protected class ItemCell: TreeItemCell<ItemDrawable, IEnvironsItem>
        {
            public ItemCell(TreeGridView tree) : base(tree) { }

            protected override ItemDrawable CreateDrawable() => new ItemDrawable(m_tree);
        }

        #endregion

        public PackageListPanel() : base()
        {
            // A fresh Guid per panel means Pop removes only this panel's busy message from the
            // header stack.
            m_busyMsg = new ProgressMessage(System.Guid.NewGuid(), ProgressMessageKind.QueryingEnvirons);
            m_searchTextTray = new SearchBoxTray(100)
            {
                BorderBottom = 1,
                PaddingBottom = 1
            };
            m_header.BorderBottom = 1;

            // Two-way, so typing updates SearchTerm and changes to SearchTerm in the model appear
            // in the box.
            m_searchTextTray.SearchBox.TextBinding.BindDataContext((IEditorEnvirons vm) => vm.SearchTerm, mode: DualBindingMode.TwoWay);
            m_searchTextTray.SearchBox.PlaceholderTextBinding.BindDataContext((IEditorEnvirons vm) => vm.SearchPlaceholder);
            m_searchTextTray.ClearCommandBinding.BindDataContext((IEditorEnvirons vm) => vm.ClearSearchCommand);
            m_searchTextTray.ThemeBinding.Bind(this, (t) => t.Theme);

            m_dataCell = new ItemCell(m_tree);
            m_tree.Columns.Add(m_dataCell.CreateColumn());
            // With single selection, FirstOrDefault in OnSelectedChanged takes the only selected
            // row, or null when none is selected.
            m_tree.AllowMultipleSelection = false;
            m_tree.SelectionChanged += OnSelectedChanged;

            m_tree.BindDataContext(c => c.DataStore, (IEditorEnvirons m) => m.Tree);

            // A delegate binding with no getter: each change of IsBusy calls OnIsBusyChanged,
            // which pushes the busy message when true and pops it when false.
            this.BindDataContext(
                Binding.Delegate<PackageListPanel, bool>(null, (c, b) => c.OnIsBusyChanged(b)),
                Binding.Property((IEditorEnvirons m) => m.IsBusy));
            TitleBinding.BindDataContext((IEditorEnvirons m) => m.Title);
            m_container.Content = new TableLayout()
            {
                Rows =
                {
                    new TableRow(m_searchTextTray) { ScaleHeight = false },
                    new TableRow(m_tree) { ScaleHeight = true }
                }
            };
        }

        protected virtual void OnIsBusyChanged(bool isBusy)
        {
            if (isBusy)
                m_header.Messages.Push(m_busyMsg);
            else
                m_header.Messages.Pop(m_busyMsg.Id);
        }

        protected override void OnDataContextChanged(System.EventArgs e)
        {
            base.OnDataContextChanged(e);

            if (DataContext is IEditorEnvirons vm)
            {
                // The same model set again is ignored, so its CollectionChanged handler is not
                // attached twice.
                if (ReferenceEquals(vm, m_cachedvm))
                    return;
                // Detaches from the previous model before caching the new one.
                DropVM();
                CacheVM(vm);
            }
            else
                DropVM();
        }

        protected override void OnThemeChanged()
        {
            base.OnThemeChanged();
            // The data cell is not covered by a theme binding, so the theme is forwarded to it by
            // hand.
            m_dataCell.Theme = Theme;
        }

        protected void OnSelectedChanged(object sernder, System.EventArgs e)
        {
            var vm = GetModel();
            if (vm is not null)
                vm.Selected = m_tree.SelectedItems.OfType<IEnvironsItem>().FirstOrDefault();
        }

        #region DataContext

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                m_tree.SelectionChanged -= OnSelectedChanged;

            base.Dispose(disposing);
        }

        private void CacheVM(IEditorEnvirons vm)
        {
            m_cachedvm = vm;
            // Attaches the handler; DropVM is always called first, so at most one model is
            // subscribed at a time.
            m_cachedvm.Tree.CollectionChanged += OnModelDataExpanded;
        }

        private void DropVM()
        {
            // Does nothing when no model is cached, so calling it repeatedly is harmless.
            if (m_cachedvm is not null)
            {
                m_cachedvm.Tree.CollectionChanged -= OnModelDataExpanded;
                m_cachedvm = null;
            }
        }

        #endregion
    }
}
