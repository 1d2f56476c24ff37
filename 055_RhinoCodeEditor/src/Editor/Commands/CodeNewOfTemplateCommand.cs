/*
 * Menu entry that creates code from one template and opens it. For languages that use the full
 * editor and whose editor options turn off space indentation, it then runs the tabs conversion
 * command on the new code's id. Group and description come from the caller, and the icon follows
 * the template's language spec. A missing language and any other creation error are logged and
 * shown to the user rather than rethrown.
 */
using System;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editing;
using Rhino.UI;
using RhinoCodeEditor.UI;

namespace RhinoCodeEditor.Editor.Commands
{
  internal sealed class CodeNewOfTemplateCommand : BaseCodeOfLangInitCommand
  {
    public Template Template { get; }

    public CodeNewOfTemplateCommand(Template template, string group, string description) : base(template.LanguageSpec)
    {
      Template = template;

      // title
      Title = Template.Title;

      // description
      Description = description;

      // group
      Group = group;

      // icon
      IconId = ThemeRegistry.ActiveTheme.GetIconId(template.LanguageSpec);
    }

    public async override System.Threading.Tasks.Task ExecuteWith(RCE rce)
    {
      await rce.WaitLanguageReadyAsync(Template);

      try
      {
        var code = Template.CreateCode();
        OpenCode(rce, code, null);

        // force conversion to tabs if the editor is set to "don't indent with spaces"
        if (EditorKind.FullEditor is var fullEditor && fullEditor == code.Language.Capabilities.EditorKind)
        {
          var whiteSpaceIndent = rce.ActiveOptions.GetEditorOptions(code.Language.Id).WhiteSpaceIndent;
          if (whiteSpaceIndent == false)
          {
            // Conversion runs after OpenCode and is given the new code's id through CodeIdArgs.
            rce.ActiveCommands
              .Find<ConvertIndentationToTabsCommand>()
              .Execute(new CodeIdArgs(code.Id));
          }
        }
      }
      catch (CodeLanguageNotFoundException)
      {
        Rhino.Runtime.Code.RhinoCode.Logger.Error("Error creating code. Code language not found");
        rce.NotifyMissingLanguage(LanguageSpec);
      }
      catch (Exception ex)
      {
        Rhino.Runtime.Code.RhinoCode.Logger.Error($"Error creating code | {ex}");
        rce.NotifyError(Localization.LocalizeString("Error creating script", 259));
      }
    }
  }
}
