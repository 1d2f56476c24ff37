/*
 * Formats the whole active script through the model's code collection, using the language's
 * default formatting options. UpdateState enables the command only while code is being edited and
 * the active code's language reports that it can format. ExecuteWith then awaits Format and turns
 * any failure into an editor notification instead of letting it propagate.
 */
using System;
using System.Threading.Tasks;

using Eto.Forms;

using RhinoCodeEditor.Attributes;

using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor;
using Rhino.Runtime.Code.Languages;
using Rhino.UI;

#pragma warning disable RCS1194

namespace RhinoCodeEditor.Editor.Commands;

/// <summary>
///   Defines a command which formats the active script.
/// </summary>
[CommandId("editor.formatCode")]
sealed class CodeFormatCommand : WithCodeCommand
{
  /// <inheritdoc />
  public override StateScope StateScope { get; protected set; } = StateScope.CurrentStateChange
                                                                | StateScope.ActiveCodeChange
                                                                | StateScope.PreviewChanged;

  public CodeFormatCommand()
  {
    Title       = Localization.LocalizeString("Format", 168);
    Description = Localization.LocalizeString("Format active code", 169);
  }

  /// <inheritdoc />
  public override async Task ExecuteWith(RCE rce)
  {
    // With no active script there is nothing to format, and the command does nothing.
    if (rce.GetModel().Codes.Current is not { } current)
    {
      return;
    }

    // Format is awaited inside the try, so exceptions raised by the asynchronous work reach the
    // catch blocks below.
    try { await rce.GetModel().Codes.Format(current.Code); }
    catch (LanguageFeatureNotSupportedException)
    {
      // Raised when the language has no formatter; the user gets a notice and nothing is logged.
      rce.NotifyError(Localization.LocalizeString("Language does not support formatting", 170));
    }
    catch (Exception ex)
    {
      // Any other failure is logged with its full exception text before the user sees a short
      // message.
      RhinoCode.Logger.Error($"Error formatting code | {ex}");
      rce.NotifyError(Localization.LocalizeString("Error formatting code", 171));
    }
  }

  /// <inheritdoc />
  public override void UpdateState(RCE rce)
  {
    if (rce.ActiveState.CurrentState != EditorState.EditingCode)
    {
      Enabled = false;
      return;
    }

    // A language without a Support object counts as unable to format, which disables the command.
    if (rce.GetModel().Codes.Current is { } current && current.Code.Language.Support is { } support)
      Enabled = support.Capabilities.CanFormat;
    else
      Enabled = false;
  }
}
