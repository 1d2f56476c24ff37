/*
 * Builds context menu items from a list of menu descriptions and rebuilds them when an observable
 * list changes. Setting DataStore stops following an observable old list, clears the items, adds
 * one item per description, and then follows the new list if it is observable. Each change event
 * throws away all items and rebuilds them from the sender rather than applying the single change.
 * AddMenu picks the item kind from the description's runtime type and binds its text, visibility,
 * command and theme.
 */
using Eto.Drawing;
using Eto.Forms;
using System.Linq.Expressions;
using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.UI;
using System.Collections.Specialized;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using RhinoCodeEditor.Components;

namespace RhinoCodeEditor.Menus;

public class CommandContextMenu : BaseContextMenu
{
	protected IEnumerable<IMenu> m_datastore;

	public BindableBinding<CommandContextMenu, IEnumerable<IMenu>> DataStoreBinding => new BindableBinding<CommandContextMenu, IEnumerable<IMenu>>(this, Binding.Property<IEnumerable<IMenu>>("DataStore"));

	public IEnumerable<IMenu> DataStore
	{
		get
		{
			return m_datastore;
		}
		set
		{
			// Assigning the same list does nothing, with no rebuild and no change raised.
			if (ReferenceEquals(m_datastore, value)) return;

			if (m_datastore is INotifyCollectionChanged oldCollection)
			{
				// An observable old list stops being followed before the items are cleared.
				oldCollection.CollectionChanged -= OnDataStoreChanged;
			}

			Items.Clear();

			m_datastore = value;

			// A null list leaves the menu empty.
			if (m_datastore is { } menus)
			{
                foreach (var menu in menus)
                    AddMenu(menu);
            }

			if (m_datastore is INotifyCollectionChanged newCollection)
			{
				newCollection.CollectionChanged += OnDataStoreChanged;
			}

			OnPropertyChanged();
		}
	}

	protected void OnDataStoreChanged(object sender, NotifyCollectionChangedEventArgs e)
	{
		// If the sender is not a menu list, the current items stay as they are.
		if (sender is IEnumerable<IMenu> newItems)
		{
			Items.Clear();

			foreach (var menu in newItems)
				AddMenu(menu);
		}
	}

	protected void AddMenu(IMenu menu)
	{
		// Cases are tested in order and the first matching type wins, so a subtype must come
		// before its base; a description that matches no case adds nothing.
		switch (menu)
		{
			case CommandGroupMenu group:
				var subMenu = new EditorSubMenu();
				subMenu.TextBinding.Bind(group, g => g.Title);
				subMenu.VisibleBinding.Bind(group, g => g.Visible);
                subMenu.DataStoreBinding.Bind(group, g => g.Menus);
				// Submenus take their theme from this menu, so they follow its later theme
				// changes.
				subMenu.ThemeBinding.Bind(this, m => m.Theme);
				Items.Add(subMenu);
			break;

			case Rhino.Runtime.Code.Editor.Aspects.SeparatorMenu separator:
				var sep = new SeparatorMenuItem { Order = 0 };
				sep.Bind(i => i.Visible, separator, s => s.Visible);
				Items.Add(sep);
				break;

			case LegacyCommandMenu cmd:
				var item = new CommandMenuItem(cmd.Command);
                item.Bind(i => i.Visible, cmd, b => b.Visible);
				Items.Add(item);
				break;

			case Aspects.CommandToggleMenu toggle:
				var toggleItem = new Components.CommandToggleMenu();
				toggleItem.CommandBinding.Bind(toggle, b => b.Command);
                toggleItem.VisibleBinding.Bind(toggle, b => b.Visible);
				toggleItem.ThemeBinding.Bind(this, m => m.Theme);
                Items.Add(toggleItem);
				break;

            case Aspects.CommandMenu command:
                var commandItem = new CommandButtonMenu();
                commandItem.CommandBinding.Bind(command, b => b.Command);
                commandItem.VisibleBinding.Bind(command, b => b.Visible);
                commandItem.ThemeBinding.Bind(this, m => m.Theme);
                Items.Add(commandItem);
                break;
        }
	}
}
