/*
 * Specializes the runtime's project remove and run commands for the main editor with localized
 * text. For removal, the overrides supply the question and caption of a per-item confirmation
 * prompt. They pick the wording by what the item holds, tested in order: a project path, then
 * project code, then a generic fallback. The run command only supplies its title, description and
 * error message.
 */
using System;

using Rhino.UI;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Projects;

using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.UI;

using Eto.Forms;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Storage;

namespace RhinoCodeEditor.Commands.Main
{
  [CommandIdentity("editor.projectEditSelected", CommandExposure.Public)]
  public class ProjectRemoveSelectedCommand<TEditor> : Rhino.Runtime.Code.Editor.Commands.ProjectRemoveSelectedCommand<TEditor, Window>, IWindowCommand
    where TEditor : IMainEditor
  {
    /// <summary>
    /// This is a format string with one placeholder for the item's name. m_areYouSureAbout is the
    /// fallback when no name can be found.
    /// </summary>
    protected string m_areYouSureAboutThis;
    protected string m_areYouSureAbout;

    public ProjectRemoveSelectedCommand() : base()
    {
      m_areYouSureAboutThis = Localization.LocalizeString(
        "Are you sure you want to delete \"{0}\"?",
        1198);

      m_areYouSureAbout = Localization.LocalizeString(
        "Are you sure you want to delete?",
        1199);

      Title = Localization.LocalizeString("Remove", 1200);
      Description = Localization.LocalizeString("Remove script", 1201);
    }
    protected override string GetRemovePromptQuestion(IProjectItem item)
    {
      // A path item is named by its URI's endpoint title. Because this test comes first, an item
      // that yields both a path and code is described as a path.
      if (item.TryGet(out ProjectPath path))
      {
        return string.Format(m_areYouSureAboutThis, path.Uri.GetEndpointTitle());
      }

      if (item.TryGet(out ProjectCode code))
      {
        return string.Format(m_areYouSureAboutThis, code.Title);
      }

      return m_areYouSureAbout;
    }
    /// <summary>
    /// Runs the same tests in the same order as GetRemovePromptQuestion, so the caption matches the
    /// kind of item named in the question.
    /// </summary>
    protected override string GetRemovePromptCaption(IProjectItem item) {
      if (item.TryGet(out ProjectPath path))
      {
        return Localization.LocalizeString("Delete Path?", 1202);
      }

      if (item.TryGet(out ProjectCode code))
      {
        return Localization.LocalizeString("Delete Script?", 1203);
      }

      return Localization.LocalizeString("Delete Item?", 1204);
    }

    protected override string GetErrorMessage() => 
      Localization.LocalizeString("Error Editing Project Script", 1205);
  }

  [CommandIdentity("editor.projectRunSelected", CommandExposure.Public)]
  public class ProjectRunSelectedCommand<TEditor> : Rhino.Runtime.Code.Editor.Commands.ProjectRunSelectedCommand<TEditor> 
    where TEditor : IMainEditor
  {
    public ProjectRunSelectedCommand() : base()
    {
      Title = Localization.LocalizeString("Run", 1206);
      Description = Localization.LocalizeString("Run selected script", 1207);
    }

    protected override string GetErrorMessage() => Localization.LocalizeString("Error Running Project Script", 1208);
  }

}
