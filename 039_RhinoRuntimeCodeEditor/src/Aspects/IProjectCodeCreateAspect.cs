/*
 * Contract for creating project code: language, an editable title, a creation flag, and the
 * resulting script.
 */
using Rhino.Runtime.Code.Languages;

namespace Rhino.Runtime.Code.Editor.Aspects
{
  public interface IProjectCodeCreateAspect : IProjectItemEditAspect
  {
    LanguageSpec LanguageSpec { get; }
    string CodeTitle { get; set; }
    bool CanCreate { get; }
    Projects.ProjectCode GetScript();
  }
}
