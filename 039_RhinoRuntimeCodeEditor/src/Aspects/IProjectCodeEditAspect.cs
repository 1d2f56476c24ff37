/*
 * Contract for editing existing project code: its language, an editable title, an edit flag, and
 * the resulting script.
 */
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Projects;

namespace Rhino.Runtime.Code.Editor.Aspects
{
  public interface IProjectCodeEditAspect : IProjectItemEditAspect
  {
    LanguageSpec LanguageSpec { get; }
    string CodeTitle { get; set; }
    bool CanEdit { get; }

    ProjectCode GetScript();
  }
}
