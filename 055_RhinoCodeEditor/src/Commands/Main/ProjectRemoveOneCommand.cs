/*
 * Adapts the shared remove-one command to the main editor by supplying the confirmation text the
 * base shows before deleting a project item. Each constructor localizes one question template per
 * instance, which is later formatted with the item's title or name. Each item kind (script,
 * library or shared file) gets its own caption, and the error text is localized as well.
 */
using Rhino.UI;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Projects;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using RhinoCodeEditor.Aspects;

namespace RhinoCodeEditor.Commands.Main
{
  [CommandIdentity("editor.projectRemoveOne")]
  public class ProjectRemoveOneCommand<TEditor> :
    Rhino.Runtime.Code.Editor.Commands.ProjectRemoveOneCommand<TEditor>
  where TEditor : IMainEditor
  {
    /// <summary>
    /// Holds the localized question template with a {0} placeholder. Both constructors must fill
    /// it, because every question override formats it and string.Format throws on a null format.
    /// </summary>
    protected string m_areYouSureAboutThis;
    public ProjectRemoveOneCommand()
    {
      m_areYouSureAboutThis = Localization.LocalizeString("Are you sure you want to delete \"{0}\"?", 1122);
      Title = Localization.LocalizeString("Delete", 1123);
      Description = Localization.LocalizeString("Delete project item", 1124);
    }
    public ProjectRemoveOneCommand(TEditor editor, IProjectItem item) : base(editor, item) {
      m_areYouSureAboutThis = Localization.LocalizeString("Are you sure you want to delete \"{0}\"?", 1122);
      Title = Localization.LocalizeString("Delete", 1123);
      Description = Localization.LocalizeString("Delete project item", 1124);
    }

    protected override string GetRemovePromptQuestion(ProjectCode code) =>
      string.Format(m_areYouSureAboutThis, code.Title);

    protected override string GetRemovePromptCaption(ProjectCode a) =>
      Localization.LocalizeString("Delete?", 1200);

    /// <summary>
    /// Libraries are named by Name rather than Title, so a library named lib yields the question
    /// with lib quoted in place of {0}.
    /// </summary>
    protected override string GetRemovePromptQuestion(ILanguageLibrary library) =>
      string.Format(m_areYouSureAboutThis, library.Name);

    protected override string GetRemovePromptCaption(ILanguageLibrary a) =>
      Localization.LocalizeString("Delete Library?", 1125);

    protected override string GetRemovePromptQuestion(ProjectResource res) =>
      string.Format(m_areYouSureAboutThis, res.Title);

    protected override string GetRemovePromptCaption(ProjectResource a) =>
      Localization.LocalizeString("Delete Shared File?", 1126);

    protected override string GetErrorMessage() =>
      Localization.LocalizeString("Error Removing Project Item", 1127);
  }
}
