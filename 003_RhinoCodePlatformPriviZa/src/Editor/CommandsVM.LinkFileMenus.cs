/*
 * Builds the editor menu commands for linking script files. The first iterator yields one
 * add-command entry for each language the projects aspect offers. The second yields one
 * component-source entry for each registered executable language with an editor that matches the
 * Grasshopper spec. Both are lazy, so the queries run only when the menu is enumerated, and every
 * command gets the editor, the aspect, the target path and one language.
 */
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Languages;
using Rhino.UI;
using RhinoCodeEditor.Aspects;
using System.Collections.Immutable;

namespace RhinoCodePlatform.PriviZa.Editor;

public class CommandsVM : MainCommandsVM
{
  private IEnumerable<ICommand> MenuAddFile(IProjectsAspect vm, string path)
  {
    // Sorting the identities with the editor's language comparer makes the menu order follow that
    // comparer, not the order GetAddLanguages returns.
    foreach(var lang in vm.GetAddLanguages().OrderBy((e) => e.Id, m_editor.Languages.GetLanguageComparer()))
    {
      var language = lang.Id;
      var langName = m_editor.Languages.GetLanguageName(language);

      yield return new R3DAddCodeCommand(
        string.Format(Localization.LocalizeString("Link Command Script ({0})", 16), langName),
        string.Format(Localization.LocalizeString("Add {0} command by linking {1} script file", 21), m_editor.Configs.EditorHost.Name, langName),
        m_editor,
        vm,
        path,
        language);
    }
  }

  IEnumerable<ICommand> MenuAddFileToComponent(IProjectsAspect vm, string path)
  {
    // Ordering by major version and naming each entry with its major version keeps versions of the
    // same language apart and ordered.
    var langs = RhinoCode.Languages.QueryRegisteredExecutableWithAnyEditor()
      .Where((e) => RhinoCodePlatform.GH.ScriptSpecs.Grasshopper.Matches(e.Id))
      .Select((e) => e.Id)
      .OrderBy((l) => l.Version.Major);

    foreach (var language in langs)
    {
      var langName = language.GetNameWithMajor();

      yield return new R3DAddComponentSourceCommand(
        string.Format(Localization.LocalizeString("Link {0} File", 22), langName),
        string.Format(Localization.LocalizeString("Link {0} file containing script components to be published", 23), langName),
        m_editor,
        vm,
        path,
        language);
    }
  }
}
