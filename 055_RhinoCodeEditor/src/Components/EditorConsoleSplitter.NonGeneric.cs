/*
 * Switches the upper pane of a vertical splitter between two code views, with the console tray as
 * the lower pane. When the `IEditor` data context reports code or a preview, `m_codesAny` is
 * shown; otherwise `m_codesEmpty` is. Changes to either `HasCodes` or `HasPreview` both call
 * `OnModelChanged`. The console's expanded state follows the model's `ShowConsole`.
 */
using Eto.Forms;

using Rhino.Runtime.Code.Editor;

using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.UI;
using Binding = Eto.Forms.Binding;
using IEditor = RhinoCodeEditor.Aspects.IEditor;

namespace RhinoCodeEditor.Components;

/// <summary>
/// Represents the bottom part of the editor.
/// It is basically a splitter between the codes/preview area and the console area.
/// </summary>
public class EditorConsoleSplitter: TraySplitter<TrayTabs>
{
  /// <summary>
  /// The pane shown when the model has code or a preview; it is also the pane passed to the base
  /// constructor.
  /// </summary>
  protected EditorCodes m_codesAny;
  protected EditorCodes m_codesEmpty;

  public EditorConsoleSplitter(
    EditorConsoles consoles, EditorCodes codesAny, EditorCodes codesEmpty)
    : base(TraySide.Panel2, consoles,
        codesAny, Theme.MinConsoleHeight, Theme.MinCodeEditorHeight)
  {
    m_codesAny = codesAny;
    m_codesEmpty = codesEmpty;

    // show/hide the empty codes panel
    Orientation = Orientation.Vertical;
    // The getter is null, so this binding only writes. Each `HasCodes` change runs
    // `OnModelChanged`, which re-reads both flags.
    var hasCodesBinding = Binding.Delegate<EditorConsoleSplitter, bool>(
      null, (_, c) => { OnModelChanged(); },
      defaultGetValue: false, defaultSetValue: false);
    this.BindDataContext(hasCodesBinding, Binding.Property((IEditor m) => m.Codes.HasCodes), DualBindingMode.TwoWay, false, false);
    var hasPreviewBinding = Binding.Delegate<EditorConsoleSplitter, bool>(
      null, (_, c) => { OnModelChanged(); },
      defaultGetValue: false, defaultSetValue: false);
    this.BindDataContext(hasPreviewBinding, Binding.Property((IEditor m) => m.Codes.HasPreview), DualBindingMode.TwoWay, false, false);

    ExpandedBinding.BindDataContext<IEditor>(m => m.ShowConsole, DualBindingMode.TwoWay);

    // Once tray sizing finishes with a true result, this reapplies `ShowConsole` to `Expanded` on
    // the synchronization context captured here.
    TraySizedTask.ContinueWith(t =>
    {
      if (t.IsCompleted && t.Result)
      {
        var model = GetModel();
        if (model is not null)
          Expanded = model.ShowConsole;
      }
    }, TaskScheduler.FromCurrentSynchronizationContext());
  }

  protected IEditor GetModel() => DataContext as IEditor;

  protected void OnModelChanged()
  {
    var model = GetModel();
    if (model is null) return;
    // For example, `HasCodes` false and `HasPreview` true still shows `m_codesAny`.
    ToggleCodes(model.Codes.HasCodes || model.Codes.HasPreview);
  }

  protected void ToggleCodes(bool showCodes)
  {
    if (showCodes)
    {
      // Skips the assignment when this pane is already in place, so Panel1 is not reset.
      if (Object.ReferenceEquals(Panel1, m_codesAny))
        return;
      Panel1 = m_codesAny;
    }
    else
    {
      if (Object.ReferenceEquals(Panel1, m_codesEmpty))
        return;
      Panel1 = m_codesEmpty;
    }
  }

  protected override void OnThemeChanged()
  {
    base.OnThemeChanged();
    BackgroundColor = Theme.FieldColor;
  }
}
