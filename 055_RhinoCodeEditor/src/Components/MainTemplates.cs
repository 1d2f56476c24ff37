/*
 * Fills the templates panel for IMainTemplates models. It adds header buttons for errors, filter,
 * add, clear and change directory, plus one SiteItemCell column that carries the rename and remove
 * commands. A right click opens a context menu built from the model, a double click runs the
 * model's open command, and expand and collapse forward to the items' async TryExpand and
 * TryReduce. Those handlers are async void, so each one catches and logs exceptions through
 * RhinoCode.Logger. Showing the panel calls the model's Open, and Dispose removes the double-click
 * handler before the base unhooks its own events.
 */
using System;
using Eto.Drawing;
using Eto.Forms;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.UI;
using Rhino.Runtime.Code;

namespace RhinoCodeEditor.Components
{
	#region *** MainTemplates ***

	/// <inheritdoc />
	public class MainTemplates : EditorTemplates<IMainTemplates>
	{
		/// <summary>
		/// <see cref="SiteItemCell"/> template cell binding single command delegate.
		/// </summary>
		protected readonly SiteItemCell m_dataCell;

		#region *** Initialization ***

		/// <inheritdoc />
		public MainTemplates()
			: base()
		{
			// Set main controls
			PushButton PB_OpenErrors = new PushButton(true);
			PB_OpenErrors.CommandBinding.BindDataContext((IMainTemplates m) => m.OpenErrorsCommand);
			// The errors button and its separator below are visible only while the model has
			// errors.
			PB_OpenErrors.VisibleBinding.BindDataContext((IMainTemplates m) => m.HasErrors);
			PB_OpenErrors.ThemeBinding.Bind(this, (MainTemplates t) => t.Theme);

			// Set gui bindings
			m_header.RightTray.AddToTray(PB_OpenErrors, false);
			var S_sepErrors = m_header.RightTray.AddSeparatorToTray(true);
			S_sepErrors.ThemeBinding.Bind(this, (MainTemplates t) => t.Theme);
			S_sepErrors.VisibleBinding.BindDataContext((IMainTemplates m) => m.HasErrors);

			ToggleButton TB_filter = new ToggleButton(true);
			TB_filter.CommandBinding.BindDataContext((IMainTemplates m) => m.FilterCommand);
			TB_filter.ThemeBinding.Bind(this, (MainTemplates t) => t.Theme);

			// Set gui bindings
			m_header.RightTray.AddToTray(TB_filter, false);
			// This separator after the filter button has no visibility binding, so it is always
			// shown.
			var S_sepClear = m_header.RightTray.AddSeparatorToTray(true);
			S_sepClear.ThemeBinding.Bind(this, (MainTemplates t) => t.Theme);

			PushButton PB_add = new PushButton(true);
			PB_add.CommandBinding.BindDataContext((IMainTemplates m) => m.AddCodeCommand);
			PB_add.ThemeBinding.Bind(this, (MainTemplates t) => t.Theme);

			// Set gui bindings
			m_header.RightTray.AddToTray(PB_add, false);

			PushButton PB_remove = new PushButton(true);
			PB_remove.CommandBinding.BindDataContext((IMainTemplates m) => m.ClearDirectoryCommand);
			PB_remove.ThemeBinding.Bind(this, (MainTemplates t) => t.Theme);

			// Set gui bindings
			m_header.RightTray.AddToTray(PB_remove, false);

			PushButton PB_change = new PushButton(true);
			PB_change.CommandBinding.BindDataContext((IMainTemplates m) => m.ChangeDirectoryCommand);
			PB_change.ThemeBinding.Bind(this, (MainTemplates t) => t.Theme);

			m_header.RightTray.AddToTray(PB_change, false);

			// Set data cell
			m_dataCell = new SiteItemCell(m_tree);
            // The tree gets its only column here, built by the data cell.
            m_tree.Columns.Add(m_dataCell.CreateColumn());

			// Set gui bindings
			m_tree.MouseDoubleClick += OnTreeMouseDouble;

			// Set data cell commands
			this.BindDataContext(Binding.Delegate<MainTemplates, IOneCommand<Window, ILibraryItem>>(null, (p, c) => p.m_dataCell.RenameOneCommand = c), Binding.Property((IMainTemplates m) => m.RenameOneCommand));
			// The remove command reaches the cell through a delegate binding, like rename above,
			// so any new command from the model replaces the cell's current one.
			this.BindDataContext(Binding.Delegate<MainTemplates, IOneCommand<Window, ILibraryItem>>(null, (p, c) => p.m_dataCell.RemoveOneCommand = c), Binding.Property((IMainTemplates m) => m.RemoveOneCommand));
		}

		#endregion

		#region *** Events ***

		/// <inheritdoc />
		protected override void OnThemeChanged()
		{
			base.OnThemeChanged();
			// This keeps the data cell's theme in step with the panel after the base has handled
			// its own change.
			m_dataCell.Theme = Theme;
		}

		/// <inheritdoc />
		protected override void OnTreeMouseDown(object sender, MouseEventArgs e)
		{
			base.OnTreeMouseDown(sender, e); 
			
			// When TryGrab takes the press, no context menu is built.
			if (TryGrab(e)) return;

			IMainTemplates vm = GetModel();
			if (vm is not null && e.Buttons.HasFlag(MouseButtons.Alternate))
			{
				// The pointer location is mapped into tree coordinates for GetCellAt.
				var pos = m_tree.PointFromScreen(m_tree.PointToScreen(e.Location));
				if (m_tree.GetCellAt(pos)?.Item is ITreeGridItem item)
				{
					// The item under the pointer becomes the selection before the menu opens, so
					// the tree shows which item the menu belongs to.
					m_tree.SelectedItem = item;
					if (item is ITemplateItem litem && vm.TryGetMenu(litem, out IGroupMenu mitem))
					{
						var menu = new EditorMenu();

						menu.DataStoreBinding.Bind(mitem, (IGroupMenu g) => g.Menus);
						menu.ThemeBinding.Bind(this, (MainTemplates m) => m.Theme);

						// The menu opens over the panel's parent window, and its entries come from
						// the model's IGroupMenu.Menus.
						menu.Show(FindParent<Window>());
					}
				}
			}
		}

		/// <summary>
		/// Invoked when the tree view is double clicked.
		/// </summary>
		protected virtual async void OnTreeMouseDouble(object sender, MouseEventArgs e)
		{
			try
			{
				// Any exception from opening the selection is caught and logged, since an async
				// void handler has no caller to receive it.
				await GetModel()?.OpenSelectedCommand?.Execute();
			}
			catch (Exception ex)
			{
				RhinoCode.Logger.Error($"Error when opening example tree item | {ex}");
			}
		}

		/// <inheritdoc />
		protected override async void OnTreeExpanded(object sender, TreeGridViewItemEventArgs e)
		{
			try
			{
				// Only items marked expandable are asked to expand.
				if (e.Item is ITemplateItem item && item.IsExpandable)
				{
					await item.TryExpand();
				}
			} 
			catch (Exception ex)
			{
				RhinoCode.Logger.Error($"Error expanding templates tree item  | {ex}");
			}
		}

		/// <inheritdoc />
		protected override async void OnTreeReduced(object sender, TreeGridViewItemEventArgs e)
		{
			try
			{
				// Only items the model reports as expanded are asked to reduce.
				if (e.Item is ITemplateItem item && item.Expanded)
				{
					await item.TryReduce();
				}
			}
			catch (Exception ex)
			{
				RhinoCode.Logger.Error($"Error reducing templates tree item  | {ex}");
			}
		}

		/// <inheritdoc />
		protected override void OnShown(EventArgs e)
		{
			base.OnShown(e);

			// The model is opened each time the panel is shown, if one is set.
			GetModel()?.Open();
		}

		#endregion

		/// <inheritdoc />
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// This undoes the double-click subscription made in the constructor. The base then
				// removes the selection, expand and collapse handlers.
				m_tree.MouseDoubleClick -= OnTreeMouseDouble;
			}
			base.Dispose(disposing);
		}
	} 

	#endregion
}
