using System;
using System.Threading.Tasks;

using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.UI;

using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.Attributes;

namespace RhinoCodeEditor.Editor.Commands;

/// <summary>
/// Opens a new script based on a selected template.
/// </summary>
[CommandId("editor.templatesOpenItem")]
internal sealed class TemplatesOpenItemCommand : WithExplorerCommand
{
  public override StateScope StateScope { get; protected set; } = StateScope.CurrentStateChange | StateScope.BrowserSelectionChanged;

  public TemplatesOpenItemCommand()
  {
    Title = Localization.LocalizeString("New Script From Template", 112);
    Description = Localization.LocalizeString("Create new script from selected template", 113);
  }

  public override async Task ExecuteWith(RCE rce)
  {
    if (rce.Browser.Templates.TryGetSelectedCode<Template>(out var selected))
    {
      var code = await GetCode(rce, selected);
      if (code != null)
      {
        rce.GetModel().Codes.TryAddAfterCurrent(code, AddOptions.Temporary());
      }
    }
  }

  public override void UpdateState(RCE rce)
  {
    base.UpdateState(rce);

    // Assigned rather than combined, so the base state computed just above has no effect here.
    Enabled = rce.Browser.Templates.HasSelectedCode;
  }

  #region utils

  private static async Task<Code?> GetCode(RCE rce, ICode? icode)
  {
    // If it's a stored template, find it by Id instead of path. This is because
    // the same template code could be placed in different places but have the
    // same Id. We want to make sure we create the right code block based on what
    // was selected.
    if (icode is Template template &&
      rce.GetModel().Codes.TryFind(template.Id, out var result))
    {
      return result;
    }

    // Non-template code, or a template not yet open, is instantiated only once its language is
    // ready.
    var isLanguageReady = await rce.GetModel().Prompts.WaitLanguageReadyAsync(icode);
    if (isLanguageReady)
    {
      return icode.CreateCode();
    }

    // Returns null after notifying so the caller adds nothing.
    rce.NotifyMissingLanguage(icode.LanguageSpec);

    return default;
  }

  #endregion
}
