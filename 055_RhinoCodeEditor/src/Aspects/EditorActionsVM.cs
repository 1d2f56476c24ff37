/*
 * Gives the editor's undo and redo actions localized error messages by building a nested stack
 * that asks this aspect for its message text.
 */
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.UI;

namespace RhinoCodeEditor.Aspects
{
  public class EditorActionsVM : ActionsAspect, IEditorActions
  {
    public class CodeActionStack : Rhino.Runtime.Code.Editor.Aspects.CodeActionStack
    {
      protected readonly EditorActionsVM m_actions;
      /// <summary>
      /// Keeps the owning aspect so both error-message overrides below defer to it and the wording
      /// lives only on the aspect.
      /// </summary>
      public CodeActionStack(EditorActionsVM actions, Code code) : base(code) => m_actions = actions;
      protected override string GetUndoErrorMessage() => m_actions.GetUndoErrorMessage();
      protected override string GetRedoErrorMessage() => m_actions.GetRedoErrorMessage();
    }

    protected override Rhino.Runtime.Code.Editor.Aspects.CodeActionStack CreateStack(Code code)
      => new CodeActionStack(this, code);

    protected override string GetUndoErrorMessage() => Localization.LocalizeString("Error Undoing", 65);
    protected override string GetRedoErrorMessage() => Localization.LocalizeString("Error Redoing", 91);
  }
}
