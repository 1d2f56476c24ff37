/*
 * Extends the shared terminal-clear command so that clearing the terminal also clears the current
 * code item's state. Execute first pops errors from the editor's message list and resets the
 * current item's result, then hands off to the base clear.
 */
using System.Threading;
using System.Threading.Tasks;
using Rhino.Runtime.Code.Editor.Commands;
using RhinoCodeEditor.Aspects;
using Rhino.UI;
using Rhino.Runtime.Code.Editor.Aspects;

namespace RhinoCodeEditor.Commands.Main
{
    [CommandIdentity("editor.clearTerminal", CommandExposure.Public)]
    public class TerminalClearCommand<TEditor> : Rhino.Runtime.Code.Editor.Commands.TerminalClearCommand<TEditor>
      where TEditor : IMainEditor
    {
        public TerminalClearCommand()
        {
            Title = Localization.LocalizeString("Clear Terminal", 136);
            Description = Localization.LocalizeString("Clears terminal contents", 137);
        }

        public override Task Execute(CancellationToken token)
        {
            // With no current code item, only the base clear runs; errors are popped and the
            // result reset only when an item is current.
            if (m_editor.Codes.TryGetCurrent(out ICodeItem? item))
            {
                m_editor.Messages.PopErrors();
                item.ResetResult();
            }

            return base.Execute(token);
        }

        protected override string GetErrorMessage() => Localization.LocalizeString("Error Clearing Terminal", 820);
    }
}
