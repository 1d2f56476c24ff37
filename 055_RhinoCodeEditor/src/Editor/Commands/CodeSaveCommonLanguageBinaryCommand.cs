/*
 * Compiles the active script into a .NET assembly and writes the binary to a .dll location the
 * user picks. The build runs before any prompt, so a failed build shows an error and no storage
 * dialog appears. Exceptions raised while opening the site or storing are logged and shown to the
 * user, and the command does not rethrow them.
 */
using System.Threading.Tasks;

using Eto.Forms;

using Rhino.Runtime.Code.Execution;

using RhinoCodeEditor.Attributes;

namespace RhinoCodeEditor.Editor.Commands
{
  using Rhino.Runtime.Code.Editor.Aspects;
  using Rhino.Runtime.Code.Storage;
  using Rhino.Runtime.Code;
  using Rhino.UI;
  using System;
  using UI;

  [CommandId("editor.saveCodeBinary.dotnet")]
  sealed class CodeSaveCommonLanguageBinaryCommand : WithCodeCommand
  {
    public CodeSaveCommonLanguageBinaryCommand()
    {
      Title = Localization.LocalizeString("Save Script Binary (.NET Assembly)", 38);
      Description = Localization.LocalizeString("Compile script to dotnet assembly and save the binary data", 40);
    }

    public async override Task ExecuteWith(RCE rce)
    {
      var code = rce.GetModel().Codes.Current.Code;

      // source is used only after TryBuild has returned true.
      if (!code.TryBuild(
        new BuildContext(),
        SourceCommonLanguageBinary.Current(),
        out SourceBinary source))
      {
        rce.NotifyError(Localization.LocalizeString("Error building dotnet assembly from script", 42));
        return;
      }

      if (await rce.GetModel().Prompts.SelectStorageSiteWhereCanOpen<Form>() is IStorageSite site)
      {
        try
        {
          using (var context = site.Open(rce, ThemeRegistry.StorageSiteTheme))
          {
            // The filter offers only the .dll extension, whatever the script's language, because
            // the payload is an assembly.
            if (context.Store(
              new StorageExtensionFilter(".NET Dynamic Assembly (*.dll)", "dll"),
              Localization.LocalizeString("Save Dynamic Assembly", 46),
              code.Title
            ) is IStorage storage)
            {
              // The compiled bytes are written straight to the chosen storage rather than through
              // code.Store, since what is saved is the built assembly, not the script text.
              var data = new StorageData(source.Data);
              storage.Store(data);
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
}
