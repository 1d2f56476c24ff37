using System;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
#if !WINDOWS
using System.Windows.Input;
#endif
using Eto;
using Eto.Drawing;
using Eto.Forms;
using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.UI;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;

#if !EAGLE
using Rhino.Runtime.Code.Editor.Commands;
#endif

namespace RhinoCodeEditor.Components
{
	public class EditorHelp : EditorBrowserPanel<IEditorHelp, IHelpItem>
	{
		protected readonly ItemCell m_dataCell;
		protected readonly SearchBoxTray m_searchTextTray;
		protected IEditorHelp m_cachedvm;

		protected class ItemDrawable : TreeItemDrawable<IHelpItem>
		{
			protected static readonly Version s_emptyVersion = new Version();

			public ItemDrawable(TreeGridView tree) : base(tree) { }
		}

		protected class ItemCell : TreeItemCell<ItemDrawable, IHelpItem>
		{
			public ItemCell(TreeGridView tree) : base(tree) { }

			protected override ItemDrawable CreateDrawable()
				=> new ItemDrawable(m_tree);
		}


		public EditorHelp()
		{
			// Init header
			m_searchTextTray = new SearchBoxTray(100) { BorderBottom = 1, PaddingBottom = 1 };

			// Set header buttons
			var caseButton = new ToggleButton(true);
			caseButton.CommandBinding.BindDataContext<IEditorHelp>(m => m.ToggleTipDotsCommand);
			caseButton.ThemeBinding.Bind(this, t => t.Theme);
			m_header.RightTray.AddToTray(caseButton, false);

			m_header.RightTray.AddSeparatorToTray(true).ThemeBinding.Bind(this, t => t.Theme);
			var wholeWordsButton = new ToggleButton(true);
			wholeWordsButton.CommandBinding.BindDataContext<IEditorHelp>(m => m.ToggleMatchCaseCommand);
			wholeWordsButton.ThemeBinding.Bind(this, t => t.Theme);
			m_header.RightTray.AddToTray(wholeWordsButton, false);

			var regexButton = new ToggleButton(true);
			regexButton.CommandBinding.BindDataContext<IEditorHelp>(m => m.ToggleWholeWordCommand);
			regexButton.ThemeBinding.Bind(this, t => t.Theme);
			m_header.RightTray.AddToTray(regexButton, false);

			var wordWrapButton = new ToggleButton(true);
			wordWrapButton.CommandBinding.BindDataContext<IEditorHelp>(m => m.ToggleRegexCommand);
			wordWrapButton.ThemeBinding.Bind(this, t => t.Theme);
			m_header.RightTray.AddToTray(wordWrapButton, false);

			m_header.RightTray.AddSeparatorToTray(true).ThemeBinding.Bind(this, t => t.Theme);
			var lineNumbersButton = new ToggleButton(true);
			lineNumbersButton.CommandBinding.BindDataContext<IEditorHelp>(m => m.ToggleLegacyLibrariesCommand);
			lineNumbersButton.ThemeBinding.Bind(this, t => t.Theme);
			m_header.RightTray.AddToTray(lineNumbersButton, false);

			// Bind search header button commands
			m_header.MessagesBinding.BindDataContext<IEditorHelp>(m => m.Messages);

			// Bind search text tray command
			m_searchTextTray.SearchBox.TextBinding.BindDataContext<IEditorHelp>(m => m.SearchTerm, DualBindingMode.TwoWay);
			m_searchTextTray.SearchBox.PlaceholderTextBinding.BindDataContext<IEditorHelp>(m => m.SearchPlaceholder);
			m_searchTextTray.SearchBox.EnabledBinding.BindDataContext<IEditorHelp>(m => m.HasLibrary);
			m_searchTextTray.SearchBox.StatusBinding.BindDataContext<IEditorHelp>(m => m.SearchTermStatus);

			// Bind search text tray commands
			m_searchTextTray.PrevTermCommandBinding.BindDataContext<IEditorHelp>(m => m.PrevTermCommand);
			m_searchTextTray.NextTermCommandBinding.BindDataContext<IEditorHelp>(m => m.NextTermCommand);
			m_searchTextTray.ClearCommandBinding.BindDataContext<IEditorHelp>(m => m.ClearSearchCommand);

			// Bind tray theme
			m_searchTextTray.ThemeBinding.Bind(this, t => t.Theme);

			// Creates columns
			m_dataCell = new(m_tree);
			m_tree.Columns.Add(m_dataCell.CreateColumn());

			// Init tree
			m_tree.SelectionChanged += OnTreeSelection;
			m_tree.Expanded += OnTreeExpanded;
			m_tree.Collapsed += OnTreeReduced;

			// Bind the tree data
			m_tree.BindDataContext(c => c.DataStore, (IEditorHelp m) => m.Tree);

			// Hide if there is no library
			this.BindDataContext(
				Binding.Delegate<EditorHelp, bool>(null, (p, v) => p.SwapContents(v)),
				Binding.Property((IEditorHelp m) => m.HasLibrary));

			// Bind the title to something meaningful
			TitleBinding.BindDataContext<IEditorHelp>(m => m.Title);
		}

		public void FocusSearchBox()
			=> m_searchTextTray.SearchBox.Focus();

		protected override void OnDataContextChanged(EventArgs e)
		{
			base.OnDataContextChanged(e);

			if (DataContext is IEditorHelp vm)
			{
				if (vm == m_cachedvm)
					return;

				DropVM();
				CacheVM(vm);
				return;
			}

			DropVM();
		}

		protected override void OnThemeChanged()
		{
			base.OnThemeChanged();
			m_dataCell.Theme = Theme;
		}

		protected virtual async void OnTreeExpanded(object sender, TreeGridViewItemEventArgs e)
		{
			try
			{
				if (e.Item is IHelpLibraryPath p && p.IsExpandable)
				{
					await p.TryExpand();
				}
			}
			catch (Exception err)
			{
				RhinoCode.Logger.Error($"Error expanding templates tree item | {err}");
			}
		}

		protected virtual async void OnTreeReduced(object sender, TreeGridViewItemEventArgs e)
		{
			try
			{
				if (e.Item is IHelpLibraryPath p && p.Expanded)
				{
					await p.TryReduce();
				}
			}
			catch (Exception err)
			{
				RhinoCode.Logger.Error($"Error reducing templates tree item | {err}");
			}
		}

		protected override void OnTreeMouseDown(object sender, MouseEventArgs e)
		{
			base.OnTreeMouseDown(sender, e);

			if (GetModel() is IEditorHelp vm)
			{
				// Right Click
				if (e.Buttons.HasFlag(MouseButtons.Alternate))
				{
					var location = m_tree.PointFromScreen(m_tree.PointToScreen(e.Location));
					if (m_tree.GetCellAt(location)?.Item is ITreeGridItem item)
					{
						// Set the selection on the item under right click
						m_tree.SelectedItem = item;

						// Find view model that matches that item
						if (item is IHelpItem targetVM
							&& vm.TryGetMenu(targetVM, out var targetChild))
						{
							var menu = new EditorMenu();
							menu.DataStoreBinding.Bind(targetChild, g => g.Menus);
							menu.ThemeBinding.Bind(this, m => m.Theme);

							// Show it
							menu.Show(FindParent<Window>());
						}
					}
				}
			}
		}

		protected virtual void OnTreeSelection(object sender, EventArgs e)
		{
			if (GetModel() is IEditorHelp vm)
			{
				vm.Selected = m_tree.SelectedItems.OfType<IHelpItem>().FirstOrDefault();
			}
		}

		protected override void OnShown(EventArgs e)
		{
			base.OnShown(e);

			// Load libraries
			(GetModel() as IHelpAspect)?.LoadLibraries();
		}

		protected void SwapContents(bool hasLibrary)
		{
			if (hasLibrary)
			{
				m_container.Content = new TableLayout() {
					Rows = {
						new TableRow(){
							Cells = {m_searchTextTray},
							ScaleHeight = false
						},
						new TableRow(){
							Cells = {m_tree},
							ScaleHeight = true
						},
					}
				};
			}
			else
			{
				m_container.Content = default;
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				m_tree.SelectionChanged -= OnTreeSelection;
				m_tree.Expanded -= OnTreeExpanded;
				m_tree.Collapsed -= OnTreeReduced;
			}

			base.Dispose(disposing);
		}

		private void CacheVM(IEditorHelp vm)
		{
			m_cachedvm = vm;
			m_cachedvm.Tree.CollectionChanged += OnModelDataExpanded;
		}

		private void DropVM()
		{
			if (m_cachedvm is not null)
			{
				m_cachedvm.Tree.CollectionChanged -= OnModelDataExpanded;
				if (ReferenceEquals(m_tree.DataStore, m_cachedvm.Tree))
					m_tree.DataStore = default;
				m_cachedvm = default;
			}
		}
	}
}
