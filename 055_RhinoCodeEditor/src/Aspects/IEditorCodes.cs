/*
 * Extends the code edit aspect with the selected tab's text and a readable and writable editor UI
 * theme.
 */
using Eto.Forms;
using Rhino.Runtime.Code.Editor;
using Rhino.Runtime.Code.Editor.Aspects;
using RhinoCodeEditor.UI;

namespace RhinoCodeEditor.Aspects
{
  public interface IEditorCodes
    : ICodesEditAspect
  {
    string TabSelectedText { get; }

    RhinoCodeEditor.UI.Theme Theme { get; set; }

  }
}
