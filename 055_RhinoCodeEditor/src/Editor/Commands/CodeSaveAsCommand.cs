/*
 * Saves the active script to a new place the user picks: first a storage site, then a destination
 * inside it, filtered by the script language's specifiers. If no site is picked, or Store gives no
 * IStorage, nothing is written. Exceptions raised while opening the site or storing are logged and
 * shown as an error notice rather than passed on. UpdateState enables the command only while
 * editing or debugging, when at least one script is open and no preview is shown.
 */
using Eto.Forms;

using Rhino.Runtime.Code;
using Rhino.UI;

using RhinoCodeEditor.Attributes;

using System;
using System.Threading.Tasks;

namespace RhinoCodeEditor.Editor.Commands
{
  using Rhino.Runtime.Code.Editor.Aspects;
  using Rhino.Runtime.Code.Storage;
  using UI;

  [CommandId("editor.saveCodeAs", Keys.Shift | Keys.S)]
  sealed class CodeSaveAsCommand : WithCodeWriteCommand
  {
    public CodeSaveAsCommand()
    {
      Title = Localization.LocalizeString("Save As", 308);
      Description = Localization.LocalizeString("Save active script as", 309);
    }

    public override async Task ExecuteWith(RCE rce)
    {
      var prompts = rce.GetModel().Prompts;
      Code code = rce.GetModel().Codes.Current?.Code;
      // With no active script the command returns without prompting.
      if (code != null)
      {
        if (await prompts.SelectStorageSiteWhereCanOpen<Form>() is IStorageSite site)
        {
          try
          {
            // The using block disposes the site context even when Store or code.Store throws.
            using (var context = site.Open(rce, ThemeRegistry.StorageSiteTheme))
            {
              // When Store does not yield an IStorage, the script is not written.
              if (context.Store
              (
                code.Language.Specifiers,
                Localization.LocalizeString("Save Script As", 232),
                code.Title
              ) is IStorage storage)
              {
                code.Store(storage);
              }
            }
          }
          catch (Exception e)
          {
            RhinoCode.Logger.Error($"Error saving code as | {e}");
            rce.NotifyError(Localization.LocalizeString("Error saving script as", 233));
          };
        }
      }
    }

    public override StateScope StateScope { get; protected set; } =
      StateScope.CurrentStateChange |
      StateScope.ActiveCodeChange |
      StateScope.PreviewChanged;

    public override void UpdateState(RCE rce)
    {
      // Whether the command is public depends only on the launch option, separately from Enabled.
      IsPublicCommand = rce.LaunchOptions.ShowSaveAs;
      var state = rce.ActiveState.CurrentState;
      switch (state)
      {
        case EditorState.EditingCode:
        case EditorState.DebuggingCode:
          Enabled = !rce.GetModel().Codes.HasPreview && rce.GetModel().Codes.HasCodes;
          break;
        default: Enabled = false; break;
      }
    }
  }
}
