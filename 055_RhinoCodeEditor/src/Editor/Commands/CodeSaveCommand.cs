/*
 * Saves the active script, either by writing it back in place or by asking the user where to save
 * it. The static SaveScriptAsync overloads are also used by the save-all command, and they return
 * a Result so a caller can tell which step ended the save. ExecuteWith does nothing for read-only
 * scripts. UpdateState enables the command only while editing a script whose text is not
 * read-only, whose stored status is below StoredAllReadOnly, and when no preview is shown.
 */
using Eto.Forms;

using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Storage;
using Rhino.Runtime.Code.Text;
using Rhino.UI;

using RhinoCodeEditor.Attributes;

using System;
using System.Threading.Tasks;

namespace RhinoCodeEditor.Editor.Commands
{
  using Aspects;
  using UI;

  [CommandId("editor.saveCode", Keys.S)]
  sealed class CodeSaveCommand : WithCodeWriteCommand
  {
    /// <summary>
    /// The prompting overload returns SiteStorageCanceled when no site is selected and SaveCanceled
    /// when no destination storage is produced. The status overload returns SaveCanceled when the
    /// in-place write throws. SaveSuccess is returned only after code.Store has completed.
    /// </summary>
    public enum Result
    {
      SiteStorageCanceled,
      SaveCanceled,
      SaveSuccess
    }

    public static async Task<Result> SaveScriptAsync(RCE rce, Code code, StorageStatus storedStatus)
    {
      // A StoredNow status goes through the prompting overload so the user picks a location; every
      // other status calls code.Store() with no target.
      if (storedStatus == StorageStatus.StoredNow)
      {
        return await SaveScriptAsync(rce, code);
      }

      try
      {
        code.Store();
        return Result.SaveSuccess;
      }
      catch (Exception e)
      {
        RhinoCode.Logger.Error($"Error saving code | {e}");
        rce.NotifyError(Localization.LocalizeString("Error Saving Script", 595));
      }
      return Result.SaveCanceled;
    }

    public static async Task<Result> SaveScriptAsync(RCE rce, Code code)
    {
      var prompts = rce.GetModel().Prompts;
      // Example: for a script titled "test" the prompt detail reads "Save Script (test)" in
      // English.
      var detail = $"{Localization.LocalizeString("Save Script", 234)} ({code.Title})";
      if (await prompts.SelectStorageSiteWhereCanOpen<Form>(detail) is IStorageSite site)
      {
        try
        {
          using (var context = site.Open(rce, ThemeRegistry.StorageSiteTheme))
          {
            if (context.Store
            (
              code.Language.Specifiers,
              Localization.LocalizeString("Save Script", 234),
              code.Title
            ) is IStorage storage)
            {
              code.Store(storage);
              return Result.SaveSuccess;
            }
            return Result.SaveCanceled;
          }
        }
        catch (Exception e)
        {
          // After logging and notifying, control falls through to the SiteStorageCanceled return
          // below.
          RhinoCode.Logger.Error($"Error saving code | {e}");
          rce.NotifyError(Localization.LocalizeString("Error saving script", 235));
        };
      }
      return Result.SiteStorageCanceled;
    }

    public CodeSaveCommand()
    {
      Title = Localization.LocalizeString("Save", 310);
      Description = Localization.LocalizeString("Save active script", 311);
    }

    public override async Task ExecuteWith(RCE rce)
    {
      var code = rce.GetModel().Codes.Current?.Code;
      if (code != null)
      {
        var storedStatus = code.StoredStatus;

        // Either check on its own is enough to make the command return without saving.
        if (StorageStatus.StoredAllReadOnly == storedStatus ||
           (code.Storage?.IsReadOnly ?? false)
          ) return;

        await SaveScriptAsync(rce, code, storedStatus);
      }
    }

    public override StateScope StateScope { get; protected set; } =
      StateScope.CurrentStateChange |
      StateScope.ActiveCodeChange |
      StateScope.PreviewChanged |
      StateScope.CodeReadonlyChange |
      StateScope.CodeTextChange |
      StateScope.CodeStorageChange;

    public override void UpdateState(RCE rce)
    {
      IsPublicCommand = rce.LaunchOptions.ShowSave;
      if (rce.ActiveState.CurrentState == EditorState.EditingCode)
      {
        // If the current item is not an ICodeItemEx, Enabled keeps whatever value it had before.
        if (rce.GetModel().Codes.Current is ICodeItemEx code)
          Enabled = !rce.GetModel().Codes.HasPreview &&
                    !code.Code.Text.IsReadOnly &&
                    code.StoredStatus < StorageStatus.StoredAllReadOnly;
      }
      else Enabled = false;
    }
  }
}
