/*
 * Adds header texts for source and support options and a search paths label to the options group
 * and language options aspects.
 */
using Eto.Forms;
using Rhino.Runtime.Code.Editor;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Languages;
using RhinoCodeEditor.UI;

namespace RhinoCodeEditor.Aspects
{
  public interface IEditorLanguageOptions
    : IOptionsGroupAspect, ILanguageOptionsAspect
  {
    string SourceOptionsHeader { get; }
    string SupportOptionsHeader { get; }
    string SearchPathsLabelText { get; }
  }
}
