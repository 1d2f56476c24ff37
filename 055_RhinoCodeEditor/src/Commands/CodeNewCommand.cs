using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Editor.Models;
using RhinoCodeEditor.Aspects;

namespace RhinoCodeEditor.Commands;

/// <summary>
/// Command to create a new script of default language
/// </summary>
[CommandIdentity("editor.newCode")]
public class CodeNewCommand : EditorCommand<IMainEditor>, IKeyboardCommand
{
  /// <summary>
  /// Disabled while any script is running, so a new script cannot be added mid-run; the binding
  /// re-evaluates whenever IsRunning changes.
  /// </summary>
  public override void Bind(IMainEditor editor)
  {
    base.Bind(editor);
    Bind<bool>(v => CanExecute = !v, editor.Codes, nameof(ICodesAspect.IsRunning));
  }

  /// <summary>
  /// Platform modifier plus N, so the same binding works on each platform.
  /// </summary>
  public Eto.Forms.Keys Shortcut { get; } = RhinoCodeEditor.UI.Extensions.Modifier | Eto.Forms.Keys.N;

  /// <summary>
  /// Create a new script command
  /// </summary>
  public CodeNewCommand()
  {
    Title = Rhino.UI.Localization.LocalizeString("New", 445) /* New */;
    Description = Rhino.UI.Localization.LocalizeString("Edit new script", 251) /* Edit new script */;
  }

  /// <inheritdoc />
  public override async Task Execute(CancellationToken token)
  {
    try
    {
      // Failures are logged in full and shown to the user as a warning instead of escaping the
      // command.
      await m_editor.NewCode(AddOptions.New(), true);
    }
    catch (Exception e)
    {
      RhinoCode.Logger.Error($"Error creating new script | {e}");
      // Reuses this command's error id, so repeated failures refer to the same message slot.
      m_editor.Prompts.Messages.Push(new(m_msgId, GetErrorMessage(), MessageKind.Warning));
    }
  }

  /// <inheritdoc />
  protected override string GetErrorMessage() => Rhino.UI.Localization.LocalizeString("Error Creating New Script", 813) /* Error Creating New Script */;
}
