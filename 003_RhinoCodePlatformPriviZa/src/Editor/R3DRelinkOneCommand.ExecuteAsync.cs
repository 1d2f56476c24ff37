/*
 * Relinks a component source in the current PriviZa project to a file the user picks. The steps
 * run in a fixed order: check the path and project types, wait for the Grasshopper 1 language, ask
 * for a storage site, load a file through it, then relink. Declining any prompt stops the command
 * quietly, and exceptions become logged error messages.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using Eto.Forms;

using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.Commands.Main;
using RhinoCodePlatform.GH;
using RhinoCodePlatform.Projects;
using RhinoCodePlatform.PriviZa.Projects;

using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Storage;
using Rhino.UI;

namespace RhinoCodePlatform.PriviZa.Editor;

/// <summary>
/// Grasshopper specific command to relink imported code.
/// </summary>
[CommandIdentity("editor.projectRelinkOne", CommandExposure.TriggerOrProject)]
public class R3DRelinkOneCommand : ProjectRelinkOneCommand<IMainEditor>
{
  /// <inheritdoc />
  protected override async Task ExecuteAsync(Window parent, StorageProjectCodePath? path, CancellationToken token)
  {
    try
    {
      var current = m_editor.Projects.Current as PriviZaProjectEditable;
      // Both the path and the current project must be PriviZa types, because the component lookup
      // below takes the matched path from the current project.
      if (path is not PriviZaProjectPath gh || current is null)
      {
        m_editor.Messages.Push(new Message(m_msgId, m_notR3d, MessageKind.Error));
        return;
      }

      var anyLoaded = await m_editor.Languages.WaitLanguageReadyAsync(ScriptSpecs.Grasshopper1);
      // Nothing proceeds unless the language wait reports that something loaded.
      if (!anyLoaded) return;

      var storageSite = await m_editor.Prompts.SelectStorageSite();
      if (storageSite is null) return;

      var component = current.GetComponentSourceAtPath(gh);
      // The site context stays open until the method returns, so it covers the load call below.
      using var siteContext = storageSite.Open(parent, GetStorageSiteTheme());
      var storage = siteContext.Load(
        StorageExtensionFilter.LoadAnyOfLanguage(ScriptSpecs.Grasshopper, Localization.LocalizeString("Any Language (*.*)", 0x8c)),
        GetRelinkPrompt(component)
      );
      // A null storage means no file was chosen, so the component keeps its current link.
      if (storage is null) return;

      component.Relink(storage.Uri);
    }
    catch (Exception ex)
    {
      RhinoCode.Logger.Error($"Error relinking component source | {ex}");
      m_editor.Messages.Push(new Message(m_msgId, GetErrorMessage(), MessageKind.Error));
    }
  }
}
