/*
 * Narrows the general options to IMainGeneralOptions for callers of this interface.
 */
using Rhino.Runtime.Code.Editor;
using Rhino.Runtime.Code.Editor.Aspects;

namespace RhinoCodeEditor.Aspects;
public interface IMainOptions:
  IEditorOptions,
  IOptionsAspect
{
  IMainGeneralOptions GeneralOptionsAspect { get; }
}
