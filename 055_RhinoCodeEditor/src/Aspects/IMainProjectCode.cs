/*
 * Extends the project-code aspect with a tip card, label and button texts, and a settable flag for
 * showing tip dots.
 */
using Rhino.Runtime.Code.Editor.Aspects;

namespace RhinoCodeEditor.Aspects;
public interface IMainProjectCode:
  IProjectCodeAspect
{
  IEditorTipCard TipCard { get; }
  string LanguageLabelText { get; }
  string NameLabelText { get; }
  string SubmitButtonText { get; }
  string CancelButtonText { get; }

  string ShowTipDotsButtonTip { get; }
  bool ShowTipDots { get; set; }
}
