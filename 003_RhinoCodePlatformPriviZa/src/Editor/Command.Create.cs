/*
 * Defines the editor commands that add scripts to a project and edit project items, each on top of
 * a generic base command. The add commands build a CommandCreateVM carrying the project, the
 * language name and the editor's ShowTipDots option. Their dialog is a ProjectCommandDialog whose
 * theme is bound to the registry's current theme. The modify command picks a component or command
 * view model from the item's type, and the dialog follows that view model's type. Each class
 * supplies its own localized title, description and error text.
 */
#nullable enable

using System;
using System.Runtime.CompilerServices;

using Eto.Forms;

using Rhino;
using Rhino.UI;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Projects;
using Rhino.Runtime.Code.Remote;
using Rhino.Runtime.Code.Storage;

using RhinoCodeEditor;
using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.Commands;
using RhinoCodeEditor.Components;
using RhinoCodeEditor.UI;

using RhinoCodePlatform.PriviZa.Projects;

namespace RhinoCodePlatform.PriviZa.Editor
{
  /// <summary>
  /// Hidden command that adds the code already open in the editor to the active project. Its
  /// constructor only sets the localized title and description.
  /// </summary>
  [CommandIdentity("editor.projectAddCode", CommandExposure.Hidden)]
  public class ProjectAddCurrentCodeCommand<TEditor> :
    ProjectAddCurrentCodeCommand<IMainEditor, Window, CommandCreateVM, ProjectCommandDialog>,
    IWindowCommand
    where TEditor : IMainEditor
  {
    public ProjectAddCurrentCodeCommand()
    {
      Title = Localization.LocalizeString("Add To Project", 1128);
      Description = Localization.LocalizeString("Add script to active project", 1129);
    }
    /// <summary>
    /// The language name includes the major version when the editor chooses to add one. ShowTipDots
    /// is copied once, when the model is built.
    /// </summary>
    protected override CommandCreateVM CreateScriptCreateAspect(IProject project, Code code)
    {
      var name = m_editor.Languages.GetNameWithMaybeMajor(code.Language.Id);
      return new CommandCreateVM(project, code, name)
      {
        ShowTipDots = m_editor.Options.GeneralOptionsAspect.ShowTipDots
      };
    }

    /// <summary>
    /// Binding ThemeBinding to ThemeRegistry.Service's CurrentTheme lets the dialog take the
    /// editor's active theme.
    /// </summary>
    protected override ProjectCommandDialog BeginDialog(Window parent, CommandCreateVM vm)
    {
      var results = new ProjectCommandDialog(parent, vm);
      results.ThemeBinding
        .Bind(ThemeRegistry.Service, s => s.CurrentTheme);
      return results;
    }

    protected override string GetErrorMessage() =>
      Localization.LocalizeString("Error Adding Project Script", 1130);
  }

  /// <summary>
  /// Built with an explicit project path and language, which go to the base. Its id, title and
  /// description come from the caller, not from localization.
  /// </summary>
  public class ProjectAddCodeCommand :
    ProjectAddCodeCommand<IMainEditor, Window, CommandCreateVM, ProjectCommandDialog>,
    IWindowCommand
  {
    public ProjectAddCodeCommand(
      string id, string title, string description,
      IMainEditor editor, IProjectsAspect aspect,
      ProjectPath path, LanguageIdentity langId) : base(editor, aspect, path, langId)
    {
      Id = id;
      Title = title;
      Description = description;
    }

    /// <summary>
    /// This model is built from a language id and a file uri instead of existing code, and it still
    /// copies ShowTipDots from the general options.
    /// </summary>
    protected override CommandCreateVM CreateScriptCreateAspect(IProject project, LanguageIdentity id, Uri uri)
    {
      var name = m_editor.Languages.GetNameWithMaybeMajor(id);
      return new CommandCreateVM(project, id, uri, name)
      {
        ShowTipDots = m_editor.Options.GeneralOptionsAspect.ShowTipDots
      };
    }

    protected override ProjectCommandDialog BeginDialog(Window parent, CommandCreateVM vm)
    {
      var results = new ProjectCommandDialog(parent, vm);
      results.ThemeBinding
        .Bind(ThemeRegistry.Service, s => s.CurrentTheme);
      return results;
    }

    /// <summary>
    /// Replaces the base theme with the registry's static storage-site theme. The prompt and error
    /// text name command scripts.
    /// </summary>
    protected override StorageSiteTheme GetStorageSiteTheme() => ThemeRegistry.StorageSiteTheme;

    protected override string GetOpenPrompt() => Localization.LocalizeString("Select Command Script", 87);
    protected override string GetErrorMessage() => Localization.LocalizeString("Error Adding Project Command", 28);
  }

  [CommandIdentity("editor.projectModifyOne", CommandExposure.Public)]
  public class ProjectModifyOneCommand :
    ProjectModifyOneCommand<IMainEditor, Window, ProjectCodeVM, EditorProjectCode>,
    IWindowCommand
  {
    public ProjectModifyOneCommand()
    {
      Title = Localization.LocalizeString("Edit", 39);
      Description = Localization.LocalizeString("Edit", 40);
    }

    /// <summary>
    /// This constructor passes the editor and item to the base, so the item is fixed at
    /// construction. The parameterless constructor only sets text.
    /// </summary>
    public ProjectModifyOneCommand(IMainEditor editor, IProjectItem item) : base(editor, item)
    {
      Title = Localization.LocalizeString("Edit", 41);
      Description = Localization.LocalizeString("Edit project item", 42);
    }

    /// <summary>
    /// Code that is a PriviZaComponentEditable gets a ComponentEditVM and any other ProjectCode
    /// gets a CommandEditVM. Both carry the language name taken from the code's spec and the
    /// ShowTipDots option.
    /// </summary>
    protected override ProjectCodeVM GetCodeEditAspect(IMainEditor editor, IProject project, ProjectCode code)
    {
      var tips = m_editor.Options.GeneralOptionsAspect.ShowTipDots;

      var langName = m_editor.Languages.GetNameWithMaybeMajor(code.LanguageSpec);
      if (code is PriviZaComponentEditable components)
        return new ComponentEditVM(project, components, langName) { ShowTipDots = tips };

      return new CommandEditVM(project, code, langName) { ShowTipDots = tips };
    }

    /// <summary>
    /// The dialog type follows the view model: a ComponentEditVM opens a ProjectComponentDialog and
    /// anything else opens a ProjectCommandDialog. A new component view model must derive from
    /// ComponentEditVM to get the component dialog.
    /// </summary>
    protected override EditorProjectCode BeginDialog(Window parent, ProjectCodeVM vm)
    {
      EditorProjectCode results;
      if (vm is ComponentEditVM editable)
      {
        results = new ProjectComponentDialog(parent, editable);
      }
      else
      {
        results = new ProjectCommandDialog(parent, vm);
      }

      results.ThemeBinding
        .Bind(ThemeRegistry.Service, s => s.CurrentTheme);
      return results;
    }

    protected override string GetErrorMessage() =>
      Localization.LocalizeString("Error Editing Project Script", 43);

  }
}
