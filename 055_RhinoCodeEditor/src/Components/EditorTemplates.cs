/*
 * Shows a model's template tree in a browser panel, with a search tray above it, and binds the
 * header, the tip-dot board, the search box and the tree to an IEditorTemplates data context. When
 * the data context changes, the panel drops the cached model's Tree subscription before caching
 * the new model, so only one model's CollectionChanged feeds OnModelDataExpanded at a time. A tree
 * selection is copied into the model only after WaitMaybeDragAsync returns true. SwapContents
 * rebuilds the container whenever HasLibrary changes. Subclasses supply expand and collapse
 * handling, and Dispose unhooks the tree events that the constructor subscribed.
 */
using System;
using Eto.Drawing;
using Eto.Forms;
using Rhino;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;
using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.UI;

namespace RhinoCodeEditor.Components
{
	/// <summary>
	/// Member type alias for this class <see cref="EditorTemplates{TModel}"/> generic type.
	/// </summary>
	/// <typeparam name="TModel"><see cref="Rhino.Runtime.Code.Editor.Aspects.ILibraryAspect"/> subclass generic type.</typeparam>
	public abstract class EditorTemplates<TModel> : EditorBrowserPanel<TModel, ITemplateItem>
		where TModel : class, IEditorTemplates
	{
		/// <summary>
		/// <see cref="Editor"/> template search binding <see cref="Control"/>.
		/// </summary>
		protected readonly SearchBoxTray m_searchTextTray;

		/// <summary>
		/// Cached <see cref="IEditorTemplates"/> view model.
		/// </summary>
		protected IEditorTemplates m_cachedvm;

		#region *** Abstract methods ***

		/// <summary>
		/// Invoked when the <see cref="TreeGridView"/> item expands.
		/// </summary>
		protected abstract void OnTreeExpanded(object sender, TreeGridViewItemEventArgs e);

		/// <summary>
		/// Invoked when the <see cref="TreeGridView"/> item reduces/collapses.
		/// </summary>
		protected abstract void OnTreeReduced(object sender, TreeGridViewItemEventArgs e);

		#endregion

		#region *** Initialization ***

		/// <inheritdoc />
		public EditorTemplates()
			: base()
		{
			// Main controls
			m_searchTextTray = new SearchBoxTray(100d)
			{
				BorderBottom = 1,
				PaddingBottom = 1,
			};
			// The board shows the model's title, card message, commands, learn-more link and card.
			var board = new ControlBoardTipDot();

			// Bind data context
			board.HeaderBinding.BindDataContext((IEditorTemplates m) => m.Title);
			board.MessageBinding.BindDataContext((IEditorTemplates m) => m.CardMessage);
			board.CommandsBinding.BindDataContext((IEditorTemplates m) => m.CardCommands);
			board.LearnMoreUriBinding.BindDataContext((IEditorTemplates m) => m.CardUri);
			board.CardBinding.BindDataContext((IEditorTemplates m) => m.Card);
			// Unlike the bindings above, visibility and theme bind to this panel rather than to
			// the data context, so they follow ShowTipDots and Theme.
			board.VisibleBinding.Bind(this, (EditorTemplates<TModel> c) => c.ShowTipDots);
			board.ThemeBinding.Bind(this, (EditorTemplates<TModel> t) => t.Theme);

			m_header.MessagesBinding.BindDataContext((IEditorTemplates m) => m.LibraryMessages);
			
			m_header.LeftTray.AddToTray(board, false);
			// Two-way, so typing writes the model's FiltersAspect.SearchTerm, and a term changed
			// in the model rewrites the box text.
			m_searchTextTray.SearchBox.TextBinding.BindDataContext((IEditorTemplates m) => m.FiltersAspect.SearchTerm, DualBindingMode.TwoWay);
			m_searchTextTray.SearchBox.PlaceholderTextBinding.BindDataContext((IEditorTemplates m) => m.SearchPlaceholder);
			// The search box stays disabled while the model reports no library.
			m_searchTextTray.SearchBox.EnabledBinding.BindDataContext((IEditorTemplates m) => m.HasLibrary);
			m_searchTextTray.ClearCommandBinding.BindDataContext((IEditorTemplates m) => m.ClearSearchCommand);
			m_searchTextTray.ThemeBinding.Bind(this, (EditorTemplates<TModel> t) => t.Theme);

			// Events bindings
			m_tree.SelectionChanged += OnTreeSelection;
			m_tree.Expanded += OnTreeExpanded;
			m_tree.Collapsed += OnTreeReduced;

			// Data bindings
			m_tree.DataStoreBinding.BindDataContext((IEditorTemplates m) => m.Tree);
			// A delegate binding calls SwapContents each time the model's HasLibrary changes, so
			// the search tray and tree appear or vanish with the library.
			this.BindDataContext(Binding.Delegate<EditorTemplates<TModel>, bool>(null, (p, hasLibrary) => p.SwapContents(hasLibrary)), Binding.Property((IEditorTemplates m) => m.HasLibrary));
			TitleBinding.BindDataContext((IEditorTemplates m) => m.Title);
			// Two-way, so toggling tip dots on the panel writes back to the model's
			// ShowPanelTipDots.
			ShowTipDotsBinding.BindDataContext((IEditorTemplates m) => m.ShowPanelTipDots, DualBindingMode.TwoWay);
		}

		#endregion

		#region *** Tools ***

		/// <summary>
		/// Sets focus on the search box.
		/// </summary>
		public void FocusSearchBox()
		{
			m_searchTextTray.SearchBox.Focus();
		}

		#endregion

		/// <inheritdoc />
		protected override void OnDataContextChanged(EventArgs e)
		{
			base.OnDataContextChanged(e);

			if (DataContext is IEditorTemplates vm)
			{
				// The same instance returns early, which keeps its single CollectionChanged
				// subscription instead of adding a second one.
				if (ReferenceEquals(m_cachedvm, vm)) return;
				else DropVM();

				// CacheVM runs only after DropVM, so the old model is unsubscribed before the new
				// one is hooked.
				CacheVM(vm);
				m_tree.DataStore = vm.Tree;
				m_boardCard.DataContext = vm.Card;
			}
			else
			{
				// A null context, or one that is not IEditorTemplates, clears the card and
				// releases any cached model.
				m_boardCard.DataContext = null;
				DropVM();
			}
		}

		#region *** Drag and drop ***

		/// <inheritdoc />
		protected override bool TryGetDrag(ITemplateItem item, out DataObject data)
		{
			// The out value must be set before the early return, so a panel without a model
			// reports no drag and null data.
			data = default;
			var vm = GetModel();
			if (vm is null) return false;
			else return vm.TryGetDrag(item, out data);
		}

		#endregion

		#region *** Events ***

		/// <summary>
		/// Invoked when the tree view selection changes.
		/// </summary>
		protected virtual async void OnTreeSelection(object sender, EventArgs e)
		{
			// The model is updated only when the wait returns true. In every case m_canPreview is
			// reset to true at the end, so a preview suppressed once is allowed on the next
			// selection.
			bool isSelecting = await WaitMaybeDragAsync();
			if (isSelecting)
			{
				IEditorTemplates vm = (IEditorTemplates)GetModel();
				if (vm is not null)
				{
					// Clearing first and then flagging each selected ITemplateItem makes the model
					// mirror the tree's current multi-selection rather than add to it.
					vm.UnSelect();
					foreach (var selected in m_tree.SelectedItems)
					{
						if (selected is ITemplateItem item) item.IsSelected = true;
					}

					// A preview runs only when m_canPreview is set.
					if (m_canPreview) vm.TryPreviewSelected();
				}
			}
			m_canPreview = true;
		}

		protected void SwapContents(bool hasLibrary)
		{
			// when there is no library, we hide the search tray and tree view
			if (hasLibrary)
			{
				// A new layout is built on each call. The search tray keeps its natural height and
				// the tree takes the remaining height.
				m_container.Content = new TableLayout
				{
					Rows =
					{
						new TableRow(m_searchTextTray)
						{
							ScaleHeight = false,
						},
						new TableRow(m_tree)
						{
							ScaleHeight = true,
						},
					},
				};
			}
			else
			{ 
			    // With no library the container is emptied, which hides both the search tray and
			    // the tree.
			    m_container.Content = default;
			} 
		}

		#endregion

		/// <inheritdoc />
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// These three events pair with the subscriptions made in the constructor.
				m_tree.SelectionChanged -= OnTreeSelection; 
				m_tree.Expanded -= OnTreeExpanded;
				m_tree.Collapsed -= OnTreeReduced;
			}
			base.Dispose(disposing);
		}

		void CacheVM(IEditorTemplates vm)
		{
			m_cachedvm = vm;
			// m_cachedvm keeps the subscribed model, so DropVM can unsubscribe it after
			// DataContext has already moved on.
			m_cachedvm.Tree.CollectionChanged += OnModelDataExpanded;
		}

		void DropVM()
		{
			// This does nothing when no model is cached, so the first assignment of a model can
			// call it safely.
			if (m_cachedvm is not null)
			{
				m_cachedvm.Tree.CollectionChanged -= OnModelDataExpanded;

				m_cachedvm = default;
				// The tree's store is cleared together with the cache so it never shows a released
				// model's tree.
				m_tree.DataStore = default;
			}
		}
	}
}
