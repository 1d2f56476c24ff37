/*
 * Opens the selected template itself for editing, rather than creating a new script from it. The
 * template is added after the current tab as a temporary code once its language is ready. Errors
 * while adding are logged and shown to the user, and a language that does not become ready is
 * reported as missing.
 */
using System;
using System.Threading.Tasks;

using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.UI;

using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.Attributes;

namespace RhinoCodeEditor.Editor.Commands;

/// <summary>
/// Open a selected template to edit.
/// </summary>
[CommandId("editor.templatesOpenTemplateItem")]
internal sealed class TemplatesOpenTemplateItemCommand : WithExplorerCommand
{
  public override StateScope StateScope { get; protected set; } = StateScope.CurrentStateChange | StateScope.BrowserSelectionChanged;

  public TemplatesOpenTemplateItemCommand()
  {
    Title = Localization.LocalizeString("Open Selected Template", 114);
    Description = Localization.LocalizeString("Open selected template to edit", 115);
  }

  public override async Task ExecuteWith(RCE rce)
  {
    if (rce.Browser.Templates.TryGetSelectedCode<Template>(out var item))
    {
      var isLanguageReady = await rce.GetModel().Prompts.WaitLanguageReadyAsync(item);
      if (isLanguageReady)
      {
        try
        {
          rce.GetModel().Codes.TryAddAfterCurrent(item, AddOptions.Temporary());
        }
        catch (Exception ex)
        {
          RhinoCode.Logger.Error($"Error opening template item | {ex}");
          rce.NotifyError(Localization.LocalizeString("Error opening template item", 351));
        }
      }
      else
      {
        rce.NotifyMissingLanguage(item.LanguageSpec);
      }
    }
  }

  public override void UpdateState(RCE rce)
  {
    // base.UpdateState is not called here, so the enabled state depends only on whether the
    // templates browser has a selected code.
    Enabled = rce.Browser.Templates.HasSelectedCode;
  }
}
