/*
 * Adapts the shared add-resource command to the main editor's Eto window. The base class does the
 * work and calls back here for the storage-site theme and for localized prompt, file-filter and
 * error strings. Title and description come from the caller, not from localization.
 */
using RhinoCodeEditor.Aspects;
using Eto.Forms;
using Rhino.UI;
using Rhino.Runtime.Code.Storage;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Projects;
using Rhino.Runtime.Code.Editor.Commands;
using RhinoCodeEditor.UI;

namespace RhinoCodeEditor.Commands.Main
{
  [CommandIdentity("editor.projectAddResource")]
  public class ProjectAddResourceCommand<TEditor> :
    Rhino.Runtime.Code.Editor.Commands.ProjectAddResourceCommand<TEditor, Window>, IWindowCommand
  where TEditor : IMainEditor
  {
    public ProjectAddResourceCommand(string title, string description, TEditor editor) : base(editor) {
      Title = title;
      Description = description;
    }

    /// <summary>
    /// The theme is fetched from the registry service on every call rather than kept in a field, so
    /// it follows whatever the service returns at that moment.
    /// </summary>
    protected override StorageSiteTheme GetStorageSiteTheme() =>
      ThemeRegistry.Service.GetStorageSiteTheme();

    protected override string GetResourcePrompt() =>
      Localization.LocalizeString("Select Shared File(s)", 1229);

    protected override string GetAnyFileFilterDescription() =>
      Localization.LocalizeString("Any (*.*)", 1514);

    protected override string GetSitePrompt() =>
      Localization.LocalizeString("Select Site", 1230);

    protected override string GetErrorMessage() =>
      Localization.LocalizeString("Error Adding Project Resource", 1231);
  }
}
