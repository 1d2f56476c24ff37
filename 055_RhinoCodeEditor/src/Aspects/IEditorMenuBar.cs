/*
 * Extends the menu bar aspect with a settable Python menus flag and getters that return the tab
 * and text context menus as group menus.
 */
using Eto.Forms;
using Rhino.Runtime.Code.Editor;
using Rhino.Runtime.Code.Editor.Aspects;

namespace RhinoCodeEditor.Aspects
{
  public interface IEditorMenuBar
    : IMenuBarAspect
  {
    bool ShowPythonMenus { get; set; }
    IGroupMenu GetTabContextMenu();
    IGroupMenu GetTextContextMenu();
  }
}
