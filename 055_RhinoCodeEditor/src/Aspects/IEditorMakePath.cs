/*
 * Extends the site make aspect with a tip-dot setting, name label and button texts, and a tip
 * card.
 */
using Rhino.Runtime.Code.Editor;
using Rhino.Runtime.Code.Editor.Aspects;

namespace RhinoCodeEditor.Aspects
{
  public interface IEditorMakePath
    : ISiteMakeAspect
  {
    bool ShowPanelTipDots { get; set; }
    string NameLabelText { get; }
    string ButtonText { get; }
    IEditorTipCard TipCard { get; }
  }
}
