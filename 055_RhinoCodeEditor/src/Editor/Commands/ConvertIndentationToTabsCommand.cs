/*
 * Reformats one script so that its indentation uses tabs, calling the model's Format with
 * IndentWithSpaces set to false. Arguments supplied through Execute(CodeIdArgs) pick the script by
 * id; otherwise the active script is used. With no target at all, the command does nothing.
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
#pragma warning disable CA2214
#pragma warning disable RS0030

namespace RhinoCodeEditor.Editor.Commands;

/// <summary>
///   Defines a command which handles converting script indentation to tabs.
/// </summary>
[CommandId("editor.convertIndentToTabs")]
sealed class ConvertIndentationToTabsCommand : WithCodeCommand, ICommandWithArgs<CodeIdArgs>
{
  CodeIdArgs? ICommandWithArgs<CodeIdArgs>.Arguments { get; set; }

  /// <inheritdoc />
  public void Execute(CodeIdArgs args)
  {
    // Disposed as this method returns, so the arguments are installed only for the duration of the
    // Execute call.
    using var _ = new ArgsProvider<CodeIdArgs>(this, args);

    Execute();
  }

  public ConvertIndentationToTabsCommand()
  {
    Title       = Localization.LocalizeString("Convert Indentation to Tabs", 160);
    Description = Localization.LocalizeString("Convert indentation to tabs", 161);
  }

  /// <inheritdoc />
  public override async Task ExecuteWith(RCE rce)
  {
    // Example: if the arguments carry an id that is not found, TryFind fails and the active
    // script's code is formatted instead.
    var code = ((ICommandWithArgs<CodeIdArgs>)this).Arguments is { } args && rce.GetModel().Codes.TryFind(args.TargetCodeId, out var target)
                 ? target
                 : rce.GetModel().Codes.Current?.Code;

    if (code is null)
      return;

    // An unsupported language gets a notice; any other exception is logged first and then reported
    // to the user.
    try { await rce.GetModel().Codes.Format(code, new FormatOptions{IndentWithSpaces = false}); }
    catch (LanguageFeatureNotSupportedException)
    {
      rce.NotifyError(Localization.LocalizeString("Language does not support formatting", 162));
    }
    catch (Exception ex)
    {
      RhinoCode.Logger.Error($"Error formatting code | {ex}");
      rce.NotifyError(Localization.LocalizeString("Error formatting script", 163));
    }
  }
}
