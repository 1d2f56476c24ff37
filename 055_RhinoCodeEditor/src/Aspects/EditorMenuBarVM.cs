/*
 * Builds the editor's top menu bar from a commands object. BuildMenus asks six overridable
 * factories for the File, Edit, Run, Tools, Window and Help menus, then replaces the bar's items
 * with them. Each factory and both context-menu getters return one shared empty menu unless
 * overridden. BuildMenus does nothing until Commands is set, and toggling ShowPythonMenus pushes
 * the flag to the command group menus already in the bar.
 */
using System.Collections.Generic;
using System.Linq;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.UI;

namespace RhinoCodeEditor.Aspects
{
  public class EditorMenuBarVM<TCommands> : MenuBarAspect, IEditorMenuBar<TCommands>, IEditorMenuBar where TCommands : IEditorCommands
  {
    protected TCommands m_commands;
    public TCommands Commands
    {
      get => m_commands;
      set
      {
        // Casting to object allows a reference comparison on the unconstrained generic, so
        // reassigning the same instance raises no change notification.
        if ((object)m_commands == (object)value) return;
        m_commands = value;
        OnPropertyChanged();
      }
    }

    protected readonly CommandGroupMenu m_emptyMenu
      = new CommandGroupMenu("editor.menus.empty", string.Empty);

    protected bool m_pyMenus = true;

    public bool ShowPythonMenus
    {
      get => m_pyMenus;
      set
      {
        if (m_pyMenus != value)
        {
          m_pyMenus = value;
          OnPropertyChanged();
          OnShowPythonMenusChanged();
        }
      }
    }

    public virtual IGroupMenu GetTabContextMenu() => m_emptyMenu;
    public virtual IGroupMenu GetTextContextMenu() => m_emptyMenu;

    public void BuildMenus()
    {
      if (m_commands is null) return;
      var menus = new List<Menu>();
      var fileMenu = CreateFileMenu();
      menus.Add(fileMenu);
      var editMenu = CreateEditMenu();
      menus.Add(editMenu);
      var runMenu = CreateRunMenu();
      menus.Add(runMenu);
      var toolsMenu = CreateToolsMenu();
      menus.Add(toolsMenu);
      var windowMenu = CreateWindowMenu();
      menus.Add(windowMenu);
      var helpMenu = CreateHelpMenu();
      menus.Add(helpMenu);
      // The list is built in display order from File to Help and handed to m_items in one call.
      m_items.ReplaceAny(menus);
    }

    protected virtual CommandGroupMenu CreateFileMenu() => m_emptyMenu;
    protected virtual CommandGroupMenu CreateEditMenu() => m_emptyMenu;
    protected virtual CommandGroupMenu CreateRunMenu() => m_emptyMenu;
    protected virtual CommandGroupMenu CreateToolsMenu() => m_emptyMenu;
    protected virtual CommandGroupMenu CreateWindowMenu() => m_emptyMenu;
    protected virtual CommandGroupMenu CreateHelpMenu() => m_emptyMenu;

    /// <summary>
    /// Commands must be set before this runs, because each of the three policy toggle commands is
    /// read from it.
    /// </summary>
    protected virtual CommandGroupMenu CreatePauseOnExceptionMenu()
    {
      var menu = new CommandGroupMenu(
        "editor.menus.pauseOnExceptionPolicy",
        $"&{Localization.LocalizeString("Pause On Exception Policy", 9)}"
      );
      menu.Add(m_commands.TogglePauseOnAnyExceptionPolicyCommand, false);
      menu.Add(m_commands.TogglePauseOnUncaughtExceptionPolicyCommand, false);
      menu.Add(m_commands.TogglePauseOnNoExceptionPolicyCommand, false);

      return menu;
    }

    protected virtual void OnShowPythonMenusChanged()
    {
      // Only CommandGroupMenu entries are toggled; any other items in m_items are left as they
      // are.
      foreach (var menu in m_items.OfType<CommandGroupMenu>())
      {
        menu.TogglePythonMenus(m_pyMenus);
      }
    }
  }
}
