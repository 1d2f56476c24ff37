/*
 * Narrows editor options to expose the mini editor's general options.
 */
using Rhino.Runtime.Code.Editor.Aspects;
using IAspect = Rhino.Runtime.Code.Editor.Aspects.IAspect;

namespace RhinoCodeEditor.Aspects;

public interface IMiniOptions : IEditorOptions
{
  IMiniGeneralOptions GeneralOptionsAspect { get; }
}
