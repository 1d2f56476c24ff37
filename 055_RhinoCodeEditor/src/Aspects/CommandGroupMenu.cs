/*
 * Builds grouped menus from editor commands. A command that implements IToggleCommand becomes a
 * toggle item, and any other command becomes a plain item. Items added with the isPython flag are
 * also recorded in a side list, so TogglePythonMenus can show or hide them all at once without
 * touching the other entries. The small menu classes at the end take their ids from the command.
 */
using System.Collections.Generic;

using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;

namespace RhinoCodeEditor.Aspects;

public class CommandGroupMenu : GroupMenu
{
  /// <summary>
  /// Only the items flagged as Python are kept here. TogglePythonMenus touches nothing else.
  /// </summary>
  protected readonly List<Menu> m_pymenus = [];

  public CommandGroupMenu(string id, string title = "")
    : base(id, title)
  { }


  public void AddIfNotNull(ICommand? command, bool isPython = false)
  {
    // A null command is ignored, so optional commands can be passed without a check.
    if (command is null) return;
    Add(command, isPython);
  }

  public void Add(ICommand command, bool isPython = false)
  {
    // The toggle check comes first, so a toggle command gets a toggle item rather than a plain
    // one.
    if (command is IToggleCommand tc)
    {
      var ctm = new CommandToggleMenu(tc);
      AddItem(ctm, isPython);
    }
    else
    {
      var cm = new CommandMenu(command);
      AddItem(cm, isPython);
    }
  }
  public void AddSeparator(bool isPython = false) 
  {
    AddItem(new SeparatorMenu(), isPython);
  }

  public void Insert(int index, ICommand command, bool isPython = false)
  {
    if (command is IToggleCommand tc)
    {
      var ctm = new CommandToggleMenu(tc);
      InsertItem(index, ctm, isPython);
    }
    else
    {
      var cm = new CommandMenu(command);
      InsertItem(index, cm, isPython);
    }
  }

  public void TogglePythonMenus(bool visible)
  {
    foreach (var item in m_pymenus)
    {
      item.Visible = visible;
    }
  }

  protected void AddItem(Menu item, bool isPython = false)
  {
    base.Add((IMenu)item);

    if (isPython)
    {
      m_pymenus.Add(item);
    }
  }

  protected void InsertItem(int index, Menu item, bool isPython = false)
  {
    base.Insert(index, (IMenu)item);

    // The item is appended no matter what the index is, because this list only serves visibility
    // toggling and its order does not matter.
    if (isPython)
    {
      m_pymenus.Add(item);
    }
  }
}

public class CommandMenu : CommandMenu<ICommand>
{
  public CommandMenu(ICommand command)
    : base(command.Id, command)
  { }
}
public class CommandToggleMenu : CommandMenu<IToggleCommand>
{
  public CommandToggleMenu(IToggleCommand command)
    : base(command.Id, command)
  { }
}
public class SeparatorMenu : Rhino.Runtime.Code.Editor.Aspects.SeparatorMenu
{
  /// <summary>
  /// Every separator uses the same fixed id.
  /// </summary>
  public SeparatorMenu() 
	: base("separator")
  { }
}
