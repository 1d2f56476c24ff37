/*
 * Adds an existing script file to the current project as a component source at a fixed project
 * path. Execute waits for the Grasshopper 1 language to be ready, asks for a storage site, opens
 * it with the editor's theme and loads a file filtered to Grasshopper languages. It then adds a
 * storage entry for that file at m_path and stores the project. A cancelled or failed step ends
 * the command quietly; only thrown exceptions are logged and shown as an error message.
 */
using System;
using System.Threading.Tasks;
using System.Threading;

using Eto.Forms;

using RhinoCodePlatform.GH;

using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Projects;
using Rhino.Runtime.Code.Storage;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Languages;

using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.Commands;
using RhinoCodeEditor.UI;

namespace RhinoCodePlatform.PriviZa.Editor
{
  [CommandIdentity("editor.projectAddGhSource", CommandExposure.Public)]
  public partial class R3DAddComponentSourceCommand : EditorCommand<RhinoCodeEditor.Aspects.IMainEditor, Window>, IWindowCommand, ILanguageItemCommand
  {
    /// <summary>
    /// Exposes the language given at construction, which also names the file type in the open
    /// prompt.
    /// </summary>
    public LanguageSpec Language => m_language;

    public R3DAddComponentSourceCommand(string title, string description, RhinoCodeEditor.Aspects.IMainEditor editor, IProjectsAspect aspect, ProjectPath path, LanguageIdentity langId)
    {
      m_editor = editor;
      m_aspect = aspect;
      m_path = path;
      m_language = langId;

      Title = title;
      Description = description;
      // CanExecute is fixed to true here; language readiness and the presence of a project are
      // checked later, in Execute.
      CanExecute = true;
    }

    public override async Task Execute(Window parent, CancellationToken token)
    {
      try
      {
        // If the language does not become ready, success is false and nothing is added.
        var success = await m_editor.Languages.WaitLanguageReadyAsync(ScriptSpecs.Grasshopper1);

        if (success && m_editor.Projects.Current is { } project)
        {
          // add component source
          if (await m_editor.Prompts.SelectStorageSite() is { } storageSite)
          {
            // The site context is disposed when this block exits, after the file has been loaded
            // and added.
            using var siteContext = storageSite.Open(parent, GetStorageSiteTheme());

            // A null result means no file was chosen, so the project stays unchanged.
            if (siteContext.Load(StorageExtensionFilter.LoadAnyOfLanguage(ScriptSpecs.Grasshopper, Localization.LocalizeString("Any Language (*.*)", 139)), GetOpenPrompt()) is { } storage)
            {
              var scriptEntry = new StorageEntry(storage.Uri);

              project.Add(m_path, scriptEntry);
              project.TryStore();
            }
          }
        }
      }
      catch (Exception ex)
      {
        // Logs the full exception and also pushes a user-facing error message under m_msgId.
        RhinoCode.Logger.Error($"Error adding component source to project | {ex}");
        m_editor.Messages.Push(new Message(m_msgId, GetErrorMessage(), MessageKind.Error));
      }
    }

    protected override string GetErrorMessage()
    {
      return Localization.LocalizeString("Error Editing Project Script", 3);
    }

    protected virtual StorageSiteTheme GetStorageSiteTheme()
    {
      return ThemeRegistry.Service.GetStorageSiteTheme();
    }

    protected virtual string GetOpenPrompt()
    {
      string language = m_language.GetNameWithMajor();
      // The {0} slot of the localized pattern is filled with the name returned by
      // GetNameWithMajor.
      return string.Format(Localization.LocalizeString("Open {0} File", 5), language);
    }
  }
}
