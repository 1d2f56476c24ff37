using System;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Eto.Forms;
using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.UI;

namespace RhinoCodeEditor.Components;

/// <summary>
/// Represents an abstract class for an editor console splitter, which divides the console and editor panels.
/// This class provides a base structure for derived classes to define specific console and editor behaviors.
/// </summary>
/// <typeparam name="TModel">A type implementing <see cref="IEditor"/>.</typeparam>
public abstract class EditorConsoleSplitter<TModel> : TraySplitter<TrayTabs>
  where TModel : class, IEditor
{
  protected SimplePanel m_codes;
  protected SimplePanel m_empty;

  /// <summary>
  /// When codesEmpty is null, the code panel is cleared whenever there are no codes and no preview.
  /// </summary>
  public EditorConsoleSplitter(
    EditorConsoles<TModel> consoles,
    SimplePanel codesAny,
    SimplePanel codesEmpty = null)
    : base(
      TraySide.Panel2,
      consoles,
      codesAny,
      Ruler.MinConsoleHeight,
      Ruler.MinCodesHeight)
  {
    m_codes = codesAny;
    m_empty = codesEmpty;

    Orientation = Orientation.Vertical;

    // Either HasCodes or IsViewing changing re-evaluates which code panel is shown; the bound
    // value itself is ignored.
    this.BindDataContext(
      Binding.Delegate<EditorConsoleSplitter<TModel>, bool>(null, (_, _) => OnModelChanged()),
      Binding.Property<TModel, bool>(m => m.Codes.HasCodes),
      DualBindingMode.OneWay);

    this.BindDataContext(
      Binding.Delegate<EditorConsoleSplitter<TModel>, bool>(null, (_, _) => OnModelChanged()),
      Binding.Property<TModel, bool>(m => m.Preview.IsViewing),
      DualBindingMode.OneWay);

    // Note: it's important to bind Expanded to the model's ShowConsole property,
    // to manage state changes via state restoration.
    ExpandedBinding.BindDataContext<TModel>(m => m.ShowConsole, DualBindingMode.TwoWay);

    // After restoration occurs, the expanded state doesn't seem to update,
    // if a form is not fully visible (i.e., gets snapped). So we pause
    // until the widget is visible, before setting the expanded state.
    TraySizedTask.ContinueWith(t =>
    {
      // The stored ShowConsole value is reapplied only once the tray reports it has been sized,
      // and this runs on the UI thread.
      if (t.IsCompleted && t.Result == true)
      {
        if(GetModel() is { } model)
        {
          Expanded = model.ShowConsole;
        }
      }
    }, TaskScheduler.FromCurrentSynchronizationContext());
  }

  /// <summary>
  /// Retrieves the data context of the editor console splitter as the model of type TModel.
  /// </summary>
  /// <returns>The data context cast as an instance of the model (TModel).</returns>
  protected TModel GetModel() => DataContext as TModel;

  /// <summary>
  /// Handles changes in the model, typically by reacting to state updates or triggering specific logic
  /// based on the current state of the model.
  /// </summary>
  /// <remarks>
  /// This method is invoked in response to property changes, such as the model gaining or losing codes
  /// or a preview being viewed, to synchronize the code panel accordingly.
  /// </remarks>
  protected void OnModelChanged()
  {
    var model = GetModel();
    if (model is null)
      return;

    // A preview keeps the code panel visible even when no codes are open.
    var showCodes = model.Codes.HasCodes || model.Preview.IsViewing;
    ToggleCodes(showCodes);
  }

  /// <summary>
  /// Toggles the visibility of the code panel within the editor console splitter.
  /// </summary>
  /// <param name="showCodes">
  /// A boolean value indicating whether the code panel should be displayed.
  /// </param>
  protected void ToggleCodes(bool showCodes)
  {
    if (showCodes)
    {
      // Reassigning the same panel is skipped so the layout is not rebuilt for an unchanged state.
      if (Panel1 == m_codes)
        return;

      Panel1 = m_codes;
    }
    else
    {
      if (Panel1 == m_empty)
        return;

      Panel1 = m_empty;
    }
  }

  /// <summary>
  /// Releases the managed and optionally the unmanaged resources used by the EditorConsoleSplitter.
  /// </summary>
  /// <param name="disposing">
  /// True if the method is invoked during the execution of the Dispose method, otherwise false.
  /// Determines whether managed and unmanaged resources should be released.
  /// </param>
  protected override void Dispose(bool disposing)
  {
    if (disposing)
    {
      // The panels are detached before disposal so the base class does not dispose them a second
      // time.
      Panel1 = null;
      Panel2 = null;
      m_empty?.Dispose();
      // m_codes is required, while m_empty is optional and may be null.
      m_codes.Dispose();
      m_tray.Dispose();
    }

    base.Dispose(disposing);
  }
}
