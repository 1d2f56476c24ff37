/*
 * Extends the languages aspect with a settable upside-down flag.
 */
using Rhino.Runtime.Code.Editor;
using Rhino.Runtime.Code.Editor.Aspects;

namespace RhinoCodeEditor.Aspects;
public interface IMainLanguages :
  IEditorLanguages,
  ILanguagesAspect
{
  bool IsUpsideDown { get; set; }
}
