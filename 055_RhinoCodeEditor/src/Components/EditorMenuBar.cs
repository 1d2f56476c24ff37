/*
 * Builds the menu bar from an editor view model's menu groups and rebuilds it whenever the data
 * context changes or the key bindings report changes. On each data context change the previous
 * view model is dropped and unsubscribed, the current menus and their bindings are removed, and
 * then the new view model is cached and its menus are created. On Mac the system application menu
 * stays in place, and help entries go into the native Help menu.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.UI;
using Eto.Forms;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor.Models;
using UIE = RhinoCodeEditor.UI.Extensions;
using Rhino.Runtime.Code.Editor.Aspects;

namespace RhinoCodeEditor.Components
{
	public class EditorMenuBar : BaseMenuBar
	{
		protected IEditor m_cachedvm;

		public EditorMenuBar()
		{
			// On Mac, only hide, hide-others and show-all are added from the system commands, and
			// they are placed at the front of the application menu.
			if(TargetOS.Mac == RhinoCode.TargetOS)
			{
				IncludeSystemItems = MenuBarSystemItems.Common;

				// Since Eto doesn't even create the other menu items we basically
				// just add the rest
				foreach (var item in SystemCommands)
				{
					switch (item.ID)
					{
						case "mac_hide":
						case "mac_hideothers":
						case "mac_showall":
							ApplicationMenu.Items.Add(item, 0);
							break;
						default:
							break;
					}
				}
			}
			else
			{
				IncludeSystemItems = MenuBarSystemItems.None;
			}

		}

		protected override void OnDataContextChanged(EventArgs e)
		{
			base.OnDataContextChanged(e);

			if (DataContext is IEditor vm)
			{
				// Dropping first unsubscribes the old view model, so its key changes no longer
				// rebuild this bar.
				DropVM();
				this.RemoveMenus();
				CacheVM(vm);
				CreateMenus(vm.MenuBar);
				return;
			}

			DropVM();
			this.RemoveMenus();
		}

		protected void OnKeysPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// m_cachedvm is non-null here because the handler is attached only while a view model
			// is cached.
			if (e.PropertyName == nameof(IKeyBindingsAspect.HasChanges))
			{
				this.RemoveMenus();
				CreateMenus(m_cachedvm.MenuBar);
			}
		}

		protected void RemoveMenus()
		{
			// On Mac, some menu items can't be removed
			var items = TargetOS.Mac == RhinoCode.TargetOS
				? Items.Where(i => i != ApplicationMenu).ToArray()
				: Items.ToArray();

			// Do the removal
			foreach (var item in items)
			{
				// The snapshot array lets items be removed from Items without changing the
				// collection being enumerated.
				Items.Remove(item);
			}

			// Remove bindings
			RemoveMenus(items);
		}

		protected void CreateMenus(IEditorMenuBar menubar)
		{
			bool mac = RhinoCode.TargetOS == TargetOS.Mac;
			// What an unfortunate place
			foreach (var group in menubar.GetItems().OfType<IGroupMenu>())
			{
				if(mac && group.Id == "editor.menus.help")
				{
					foreach (var menu in group.Menus)
					{
						// Menus that TryCreateMenu cannot convert are skipped silently.
						if(UIE.TryCreateMenu(menu, out var menuitem))
						{
							UIE.BindMenuItemTheme(this, menuitem);
							HelpMenu.Items.Add(menuitem);
						}
					}
				}
				else
				{
					var submenu = new EditorSubMenu();
					submenu.TextBinding.Bind(group, g => group.Title);
					submenu.DataStoreBinding.Bind(group, g => g.Menus);
					submenu.ThemeBinding.Bind(this, m => m.Theme);
					Items.Add(submenu);
				}
			}
		}

		protected static void RemoveMenus(IEnumerable<MenuItem> items)
		{
			// Remove all bindings
			foreach (var item in items)
			{
				// Clearing the command and bindings detaches each item from its view model, and
				// the recursion does the same for nested submenus.
				item.Command = default;
				item.Bindings.Unbind();
				item.Bindings.Clear();

				// Remove children too
				if (item is SubMenuItem submenu)
				{
					RemoveMenus(submenu.Items);
				}
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				this.RemoveMenus();
			}

			base.Dispose(disposing);
		}

		private void CacheVM(IEditor vm)
		{
			m_cachedvm = vm;
			m_cachedvm.Options.KeyOptionsAspect.Keys.PropertyChanged += OnKeysPropertyChanged;
		}

		private void DropVM()
		{
			if (m_cachedvm is not null)
			{
				m_cachedvm.Options.KeyOptionsAspect.Keys.PropertyChanged -= OnKeysPropertyChanged;
				m_cachedvm = default;
			}
		}
	}
}
