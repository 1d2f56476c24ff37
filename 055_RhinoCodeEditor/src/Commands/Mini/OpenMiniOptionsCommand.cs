/*
 * Opens a modal options dialog for the editor's current script, bound to the editor's options and
 * the current theme. Execute creates the dialog with the script's language id and attaches
 * inspect-logs and dismiss commands built on the options' message stack. It then shows the dialog
 * and, once it closes, tears those bindings down before disposing it and pops any remaining
 * message. Without a current script, no dialog opens.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using Eto.Forms;

using Rhino;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.UI;

using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.Components;
using RhinoCodeEditor.UI;

namespace RhinoCodeEditor.Commands.Mini;

/// <summary>
/// Open mini options command.
/// </summary>
[CommandIdentity("editor.editorOptions", CommandExposure.Public)]
public class OpenMiniOptionsCommand<TEditor> : EditorCommand<TEditor, Window>, IWindowCommand
  where TEditor : IMiniEditor
{
  #region Properties

  public Keys Shortcut { get; }
  
  #endregion

  #region Constructor

  public OpenMiniOptionsCommand()
  : base(null)
  {
    Shortcut = UI.Extensions.Modifier | Eto.Forms.Keys.Comma;
    
    Title = Localization.LocalizeString("Options", 1382);
    Description = Localization.LocalizeString("Open script editor options", 1383);

    Keys = new ShortKeys(Shortcut);

    CanExecute = true;
  }

  #endregion

  #region Methods

  /// <summary>
  /// Open RhinoCodeEditor options.
  /// </summary>
  /// <returns>Nothing.</returns>
  public override Task Execute(Window parent, CancellationToken token)
  {
    if (m_editor.Codes.TryGetCurrent(out Rhino.Runtime.Code.Code code))
    {
      using var dialog = new MiniOptionsDialog(parent, code.Language.Id)
      {
        DataContext = m_editor.Options
      };
      dialog.ThemeBinding.Bind(ThemeRegistry.Service, s => s.CurrentTheme);

      dialog.InspectCommand = new StatusBarInspectLogsCommand(m_editor.Options.Messages);
      dialog.DismissCommand = new StatusBarDismissCommand(m_editor.Options.Messages);

      // ShowModal blocks until the dialog closes, so the cleanup below runs only after the user
      // dismisses it.
      dialog.ShowModal();

      (dialog.InspectCommand as IDisposable)?.Dispose();
      (dialog.DismissCommand as IDisposable)?.Dispose();
      dialog.InspectCommand = null;
      dialog.DismissCommand = null;

      // Clearing DataContext detaches the dialog from the shared options object before the using
      // declaration disposes the dialog at the end of the block.
      dialog.DataContext = null;

      // Removes any message still on the options' message stack once the dialog has closed.
      m_editor.Options.Messages.PopAny();
    }

    return Task.CompletedTask;
  }

  #endregion

  #region Protected

  protected override string GetErrorMessage() =>
    Localization.LocalizeString("Error Opening Options", 1384);

  #endregion
}
