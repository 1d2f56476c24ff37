using System.Linq.Expressions;
using System.Threading.Tasks;
using Eto.Forms;
using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.UI;

namespace RhinoCodeEditor.Components;

/// <summary>
/// Represents an abstract base class for the editor browser splitter,
/// which manages the layout and interactions between the browser and editor panels.
/// </summary>
/// <typeparam name="TModel">The type of the editor model that the splitter handles.</typeparam>
public abstract class EditorBrowserSplitter<TModel> : TraySplitter<TrayTabs>
  where TModel : class, IEditor
{
  /// <summary>
  /// The browser tray is Panel1 and collapses on the left side; the console splitter fills the rest
  /// of the width.
  /// </summary>
  public EditorBrowserSplitter(
    EditorBrowsers<TModel> browsers,
    EditorConsoleSplitter<TModel> codeAndConsole)
    : base(
      TraySide.Panel1,
      browsers,
      codeAndConsole,
      Ruler.MinBrowserWidth,
      Ruler.MinCodesWidth)
  {
    Orientation = Orientation.Horizontal;

    // Note: it's important to bind Expanded to the model's ShowBrowser property,
    // to manage state changes via state restoration.
    ExpandedBinding.BindDataContext<TModel>(m => m.ShowBrowser, DualBindingMode.TwoWay);

    // After restoration occurs, the expanded state doesn't seem to update,
    // if a form is not fully visible (i.e., gets snapped). So we pause
    // until the widget is visible, before setting the expanded state.
    TraySizedTask.ContinueWith(t =>
    {
      // ShowBrowser is reapplied only after the tray has been sized, so a restored state is not
      // lost while the window is snapped.
      if (t.IsCompleted && t.Result == true)
      {
        if(GetModel() is { } model)
        {
          Expanded = model.ShowBrowser;
        }
      }
    }, TaskScheduler.FromCurrentSynchronizationContext());
  }

  /// <summary>
  /// Safely retrieves the current data context as an instance of the specified model type.
  /// Ensures type casting is handled gracefully.
  /// </summary>
  /// <returns>The data context instance cast to the specified model type, or null if the cast is not valid.</returns>
  protected TModel GetModel() => DataContext as TModel;

  /// <summary>
  /// Every expand or collapse moves focus to the browser search box, including when the panel
  /// collapses.
  /// </summary>
  protected override void OnExpandedChanged()
  {
    base.OnExpandedChanged();

    if (m_tray is EditorBrowsers<TModel> browsers)
    {
      browsers.FocusSearchBox();
    }
  }

  /// <summary>
  /// Manages resource disposal for the editor browser splitter.
  /// </summary>
  /// <param name="disposing">
  /// Indicates whether the method is being called explicitly (true) or
  /// during finalization (false).
  /// </param>
  protected override void Dispose(bool disposing)
  {
    if (disposing)
    {
      Panel1 = null;
      // Panel2 is the console splitter passed in, and disposing it also disposes the code and
      // console panels it holds.
      Panel2?.Dispose();
      m_tray.Dispose();
    }

    base.Dispose(disposing);
  }
}
