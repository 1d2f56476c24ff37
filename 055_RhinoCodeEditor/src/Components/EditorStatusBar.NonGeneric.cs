/*
 * Editor status bar whose right tray shows a label naming either the debug context of the current
 * script or its language and version. Three data-context bindings (console visibility, current
 * code item and its debug frame) all lead into OnScriptInfoChanged, which rebuilds the label text
 * from scratch each time. Prompt messages and the open-logs and dismiss commands are bound
 * straight to the model.
 */
using Eto.Drawing;
using Eto.Forms;

using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Execution;

using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.Extensions;
using RhinoCodeEditor.UI;
using Binding = Eto.Forms.Binding;
using IEditor = RhinoCodeEditor.Aspects.IEditor;

namespace RhinoCodeEditor.Components;

public abstract class EditorStatusBar : StatusBoard
{
  protected static readonly int s_tabPad = 4;

  protected readonly Padding m_padding = new(s_tabPad, 0, s_tabPad, 0);
  protected readonly ControlBoardLabel m_scriptIdLabel;

  public EditorStatusBar()
    : base()
  {
    RightTraysSpacing = 0;
    RightTraysPadding = 8;

    DisplayPointerCursor = false;

    BorderTop = 1;
    ProgressBarHeight = 3;

    Height = Theme.TrayHeight;

    m_scriptIdLabel = new();
    m_scriptIdLabel.ThemeBinding.Bind(this, t => t.Theme);

    RightTray.InsertToTray(0, m_scriptIdLabel);

    // The delegate ignores the bound value, so each binding acts only as a change trigger and any
    // of the three sources reruns the same label logic.
    this.BindDataContext(
      Binding.Delegate<EditorStatusBar, bool>(null, (s, _) => s.OnScriptInfoChanged()),
      Binding.Property((IEditor m) => m.ShowConsole));
    this.BindDataContext(
      Binding.Delegate<EditorStatusBar, ICodeItem>(null, (s, _) => s.OnScriptInfoChanged()),
      Binding.Property((IEditor m) => m.Codes.Current));
    this.BindDataContext(
      Binding.Delegate<EditorStatusBar, ExecFrame>(null, (s, _) => s.OnScriptInfoChanged()),
      Binding.Property((IEditor m) => m.Codes.Current.DebugFrame));
    MessagesBinding.BindDataContext((IEditor m) => m.Prompts.Messages);
    InspectCommandBinding.BindDataContext((IEditor m) => m.Commands.OpenLogsCommand);
    DismissCommandBinding.BindDataContext((IEditor m) => m.Commands.DismissMessageCommand);
  }

  public void ToggleTrays(bool state)
  {
    LeftTray.Visible = state;
    RightTray.Visible = state;
  }

  protected TrayTab CreateTab()
  {
    var tabItem = new TrayTab(Orientation.Horizontal);
    tabItem.ShowMarkerOnHighlight = true;
    tabItem.TabStyle = TabStyle.IconOnly;
    tabItem.Padding = m_padding;

    tabItem.ThemeBinding.Bind(this, c => c.Theme);

    return tabItem;
  }

  protected IEditor? GetModel()
  {
    return DataContext as IEditor;
  }

  protected virtual void OnScriptInfoChanged()
  {
    var model = GetModel();

    if (model is null)
      return;

    // The debug context name is shown only while debugging, with the console hidden and a
    // non-empty frame. Otherwise the label falls back to the language name, and to empty text when
    // there is no current code.
    if (model.Codes.TryGetCurrent(out ICodeItemEx? item)
      && item.DebugFrame != ExecFrame.Empty
      && model.Codes.IsDebugging && !model.ShowConsole)
    {
      m_scriptIdLabel.Text = item.DebugFrame.ContextId.Name;
      return;
    }

    if (model.Codes.TryGetCurrent(out Code? code))
    {
      m_scriptIdLabel.Text = code.Language.GetNameWithVersion();
      return;
    }

    m_scriptIdLabel.Text = string.Empty;
  }
}
