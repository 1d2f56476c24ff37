using System;
using System.Linq.Expressions;
using Eto.Drawing;
using Eto.Forms;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Execution;
using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.UI;

namespace RhinoCodeEditor.Components;

/// <summary>
/// Represents a status bar component for an editor interface, inheriting from StatusBoard.
/// It binds to key editor states and provides interactive widgets displaying vital information
/// such as script metadata and editor messages.
/// </summary>
/// <typeparam name="TModel">
/// The specific editor type this status bar component binds to, which must implement
/// the IEditor interface.
/// </typeparam>
public abstract class EditorStatusBar<TModel> : StatusBoard
  where TModel : class, IEditor
{
  /// <summary>
  /// The horizontal padding applied to both sides of every tab created by PrepareTab.
  /// </summary>
  protected static readonly int s_tabPad = 4;
  protected readonly Padding m_padding;
  protected readonly MarkerDot m_contextMarker;
  protected readonly ControlBoardLabel m_scriptIdLabel;

  public EditorStatusBar()
  {
    m_padding = new Padding(s_tabPad, 0, s_tabPad, 0);
    m_contextMarker = new MarkerDot(MessageKind.Warning);

    RightTraysSpacing = 0;
    RightTraysPadding = 8;
    DisplayPointerCursor = false;
    BorderTop = 1;
    ProgressBarHeight = 3;
    Height = Ruler.TrayHeight;

    #region Script identifier

    m_scriptIdLabel = new ControlBoardLabel();
    m_scriptIdLabel.ThemeBinding.Bind(this, t => t.Theme);
    // Inserted at index zero first, so the marker and spacer inserted later at the same index sit
    // to its left.
    RightTray.InsertToTray(0, m_scriptIdLabel);

    #endregion

    #region Marker for new context

    m_contextMarker.ThemeBinding.Bind(this, c => c.Theme);
    // Adds a fixed gap of Ruler.Spacing between the marker and the script label.
    RightTray.InsertToTray(0, new Panel { Width = Ruler.Spacing });
    RightTray.InsertToTray(0, m_contextMarker);

    // Showing or hiding the console affects both the marker and the label text, so both handlers
    // are refreshed.
    this.BindDataContext(
      Binding.Delegate<EditorStatusBar<TModel>, bool>(null, (es, _) =>
      {
        es.OnHasNewContextChanged();
        es.OnScriptInfoChanged();
      }),
      Binding.Property<IEditor, bool>(m => m.ShowConsole),
      DualBindingMode.OneWay);

    this.BindDataContext(
      Binding.Delegate<EditorStatusBar<TModel>, bool>(null, (es, _) => es.OnHasNewContextChanged()),
      Binding.Property<IEditor, bool>(m => m.Codes.RunContext.HasNewContext),
      DualBindingMode.OneWay);

    // Changing the current item or its debug frame can switch the label between the context name
    // and the language.
    this.BindDataContext(
      Binding.Delegate<EditorStatusBar<TModel>, ICodeItem>(null, (es, _) => es.OnScriptInfoChanged()),
      Binding.Property<IEditor, ICodeItem>(m => m.Codes.Current),
      DualBindingMode.OneWay);

    this.BindDataContext(
      Binding.Delegate<EditorStatusBar<TModel>, ExecFrame>(null, (es, _) => es.OnScriptInfoChanged()),
      Binding.Property<IEditor, ExecFrame>(m => m.Codes.Current.DebugFrame),
      DualBindingMode.OneWay);

    MessagesBinding.BindDataContext<IEditor>(m => m.Messages);
    InspectCommandBinding.BindDataContext<IEditor>(m => m.Commands.OpenLogsCommand);
    DismissCommandBinding.BindDataContext<IEditor>(m => m.Commands.DismissMessageCommand);

    #endregion
  }

  /// <summary>
  /// Retrieves the data context for the current editor status bar as the associated model type.
  /// </summary>
  /// <returns>The data context cast as an instance of the model (TModel).</returns>
  protected TModel GetModel() => DataContext as TModel;

  /// <summary>
  /// Creates and initializes a new <see cref="TrayTab"/> instance with predefined layout and styling settings.
  /// </summary>
  /// <returns>
  /// A fully prepared <see cref="TrayTab"/> instance, configured for use in the editor status bar.
  /// </returns>
  protected TrayTab CreateTab()
  {
    var tab = new TrayTab(Orientation.Horizontal);
    return PrepareTab(tab);
  }

  /// <summary>
  /// Configures the specified <see cref="TrayTab"/> with default visual and layout settings for the editor status bar.
  /// </summary>
  /// <param name="tab">
  /// The <see cref="TrayTab"/> instance to be prepared.
  /// </param>
  /// <returns>
  /// The prepared <see cref="TrayTab"/> instance.
  /// </returns>
  protected TrayTab PrepareTab(TrayTab tab)
  {
    tab.ShowHighlightMarker = true;
    tab.TabStyle = TabStyle.IconOnly;
    tab.Padding = m_padding;
    tab.ThemeBinding.Bind(this, c => c.Theme);
    return tab;
  }

  /// <summary>
  /// Handles updates to the editor's context visibility status.
  /// </summary>
  /// <remarks>
  /// This method synchronizes the editor's console visibility and code context state with the UI,
  /// updating the context marker accordingly. It is triggered when the property
  /// tracking new context changes or is re-evaluated.
  /// </remarks>
  protected virtual void OnHasNewContextChanged()
  {
    var model = GetModel();
    if (model is null)
      return;

    // The marker appears only while the console is hidden; once the console is open, the new
    // context is already visible there and needs no marker.
    m_contextMarker.IsModified = !model.ShowConsole &&
      model.Codes.RunContext.HasNewContext;
  }

  /// <summary>
  /// Handles updates to the script information when a relevant property change occurs.
  /// </summary>
  /// <remarks>
  /// Reevaluates the current model and updates the script identifier label based on the state of the code items in the model.
  /// Ensures that script information is consistent and reflects the active run kind and debug frame status.
  /// If no valid code item is active, the label is cleared to avoid displaying incorrect or stale information.
  /// </remarks>
  protected virtual void OnScriptInfoChanged()
  {
    var model = GetModel();
    if (model is null)
      return;

    // The context name is shown only when all of these hold: the current item is a code edit item
    // with a non-empty debug frame, the run kind is Loaded, and the console is hidden.
    if (model.Codes.TryGetCurrent(out ICodeEditItem codeItem) &&
      codeItem.DebugFrame != ExecFrame.Empty &&
      model.Codes.RunKind == BuildKind.Debug &&
      !model.ShowConsole)
    {
      m_scriptIdLabel.Text = codeItem.DebugFrame.ContextId.Name;
      return;
    }

    // Otherwise the label falls back to the language of any current item.
    if (model.Codes.TryGetCurrent(out ICodeItem currentItem))
    {
      m_scriptIdLabel.Text = currentItem.LanguageDescription;
      return;
    }

    // With no current item the label is cleared, so text from a previous script does not stay on
    // screen.
    m_scriptIdLabel.Text = string.Empty;
  }
}
