/*
 * Builds a picker with one "new empty script" entry for each editable registered language, one
 * entry per script template and one per queried template, then shows it through the editor's
 * dynamic command prompt. Entries are ordered by language spec descending with the nested
 * comparer. Template descriptions name the latest registered language that matches the template,
 * or fall back to the template's spec text.
 */
using System;
using System.Linq;
using Eto.Forms;
using RhinoCodeEditor.Attributes;
using RhinoCodeEditor.Extensions;

namespace RhinoCodeEditor.Editor.Commands
{
  [CommandId("editor.newCode", Keys.N)]
  internal sealed class CodeNewCommand : WithEditorReadyNotEmbeddedCommand
  {
    public CodeNewCommand()
    {
      Title = Rhino.UI.Localization.LocalizeString("New", 445);
      Description = Rhino.UI.Localization.LocalizeString("Edit new script", 251);
    }

    public async override System.Threading.Tasks.Task ExecuteWith(RCE rce)
    {
      var items =
        RCE.EditableRegisteredLanguages.Select(l => new CodeNewOfLanguageCommand(l.Id))
        .Concat<BaseCodeOfLangInitCommand>(rce.Browser.Templates.ScriptTemplates.Select(t => new CodeNewOfTemplateCommand(t, string.Empty, GetTemplateDescription(t))))
        .Concat(rce.Browser.Templates.QueryTemplates().Select(t => new CodeNewOfTemplateCommand(t, rce.Browser.Templates.Title, GetTemplateDescription(t))))
        .OrderByDescending(i => i.LanguageSpec, new LanguageSpecComparer());

      await rce.PromptPickDynamicCommandAsync(items);
    }

    private static string GetTemplateDescription(Rhino.Runtime.Code.Template template)
    {
      // QueryLatest can return null when no registered language matches the template spec; the
      // second format string covers that case.
      var latestLang = Rhino.Runtime.Code.RhinoCode.Languages.QueryRegistered().QueryLatest(template.LanguageSpec);

      return latestLang is not null ?
        string.Format(Rhino.UI.Localization.LocalizeString("Create new {0} script from template", 631), latestLang.Id.GetNameWithMajor()) :
        string.Format(Rhino.UI.Localization.LocalizeString("Create new script from template ({0})", 632), template.LanguageSpec);
    }

    /// <summary>
    /// Used to sort languages by major version descending, but C# and Python in reverse order.
    /// </summary>
    private sealed class LanguageSpecComparer : System.Collections.Generic.IComparer<Rhino.Runtime.Code.Languages.LanguageSpec>
    {
      /// <summary>
      /// Because the caller orders descending, higher versions within a family come first, and
      /// python compares greater than another family, so python entries lead. E.g. python against
      /// csharp returns 1, and python is listed first.
      /// </summary>
      public int Compare(Rhino.Runtime.Code.Languages.LanguageSpec? x, Rhino.Runtime.Code.Languages.LanguageSpec? y)
      {
        // same family, compare by version
        if (x.Taxon.Family == y.Taxon.Family) return x.Version.CompareTo(y.Version);

        // x is python, y is not
        if (x.Taxon.Family == "python") return 1;

        // x is not python, y is
        return -1;
      }
    }
  }
}
