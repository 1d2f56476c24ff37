/*
 * Adds a user-chosen file to the current project as a Grasshopper component source. Execute waits
 * for the Grasshopper language to be ready, takes the editor's current project, asks for a storage
 * site and opens it with a theme, then asks for a file using language filters and a prompt. The
 * file is wrapped in a StorageEntry and added to the project under the path given at construction.
 * Subclasses can change the theme, prompt and error text through the virtual and override methods.
 */
#nullable enable

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Eto.Forms;

namespace RhinoCodePlatform.PriviZa.Editor
{
  using Rhino;
  using Rhino.UI;
  using Rhino.Runtime.Code;
  using Rhino.Runtime.Code.Editor;
  using Rhino.Runtime.Code.Editor.Aspects;
  using Rhino.Runtime.Code.Editor.Commands;
  using Rhino.Runtime.Code.Editor.Models;
  using Rhino.Runtime.Code.Languages;
  using Rhino.Runtime.Code.Storage;
  using Rhino.Runtime.Code.Projects;

  using RhinoCodeEditor.Aspects;
  using RhinoCodeEditor.Commands;
  using RhinoCodeEditor.Extensions;

  using RhinoCodePlatform.GH;

  [CommandIdentity("editor.projectAddGhSource", CommandExposure.Public)]
  public class AddComponentSourceCommand : EditorCommand<RhinoCodeEditor.Aspects.IMainEditor, Window>, IWindowCommand
  {
    protected readonly IProjectsAspect m_aspect;
    /// <summary>
    /// Project location that the picked file is added under in Execute.
    /// </summary>
    protected readonly ProjectPath m_path;
    /// <summary>
    /// Only used to put the language name, with its major version, into the open prompt; it does
    /// not change which files the filters offer.
    /// </summary>
    protected readonly LanguageIdentity m_language;

    public AddComponentSourceCommand(
      string id, string title, string description,
      RhinoCodeEditor.Aspects.IMainEditor editor, IProjectsAspect aspect, ProjectPath path, LanguageIdentity langId)
    {
      m_editor = editor;
      m_aspect = aspect;
      m_path = path;
      m_language = langId;

      Id = id;
      Title = title;
      Description = description;
      CanExecute = true;
    }
    /// <summary>
    /// If any check fails (language not ready, no current project, no storage site chosen, no file
    /// chosen), the command ends quietly, adds nothing and shows no message. Only a thrown
    /// exception is logged and pushed to the editor as an error.
    /// </summary>
    public override async Task Execute(Window parent, CancellationToken token)
    {
      try
      {
        // do we have a language ready?
        if (await m_editor.Languages.WaitLanguageReadyAsync(ScriptSpecs.Grasshopper1))
        {
          // do we have a project?
          if (m_editor.Projects.Current is IProject { } project)
          {
            // do we have a storage site?
            if (await m_editor.Prompts.SelectStorageSite() is { } site)
            {
              // The opened site is disposed in the finally block below, whether a file was picked,
              // the prompt was cancelled, or Add threw.
              var open = site.Open(parent, GetStorageSiteTheme());

              try
              {
                // do we have a file selected?
                if (open.Load(GetStorageFilters(), GetOpenPrompt()) is { } file)
                {
                  var ent = new StorageEntry(file);
                  // yes, then add it to the project
                  project.Add(m_path, ent);
                }

              }
              finally
              {
                open?.Dispose();
              }
            }
          }
        }

      }
      catch (Exception ex)
      {
        RhinoCode.Logger.Error($"Error adding component source to project | {ex}");
        m_editor.Messages.Push(new Message(m_msgId, GetErrorMessage(), MessageKind.Error));
      }
    }

    protected override string GetErrorMessage() =>
      Localization.LocalizeString("Error Editing Project Script", 3);

    protected virtual StorageSiteTheme GetStorageSiteTheme() => RhinoCodeEditor.UI.ThemeRegistry.Service.GetStorageSiteTheme();

    protected virtual string GetOpenPrompt()
    {
      var langName = m_language.GetNameWithMajor();
      return string.Format(Localization.LocalizeString("Open {0} File", 5), langName);
    }

    /// <summary>
    /// The first filter merges the extensions of every registered language that passes the
    /// Grasshopper spec into one any-language entry. Each language's own specifiers follow it, so
    /// the combined filter is listed before the separate ones.
    /// </summary>
    protected static IEnumerable<IStorageFilter> GetStorageFilters()
    {
      var registry = RhinoCode.Languages.QueryRegistered()
        .WherePasses(ScriptSpecs.Grasshopper);

      var filterAny = StorageExtensionFilter.Merge(
        StorageExtensionFilter.OfLanguages(registry), "Any Language (*.*)");

      return [
        filterAny,
        ..registry.SelectMany(e => e.Specifiers),
      ];
    }
  }
}
