/*
 * Links a custom RUI layout file to the current PriviZa project, or unlinks one that is already
 * set. The constructor decides once, from the project's settings, whether the command links or
 * unlinks, and that flag also fixes its Id, title, description and error message. Execute then
 * either clears the layout path or loads an .rui file and stores its path, relative to the
 * project's folder when possible. In both cases it finally stores the project.
 */
using System;
using System.Threading.Tasks;
using System.Threading;

using Eto.Forms;

using RhinoCodeEditor.UI;

using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Projects;
using Rhino.Runtime.Code.Storage;

using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.Commands;

using RhinoCodePlatform.Projects;

namespace RhinoCodePlatform.PriviZa.Editor
{
  [CommandIdentity("editor.projectModifyRUI", CommandExposure.Public)]
  public partial class R3DModifyRUICommand : EditorCommand<RhinoCodeEditor.Aspects.IMainEditor, Window>, IWindowCommand
  {
    /// <summary>
    /// Records whether a layout file was set when the command was built; Execute acts on this
    /// value, not on the settings at run time.
    /// </summary>
    bool m_hasRUI;
    protected readonly IProjectsAspect m_aspect;

    /// <summary>
    /// A single shared filter that limits the file picker to the rui extension.
    /// </summary>
    private static readonly IStorageFilter s_ruiFilter = new StorageExtensionFilter("Rhino UI File (*.rui)", "rui");

    public R3DModifyRUICommand(RhinoCodeEditor.Aspects.IMainEditor editor, IProjectsAspect aspect)
    {
      m_editor = editor;
      m_aspect = aspect;
      // Comparing with true makes a missing project, or a project that is not a PriviZaProject,
      // count as having no RUI.
      m_hasRUI = (m_editor.Projects.Current as PriviZaProject)?.Settings.HasLayoutFile == true;

      // The Id follows the mode, so the command registers as either the unlink or the link
      // command.
      Id = m_hasRUI ? "editor.projectUnlinkRUI" : "editor.projectLinkRUI";
      Title = m_hasRUI ? Rhino.UI.Localization.LocalizeString("Unlink RUI File", 126) : Rhino.UI.Localization.LocalizeString("Link Custom RUI File", 127);
      Description = m_hasRUI ? Rhino.UI.Localization.LocalizeString("Unlink custom RUI file from package. An RUI file will be automatically generated during build.", 128) : Rhino.UI.Localization.LocalizeString("Link a custom RUI file to be included in package. Build will not generate an RUI file if a custom one is linked.", 129);
      CanExecute = true;
    }

    public override async Task Execute(Window parent, CancellationToken token)
    {
      try
      {
        if (m_editor.Projects.Current is PriviZaProject project)
        {
          // modify RUI
          if (await m_editor.Prompts.SelectStorageSite() is {} storageSite)
          {
            if (m_hasRUI)
            {
              // Unlinking sets the path to the empty URI rather than to null.
              project.Settings.LayoutFile = StorageExtensions.EmptyUri;
            }
            else
            {
              using var siteContext = storageSite.Open(parent, GetStorageSiteTheme());

              if (siteContext.Load(s_ruiFilter, Rhino.UI.Localization.LocalizeString("Select RUI File", 130)) is {} ruiStorage)
              {
                // try to make the RUI path a realative path

                if (project.Storage?.Uri?.GetParentUri() is { } ruiParentUri)
                {
                  project.Settings.LayoutFile = ruiParentUri.GetRelativeUri(ruiStorage.Uri);
                }
                else
                {
                  project.Settings.LayoutFile = ruiStorage.Uri;
                }
              }
            }

            // Runs in both modes, including when the RUI file selection was cancelled.
            project.TryStore();
          }
        }
      }
      catch (Exception ex)
      {
        RhinoCode.Logger.Error($"Error linking RUI to project | {ex}");
        m_editor.Messages.Push(new Message(m_msgId, GetErrorMessage(), MessageKind.Error));
      }
    }

    protected override string GetErrorMessage()
    {
      // The message matches the mode chosen at construction.
      if (!m_hasRUI)
        return Rhino.UI.Localization.LocalizeString("Error Linking RUI File", 132);

      return Rhino.UI.Localization.LocalizeString("Error Unlinking RUI File", 131);
    }

    protected virtual StorageSiteTheme GetStorageSiteTheme()
    {
      return ThemeRegistry.Service.GetStorageSiteTheme();
    }
  }
}
