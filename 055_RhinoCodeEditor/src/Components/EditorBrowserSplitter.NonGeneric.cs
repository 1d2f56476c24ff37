/*
 * Splits a browser tray from the code-and-console area horizontally, keeps the tray's expanded
 * state in two-way sync with the editor model's ShowBrowser flag, and moves focus to the browser
 * search box whenever that state changes.
 */
using Eto.Forms;

using RhinoCodeEditor.Aspects;

namespace RhinoCodeEditor.Components;

internal class EditorBrowserSplitter : TraySplitter<TrayTabs>
{
  public EditorBrowserSplitter(
    EditorBrowsers browsers,
    EditorConsoleSplitter codeAndConsole)
    : base(TraySide.Panel1, browsers, codeAndConsole,
        UI.Theme.MinBrowserWidth,
        UI.Theme.MinCodeEditorWidth)
  {
    Orientation = Orientation.Horizontal;

    ExpandedBinding.BindDataContext(
      (IEditor m) => m.ShowBrowser,
      DualBindingMode.TwoWay);
  }

  protected IEditor? GetModel()
  {
    return DataContext as IEditor;
  }

  protected override void OnExpandedChanged()
  {
    base.OnExpandedChanged();

    (m_tray as EditorBrowsers)?.FocusSearchBox();
  }
}
