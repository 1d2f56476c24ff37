/*
 * Supplies the templates panel with its card commands and builds its context menus on demand.
 * CardCommands yields whichever of the change-directory, filter and clear-directory commands are
 * set, in that order. TryGetMenu checks what a template item wraps and hands off to a path menu or
 * a code menu, while TryGetAddMenu builds the add menu for the library's first path. Most menu
 * entries come from the Commands provider, so when it is null those entries are left out.
 */
using Eto.Forms;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using System.Collections.Generic;
using System.Linq;

namespace RhinoCodeEditor.Aspects
{

  public class MainTemplatesVM : EditorTemplatesVM, IMainTemplates
  {
    #region Commands

    /// <summary>
    /// Null commands are skipped, so the sequence can be empty, and it is evaluated again on each
    /// enumeration.
    /// </summary>
    public override IEnumerable<ICommand> CardCommands
    {
      get
      {
        if (ChangeDirectoryCommand != null)
          yield return ChangeDirectoryCommand;
        if (FilterCommand != null)
          yield return FilterCommand;
        if (ClearDirectoryCommand != null)
          yield return ClearDirectoryCommand;
      }
    }

    #endregion
    #region Renaming and Removing

    protected IOneCommand<Window, ILibraryItem> m_renameOneCmd;
    protected IOneCommand<Window, ILibraryItem> m_removeOneCmd;

    public IOneCommand<Window, ILibraryItem> RenameOneCommand
    {
      get => m_renameOneCmd;
      set
      {
        // Assigning the same instance returns early, so no change notification is raised.
        if (ReferenceEquals(m_renameOneCmd, value))
          return;

        m_renameOneCmd = value;
        OnPropertyChanged(nameof(RenameOneCommand));
      }
    }

    public IOneCommand<Window, ILibraryItem> RemoveOneCommand
    {
      get => m_removeOneCmd;
      set
      {
        if (ReferenceEquals(m_removeOneCmd, value))
          return;

        m_removeOneCmd = value;
        OnPropertyChanged(nameof(RemoveOneCommand));
      }
    }

    /// <summary>
    /// May be null: every menu builder reaches it through ?. so a missing provider drops its
    /// entries instead of throwing.
    /// </summary>
    public IMainCommands Commands { get; set; }

    #endregion
    #region Menus

    // create the add menu for the first path of the library
    public virtual bool TryGetAddMenu(out IGroupMenu menu)
    {
      menu = null;

      if (HasLibrary)
      {
        // Only the first path is used, and First() throws if the library reports no paths.
        var path = Library.GetPaths().First();

        var groupMenu = new CommandGroupMenu("editor.templates.menu", string.Empty);
        foreach (var cmd in Commands?.GetTemplatesAddCommands(this, path) ?? Enumerable.Empty<ICommand>())
          groupMenu.Add(new CommandMenu(cmd));

        menu = groupMenu;
        return true;
      }

      return false;
    }

    // Create menu for the selected item, determining if it's a path or code
    public virtual bool TryGetMenu(ITemplateItem item, out IGroupMenu menu)
    {
      menu = null;

      // The path check runs first, so an item that yields both a path and code gets the path menu;
      // an item with neither returns false and a null menu.
      if (item.TryGet(out ILibraryPath path))
        return TryGetMenu(item, path, out menu);
      if (item.TryGet(out ICode code))
        return TryGetMenu(item, code, out menu);
      return false;
    }

    protected virtual bool TryGetMenu(ITemplateItem item, ILibraryPath path, out IGroupMenu menu)
    {
      var group = new CommandGroupMenu("editor.templates.path.menu", string.Empty);
  
      group.AddIfNotNull(Commands?.GetTemplatesCopyPathOneCommand(item));
      group.AddIfNotNull(Commands?.GetTemplatesRevealOneCommand(item));
  
      group.AddSeparator();
      // Same add commands as TryGetAddMenu, but aimed at the clicked path instead of the library's
      // first path.
      foreach (var cmd in Commands?.GetTemplatesAddCommands(this, path) ?? Enumerable.Empty<ICommand>())
        group.Add(new CommandMenu(cmd));

      menu = group;
      return true;
    }

    protected virtual bool TryGetMenu(ITemplateItem item, ICode code, out IGroupMenu menu)
    {
      var group = new CommandGroupMenu("editor.templates.code.menu", string.Empty);

      // AddIfNotNull drops whichever of these commands is unset, so the menu can start with the
      // rename entries.
      group.AddIfNotNull(OpenSelectedCommand);
      group.AddIfNotNull(OpenSelectedTemplateCommand);
  
      group.AddIfNotNull(Commands?.GetTemplatesRenameOneCommand(item));
      group.AddIfNotNull(Commands?.GetTemplatesRemoveOneCommand(item));
  
      // Separates the open, rename and remove entries from the copy-path and reveal entries.
      group.AddSeparator();
      group.AddIfNotNull(Commands?.GetTemplatesCopyPathOneCommand(item));
      group.AddIfNotNull(Commands?.GetTemplatesRevealOneCommand(item));

      menu = group;
      return true;
    }

    #endregion
  }
}
