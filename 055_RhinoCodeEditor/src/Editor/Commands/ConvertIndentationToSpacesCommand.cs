/*
 * Reformats one script so that its indentation uses spaces, by passing FormatOptions with
 * IndentWithSpaces set to the model's Format call. A caller can aim it at a specific script
 * through CodeIdArgs. Execute(CodeIdArgs) installs those arguments around the ordinary Execute
 * call, and ExecuteWith reads them back through the explicit interface property.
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
///   Defines a command which handles converting script indentation to spaces.
/// </summary>
[CommandId("editor.convertIndentToSpaces")]
sealed class ConvertIndentationToSpacesCommand : WithCodeCommand, ICommandWithArgs<CodeIdArgs>
{
  CodeIdArgs? ICommandWithArgs<CodeIdArgs>.Arguments { get; set; }

  /// <inheritdoc />
  public void Execute(CodeIdArgs args)
  {
    // The provider is disposed when this method returns, so it brackets exactly the synchronous
    // Execute call.
    using var _ = new ArgsProvider<CodeIdArgs>(this, args);

    Execute();
  }

  public ConvertIndentationToSpacesCommand()
  {
    Title       = Localization.LocalizeString("Convert Indentation to Spaces", 156);
    Description = Localization.LocalizeString("Convert indentation to spaces", 157);
  }

  /// <inheritdoc />
  public override async Task ExecuteWith(RCE rce)
  {
    // An id that TryFind cannot match falls back to the active script, the same as supplying no
    // arguments.
    var code = ((ICommandWithArgs<CodeIdArgs>)this).Arguments is { } args && rce.GetModel().Codes.TryFind(args.TargetCodeId, out var target)
                 ? target
                 : rce.GetModel().Codes.Current?.Code;

    if (code is null)
      return;

    // An unsupported language gets a notice; any other exception is logged first and then reported
    // to the user.
    try { await rce.GetModel().Codes.Format(code, new FormatOptions{IndentWithSpaces = true}); }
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
