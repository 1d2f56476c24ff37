/*
 * Menu entry that creates an empty script in the latest registered language matching its spec and
 * adds it to the active state. ExecuteWith waits for that language to be ready first. An exception
 * during creation is logged and shown as an error notice, and a language that cannot be found
 * triggers the missing-language notice instead.
 */
using System;
using RhinoCodeEditor.Extensions;
using RhinoCodeEditor.UI;
using Rhino.Runtime.Code.Languages;
using Rhino.UI;

namespace RhinoCodeEditor.Editor.Commands
{
  internal sealed class CodeNewOfLanguageCommand : BaseCodeOfLangInitCommand
  {
    public CodeNewOfLanguageCommand(LanguageIdentity identity) : base(identity)
    {
      // Title and description both use the language name with its major version.
      var name = identity.GetNameWithMajor();
      Title = string.Format(Localization.LocalizeString("New {0}", 633), name);
      Description = string.Format(Rhino.UI.Localization.LocalizeString("Create new empty {0} script", 255), name);

      // icon
      IconId = ThemeRegistry.ActiveTheme.GetIconId(identity);
    }

    public async override System.Threading.Tasks.Task ExecuteWith(RCE rce)
    {
      await rce.WaitLanguageReadyAsync(LanguageSpec);

      var language = Rhino.Runtime.Code.RhinoCode.Languages.QueryLatest(LanguageSpec);
      // QueryLatest runs after the wait, so a language that became ready during it can be found.
      if (language != null)
      {
        try
        {
          rce.ActiveState.AddCode(language.CreateCode(), AddOptions.Default);
        }
        catch (Exception ex)
        {
          Rhino.Runtime.Code.RhinoCode.Logger.Error($"Error creating new code of \"{language.Id}\" | {ex}");
          rce.NotifyError(Rhino.UI.Localization.LocalizeString("Error creating new code ", 256));
        }
      }
      else
      {
        rce.NotifyMissingLanguage(LanguageSpec);
      }
    }
  }
}
