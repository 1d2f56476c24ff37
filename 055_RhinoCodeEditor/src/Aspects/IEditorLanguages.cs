/*
 * Extends the languages aspect with a method that turns a LanguageLoadProgressReport into a
 * message string.
 */
using Rhino.Runtime.Code.Editor;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Languages;

namespace RhinoCodeEditor.Aspects
{
  public interface IEditorLanguages
    : ILanguagesAspect
  {
    string GetLoadReportMessage(LanguageLoadProgressReport report);
  }
}
