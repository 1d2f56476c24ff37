using System.Linq.Expressions;
using Eto.Forms;
using Rhino.Runtime.Code.Editor.Commands;
using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.UI;

namespace RhinoCodeEditor.Components;

/// <summary>
/// Represents the main search component of the editor, which is an extension of the EditorSearch class
/// for the IEditorSearch type.
/// It provides specific bindings and configurations, such as header tray controls for visibility,
/// theme updates, and command bindings.
/// </summary>
public class MainSearch : EditorSearch<IEditorSearch>
{
  public MainSearch()
  {
    // Both controls are inserted at index zero, so the toggle added after the separator ends up
    // leftmost, with the separator to its right.
    var s = m_header.RightTray.InsertSeparatorToTray(0, true);
    // Hidden together with the toggle whenever the model reports that searching is not possible.
    s.VisibleBinding.BindDataContext<IEditorSearch>(m => m.CanSearch);
    s.ThemeBinding.Bind(this, t => t.Theme);

    // The toggle runs the model's active-only command and is shown only while searching is
    // possible.
    var i = new ToggleButton();
    i.CommandBinding.BindDataContext<IEditorSearch>(m => m.ToggleActiveOnlyCommand);
    i.VisibleBinding.BindDataContext<IEditorSearch>(m => m.CanSearch);
    i.ThemeBinding.Bind(this, t => t.Theme);
    m_header.RightTray.InsertToTray(0, i);
  }
}
