using Eto.Forms;

using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Display;
using Rhino.Runtime.Code.Editing;
using Rhino.Runtime.Code.Editor.Aspects;

using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.UI;

using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace RhinoCodeEditor.Components
{
    /// <summary>
    /// <see cref="BasePanel">Base panel container for displaying
    /// managed <see cref="ICodeEditItem.Editor"/>
    /// and its <see cref="Widget"/> Content relationship.</see>
    /// </summary>
    public abstract class EditorContexts<TModel> : BasePanel
        where TModel : class, IEditor
    {
        /// <summary>
        /// The edit item progress widget.
        /// </summary>
        /// <value>For internal use only.</value>
        protected readonly SimpleProgress m_progress;

        /// <summary>
        /// The bare minimum <see cref="IEditor"/> model.
        /// </summary>
        /// <value>For internal use only.</value>
        protected IEditor m_cachedvm;

        /// <summary>
        /// The actual markdown preview
        /// </summary>
        /// <value>For internal use only.</value>
        protected MarkdownPreview m_mdPreview;

        /// <summary>
        /// The actual Help preview
        /// </summary>
        /// <value>For internal use only.</value>
        protected HelpViewer m_helpPreview;

        /// <summary>
        /// Assigns the actual container content.
        /// This is a Designated Virtual Method.
        /// </summary>
        /// <value>For internal use only.</value>
        protected abstract void SetControl(Control control);

        /// <summary>
        /// Called as a designated focusing override.
        /// This is a Designated Virtual Method.
        /// </summary>
        /// <value>For internal use only.</value>
        protected abstract void FocusControl();

        /// <summary>
        /// Initializes <see cref="BasePanel"/> with callbacks and bindings.
        /// Use <see cref="this"/>.DataContext override for un/initializing this container.
        /// </summary>
        public EditorContexts() : base()
        {
            // basis
            m_progress = new(Rhino.Runtime.Code.Editor.Models.ProgressMessageKind.Previewing, 2);
            // The spinner shows busy only while the model is sourcing a preview.
            m_progress.IsBusyBinding.BindDataContext<IEditor>(m => m.Codes.IsSourcingPreview, DualBindingMode.OneWay);
            m_progress.ThemeBinding.Bind(this, c => c.Theme, DualBindingMode.OneWay);

            // edit content
            this.BindDataContext(
                Binding.Delegate<EditorContexts<TModel>, ICodeEditItem>(null, (ec, i) => ec.OnCurrentCodeChanged(i)),
                Binding.Property((IEditor m) => m.Codes.Current),
                DualBindingMode.OneWay);

            // by default we'll be using the preview source for ictype stuffs.
            // the preview isviewing is only used for learning stuffs.
            this.BindDataContext(
                Binding.Delegate<EditorContexts<TModel>, bool>(null, (ec, p) => ec.OnIsViewingChanged(p)),
                Binding.Property((IEditor m) => m.Preview.IsViewing),
                DualBindingMode.OneWay);
            // Code previews and help entries are bound separately; each handler falls back to the
            // current editor when it has nothing to show.
            this.BindDataContext(
                Binding.Delegate<EditorContexts<TModel>, ICode>(null, (ec, p) => ec.OnPreviewChanged(p)),
                Binding.Property((IEditor m) => m.Preview.Code),
                DualBindingMode.OneWay);
            // Fires when the help entry changes, independent of the code preview binding above.
            this.BindDataContext(
                Binding.Delegate<EditorContexts<TModel>, EditorLibraryEntry>(null, (ec, e) => ec.OnPreviewChanged(e)),
                Binding.Property((IEditor m) => m.Preview.HelpEntry),
                DualBindingMode.OneWay);
            // Only a true value shows the spinner; on false the content is left for the preview
            // and current code handlers to replace.
            this.BindDataContext(
                Binding.Delegate<EditorContexts<TModel>, bool>(null, (ec, p) => { if (p) SetControl(m_progress); }),
                Binding.Property((IEditor m) => m.Codes.IsSourcingPreview),
                DualBindingMode.OneWay);
        }

        /// <summary>
        /// Caches the current <see cref="vm"/>.
        /// </summary>
        /// <param name="vm"></param>
        private void CacheVM(IEditor vm)
        {
            m_cachedvm = vm;
            // Subscribed once per cached model; DropVM must run before caching another model, or
            // the old collection keeps calling this panel.
            m_cachedvm.Codes.CollectionChanged += OnCodesCollectionChanged;
        }

        /// <summary>
        /// Un-caches any registered <see cref="IEditor"/>.
        /// </summary>
        private void DropVM()
        {
            // Safe to call repeatedly; does nothing when no model is cached.
            if (m_cachedvm is not null)
            {
                m_cachedvm.Codes.CollectionChanged -= OnCodesCollectionChanged;
                m_cachedvm = null;
            }
        }

        /// <summary>
        /// Attempts to returns the <see cref="IEditor"/> <see cref="DataContext"/>.
        /// </summary>
        protected TModel GetModel() => DataContext as TModel;

        /// <summary>
        /// Sets begin/end edit actions as the <see cref="DataContext"/> is about to change.
        /// <inheritdoc cref="OnDataContextChanged(EventArgs)"/>.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnDataContextChanged(EventArgs e)
        {
            if (DataContext is IEditor vm)
            {
                // Rebinding the same model would subscribe twice and hook the context menu twice
                // on every item.
                if (ReferenceEquals(vm, m_cachedvm)) return;
                if (m_cachedvm is IEditor oldvm) EndEdit(oldvm.Codes.GetItems().OfType<ICodeEditItem>());
                DropVM();
                CacheVM(vm);
                // Hooks items that already exist; later additions arrive through
                // OnCodesCollectionChanged.
                BeginEdit(vm.Codes.GetItems().OfType<ICodeEditItem>());
            }
            else if (m_cachedvm is IEditor uvm)
            {
                // Unhooks the previous model's items before dropping it, so their editors no
                // longer open this panel's context menu.
                EndEdit(uvm.Codes.GetItems().OfType<ICodeEditItem>());
                DropVM();
            }
            // Base runs last, after the cached model and its item hooks already match the new data
            // context.
            base.OnDataContextChanged(e);
        }

        /// <summary>
        /// Handles collection change events for <see cref="CacheVM(RhinoCodeEditor.Aspects.IEditor)"/>.
        /// </summary>
        protected void OnCodesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Ignores changes that arrive after the data context stopped being an editor model.
            if (GetModel() is not IEditor vm) return;
            switch (e.Action)
            {
                // Each added item is hooked and, via BeginEdit, becomes the shown content.
                case NotifyCollectionChangedAction.Add:
                    foreach (var item in e.NewItems.OfType<ICodeEditItem>())
                    {
                        BeginEdit(item);
                    }
                    break;

                case NotifyCollectionChangedAction.Remove:
                    foreach (var item in e.OldItems.OfType<ICodeEditItem>())
                    {
                        EndEdit(item);
                    }
                    break;

                // A replace unhooks the old items before hooking the new ones, so the content ends
                // on a new item's widget.
                case NotifyCollectionChangedAction.Replace:
                    foreach (var item in e.OldItems.OfType<ICodeEditItem>())
                    {
                        EndEdit(item);
                    }
                    foreach (var item in e.NewItems.OfType<ICodeEditItem>())
                    {
                        BeginEdit(item);
                    }
                    break;

                case NotifyCollectionChangedAction.Reset:
                    // Ends and then begins the whole current collection, reaching only the items
                    // still in it.
                    EndEdit(vm.Codes.GetItems().OfType<ICodeEditItem>());
                    BeginEdit(vm.Codes.GetItems().OfType<ICodeEditItem>());
                    break;

                // Reordering changes no hook or content, so nothing is done.
                case NotifyCollectionChangedAction.Move:
                default:
                    break;
            }
        }

        /// <summary>
        /// Parses all callbacks for a <see cref="IEnumerable{T}"/> of items.
        /// </summary>
        protected void BeginEdit(IEnumerable<ICodeEditItem> items)
        {
            // With several items, the last one's widget ends up as the content.
            foreach (var item in items)
            {
                BeginEdit(item);
            }
        }

        /// <summary>
        /// Drops all callbacks for a <see cref="IEnumerable{T}"/> of item.
        /// </summary>
        protected void EndEdit(IEnumerable<ICodeEditItem> items)
        {
            foreach (var item in items)
            {
                EndEdit(item);
            }
        }

        /// <summary>
        /// Begins the edit callback for the specific item associated with <see cref="DataContext"/>.
        /// </summary>
        /// <param name="item"></param>
        protected void BeginEdit(ICodeEditItem item)
        {
            // Each BeginEdit adds another handler, so one item hooked twice opens two menus per
            // right-click.
            item.Editor.ContextMenu += OnEditorContextMenuClick;
            SetControl(item.Editor.GetWidget<Control>());
        }

        /// <summary>
        /// Ends the edit callback for the specific item associated with <see cref="DataContext"/>.
        /// </summary>
        /// <param name="item"></param>
        protected void EndEdit(ICodeEditItem item)
        {
            item.Editor.ContextMenu -= OnEditorContextMenuClick;
            // Content is cleared only when it is this item's widget; another editor being shown
            // stays untouched.
            if (ReferenceEquals(Content, item.Editor.GetWidget<Control>()))
            {
                SetControl(default);
            }
        }

        /// <summary>
        /// Swap the <see cref="Content"/> and focus the current editor.
        /// </summary>
        protected void FocusEditor(ICodeEditItem item)
        {
            SwapEditor(item);
            FocusControl();
        }

        /// <summary>
        /// Swap the <see cref="Content"/> with the current editor.
        /// </summary>
        protected void SwapEditor(ICodeEditItem item)
        {
            // A null item or an editor without a widget leaves the panel empty.
            if (item?.Editor.GetWidget<Control>() is { } control)
            {
                // Sized to the panel before being set, so the swapped-in editor starts at the
                // panel's size.
                control.Size = Size;
                SetControl(control);
            }
            else
            {
                SetControl(default);
            }
        }

        /// <summary>
        /// One markdown preview is created lazily and reused; later calls only replace its text.
        /// </summary>
        protected MarkdownPreview PrepareMarkdownPreview(string markdown)
        {
            if (m_mdPreview is null)
            {
                m_mdPreview = new MarkdownPreview();
                m_mdPreview.ThemeBinding.Bind(this, p => p.Theme, DualBindingMode.OneWay);
            }
            m_mdPreview.MarkdownText = markdown;
            return m_mdPreview;
        }

        /// <summary>
        /// One help viewer is created lazily and reused; each call browses to the entry's card URL.
        /// </summary>
        protected HelpViewer PrepareHelpPreview(EditorLibraryEntry entry)
        {
            if (m_helpPreview is null)
            {
                m_helpPreview = new HelpViewer();
                m_helpPreview.ThemeBinding.Bind(this, p => p.Theme, DualBindingMode.OneWay);
            }
            m_helpPreview.Browse(entry.Card?.Url);
            return m_helpPreview;
        }

        /// <summary>
        /// Swaps the current <see cref="DataContext.Codes"/> with <see cref="IEditor.Preview"/>.
        /// </summary>
        protected void OnIsViewingChanged(bool viewing)
        {
            if (GetModel() is not IEditor vm) return;
            if (viewing)
            {
                // Unknown preview sources are treated as the current code.
                switch (vm.Preview.PreviewSource)
                {
                    case PreviewSource.Script:
                    default:
                        OnPreviewChanged(vm.Preview.Code);
                        break;

                    case PreviewSource.Help:
                        OnPreviewChanged(vm.Preview.HelpEntry);
                        break;
                }
            }
            else
            {
                // Leaving preview mode shows the current code again, or nothing when there is
                // none.
                OnPreviewChangedToUnknown(vm);
            }
        }

        /// <summary>
        /// Swap the current <see cref="IEditor.Preview.Code"/> content.
        /// </summary>
        protected void OnPreviewChanged(ICode preview)
        {
            if (GetModel() is not IEditor vm) return;
            if (preview is not null)
            {
                // An existing preview editor wins over rendering markdown, as long as code is
                // being viewed.
                if (vm.Preview.IsViewingCode && vm.Codes.TryFindPreviewEditor(out var item))
                {
                    SetControl(item.GetWidget<Control>());
                }
                else if (Rhino.Runtime.Code.Languages.LanguageSpec.Markdown.Matches(preview.LanguageSpec))
                {
                    SetControl(PrepareMarkdownPreview(preview.Text));
                }
                else
                {
                    OnPreviewChangedToUnknown(vm);
                }
            }
            else
            {
                OnPreviewChangedToUnknown(vm);
            }
        }

        /// <summary>
        /// Swap the current <see cref="IEditor.Preview.HelpEntry"/> content.
        /// </summary>
        protected void OnPreviewChanged(EditorLibraryEntry preview)
        {
            if (GetModel() is not IEditor vm) return;
            if (preview is not null)
            {
                // A missing URL or one equal to UriSet.Empty means there is no page to show, so
                // the current editor returns.
                if (preview.Card.Url?.Equals(UriSet.Empty) ?? true)
                {
                    OnPreviewChangedToUnknown(vm);
                }
                else
                {
                    SetControl(PrepareHelpPreview(preview));
                }
            }
            else
            {
                OnPreviewChangedToUnknown(vm);
            }
        }

        protected void OnPreviewChangedToUnknown(IEditor vm)
        {
            // Shows the current code item's editor, or clears the content when there is no current
            // item.
            if (vm.Codes.Current is ICodeEditItem item)
            {
                SwapEditor(item);
            }
            else
            {
                SetControl(null);
            }
        }

        /// <summary>
        /// Swap the <see cref="Content"/> and focus the current editor.
        /// </summary>
        protected void OnCurrentCodeChanged(ICodeEditItem current)
        {
            // Every change of current code swaps the content and focuses it, even while a preview
            // is showing.
            FocusEditor(current);
        }

        /// <summary>
        /// Adds a new gui for the context menu.
        /// </summary>
        protected void OnEditorContextMenuClick(TextEditorMenuArgs e)
        {
            if (GetModel() is not IEditor vm) return;
            // A new popup is built on each right-click from the model's text context menu.
            var menu = vm.MenuBar.GetTextContextMenu();
            var popup = new EditorMenu();
            popup.DataStoreBinding.Bind(menu, g => g.Menus, DualBindingMode.OneWay);
            popup.ThemeBinding.Bind(this, m => m.Theme, DualBindingMode.OneWay);
            // The popup is shown over the window that contains this panel.
            popup.Show(FindParent<Window>());
        }

        /// <inheritdoc />
        protected override void OnThemeChanged()
        {
            base.OnThemeChanged();
            // The spinner takes the preview fill color so it matches the preview area it replaces.
            m_progress.BackgroundColor = Theme.PreviewEditorFillColor;
            this.BackgroundColor = Theme.FieldColor;
        }

        /// <inheritdoc />
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Previews are created lazily, so either may still be null here; fields are
                // cleared after disposal.
                m_mdPreview?.Dispose();
                m_mdPreview = default;
                m_helpPreview?.Dispose();
                m_helpPreview = default;
            }
            base.Dispose(disposing);
        }
    }
}
