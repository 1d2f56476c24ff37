using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.UI;

using ICommand = Rhino.Runtime.Code.Editor.Commands.ICommand;

namespace RhinoCodeEditor.Aspects
{
  public partial class NewPromptVM<TEditor>
  {
    /// <summary>
    /// Group of the commands that each create a new empty script of one language; the commands are
    /// made once by the prompt (already placing the script after the current one or not) and
    /// filtered by the search term on each visit.
    /// </summary>
    protected class NewOfLanguageGroup : GroupOfArray
    {
      public NewOfLanguageGroup(TEditor editor, NewPromptVM<TEditor> groupsAspect, ICommand[] commands, bool afterCurrent)
        : base(editor, groupsAspect, commands, Localization.LocalizeString("New", 445))
      {
      }
    }
  }
}
