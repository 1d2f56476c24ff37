/*
 * Toggles whether the current PriviZa project generates its RUI layout file automatically. The
 * constructor reads the project settings once to choose the title, description and starting mode,
 * and disables the command when the project already has a layout file. Switch flips the stored
 * setting, saves the project and copies the result into Mode.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using RhinoCodeEditor.Aspects;

using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Projects;

using RhinoCodePlatform.Projects;

using UI = Rhino.UI;

namespace RhinoCodePlatform.PriviZa.Editor
{
  [CommandIdentity("editor.projectToggleRUI", CommandExposure.Public)]
  public class R3DToggleRUICommand : EditorToggleCommand<IMainEditor>
  {

    protected readonly IProjectsAspect m_aspect;

    public R3DToggleRUICommand(IMainEditor editor, IProjectsAspect aspect) : base(false)
    {
      this.m_editor = editor;
      this.m_aspect = aspect;

      PriviZaProject project = m_editor.Projects.Current as PriviZaProject;

      // With no current PriviZa project both flags read false, so the command starts off and
      // enabled.
      bool mode = project?.Settings.GenerateLayoutFile ?? false;
      bool hasLayout = project?.Settings.HasLayoutFile ?? false;

      this.Title = mode ? UI.Localization.LocalizeString("Turn Off Auto RUI", 133) : UI.Localization.LocalizeString("Turn On Auto RUI", 134);
      this.Description = mode ? UI.Localization.LocalizeString("Turn off automatic RUI generation for commands in this project. This option has no effect when a custom RUI file is linked.", 135)
          : UI.Localization.LocalizeString("Turn on automatic RUI generation for commands in this project. This option has no effect when a custom RUI file is linked.", 136);

      this.CanExecute = !hasLayout;
      base.Mode = mode;
    }

    public override Task Switch(bool mode, CancellationToken token)
    {
      try
      {
        if (m_editor.Projects.Current is PriviZaProject project)
        {
          // The stored setting is flipped without using the mode argument, and Mode is read back
          // from it afterwards, so the two cannot drift apart.
          project.Settings.GenerateLayoutFile = !project.Settings.GenerateLayoutFile;
          project.TryStore();
          this.Mode = project.Settings.GenerateLayoutFile;
        }
      }
      catch (Exception ex)
      {
        // Failures are logged and shown as an editor message; the returned task still completes
        // normally.
        RhinoCode.Logger.Error($"Error toggling auto RUI generate | {ex}");
        m_editor.Messages.Push(new Message(m_msgId, GetErrorMessage(), MessageKind.Error));
      }
      return Task.CompletedTask;
    }

    protected override string GetErrorMessage()
    {
      return UI.Localization.LocalizeString("Error Toggling RUI Generation", 137);
    }
  }
}
