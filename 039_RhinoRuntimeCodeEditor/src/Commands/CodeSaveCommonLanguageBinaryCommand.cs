/*
 * Builds the current code into an assembly and writes the resulting bytes to a location the user
 * picks. Execute builds first and stops with a build-specific message if the build fails. It then
 * prompts for a storage site, opens it with the subclass's theme, asks for a .dll target named
 * after the code's title, and stores the binary data there. Subclasses supply the theme, the
 * prompt text and the build error text. The command is enabled when a current code exists, nothing
 * is running and no preview is shown.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using Rhino.Runtime.Code.Diagnostics;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Storage;

namespace Rhino.Runtime.Code.Editor.Commands
{
  public abstract class CodeSaveCommonLanguageBinaryCommand<TEditor, TParent> : EditorCommand<TEditor, TParent>
    where TEditor : IEditor
  {
    protected abstract StorageSiteTheme GetStorageSiteTheme();
    protected abstract string GetStoreAssemblyPrompt();
    protected abstract string GetBuildErrorMessage();
    
    protected CodeSaveCommonLanguageBinaryCommand()
    {
    }

    /// <inheritdoc />
    public override void Bind(TEditor editor)
    {
      base.Bind(editor);
      Bind(OnModelChanged, editor.Preview, nameof(IPreviewAspect.IsViewing));
      Bind(OnModelChanged, editor.Codes, nameof(ICodesAspect.Current));
      Bind(OnModelChanged, editor.Codes, nameof(ICodesAspect.IsRunning));
    }

    public override async Task Execute(TParent parent, CancellationToken token)
    {
      try
      {
        // Get the current code...
        m_editor.Codes.TryGetCurrent(out ICodeItem codeItem);
        var code = codeItem.Code;

        // Build it...
        var buildContext = new BuildContext();
        // sourceBinary and diagnosis are passed by ref so TryBuild can fill them. sourceBinary is
        // only read after a successful build.
        SourceBinary sourceBinary = null;
        Diagnosis diagnosis = default;
        if (!code.TryBuild(buildContext, ref sourceBinary, ref diagnosis))
        {
          // A failed build logs the diagnosis and shows GetBuildErrorMessage rather than the
          // general error text. It then returns before any storage prompt.
          RhinoCode.Logger.Error($"Error building code | {diagnosis}");
          m_editor.Messages.Push(new Message(m_msgId, GetBuildErrorMessage(), MessageKind.Error));
          return;
        }
        
        // Prompt for a storage location...
        if (await m_editor.Prompts.SelectStorageSite() is IStorageSite storageSite)
        {
          // The site context is disposed when this block ends, whether or not a file was chosen. A
          // selection that is null or not an IStorageSite skips saving entirely.
          using (var storageSiteContext = storageSite.Open(parent, GetStorageSiteTheme()))
          {
            // Prompt for a file...
            if (storageSiteContext.Store(
              new StorageExtensionFilter(".NET Dynamic Assembly (*.dll)", "dll"),
              GetStoreAssemblyPrompt(),
              code.Title) is IStorage storage)
            {
              // Write the assembly data...
              var storageData = new StorageData(sourceBinary.Data);
              // The built bytes are wrapped unchanged in StorageData and written to the chosen
              // storage.
              storage.Store(storageData);
            }
          }
        }
      }
      catch (Exception ex)
      {
        // Exceptions from the build, the prompts or the write are logged and shown with the
        // general error message instead of faulting the task.
        RhinoCode.Logger.Error($"Error compiling code | {ex}");
        m_editor.Messages.Push(new Message(m_msgId, GetErrorMessage(), MessageKind.Error));
      }
    }

    protected virtual void OnModelChanged()
    {
      // The current-item lookup comes last, so it runs only when no preview is shown and nothing
      // is running.
      CanExecute = (!(m_editor.Preview.IsViewing) &&
        !(m_editor.Codes.IsRunning) &&
        (m_editor.Codes.TryGetCurrent(out ICodeItem codeItem)));
    }
  }
}
