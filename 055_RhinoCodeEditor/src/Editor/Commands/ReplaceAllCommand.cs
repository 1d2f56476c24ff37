/*
 * Replaces every match of the active search criteria, either in the current script only or in
 * every script of the model, and records one undoable action for each script whose text actually
 * changed. Each action keeps the full text from before the replacement together with the criteria.
 * Undo restores that snapshot, and redo reruns the same replacement on the script found by its id.
 * All replacements run inside one batch change of the active state.
 */
using System.Threading.Tasks;

using RhinoCodeEditor.Attributes;
using RhinoCodeEditor.UI;

using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Text;
using Rhino.UI;

namespace RhinoCodeEditor.Editor.Commands;

[CommandId("editor.replaceAll", prefixTitle: true)]
sealed class ReplaceAllCommand : WithCodeCommand
{
    private static readonly string s_name = Localization.LocalizeString("Replace All", 655);

    /// <summary>
    /// Undo/redo entry for one script. The script is looked up by id each time the action is
    /// replayed, and if it can no longer be found, undo and redo do nothing.
    /// </summary>
    private sealed class Action : CodeCommandAction<Rhino.Runtime.Code.Editor.Commands.ICommand>
    {
        private readonly RCE _rce;
        private readonly string _undoText;
        private readonly TextSearchReplaceCriteria _redoCriteria;

        public Action(
            RCE rce, ICode code, string before, TextSearchReplaceCriteria criteria
        ) : base(null, s_name, CodeActionScope.Code, code.Id)
        {
            _rce = rce;
            _undoText = before;
            _redoCriteria = criteria;
        }

        public override Task Redo()
        {
            if (_rce.GetModel().Codes.TryFind(CodeId, out var code))
            {
                _ = code.Text.ReplaceAny(_redoCriteria, out IEnumerable<TextSearchMatch>? _);
            }
            return Task.CompletedTask;
        }

        public override Task Undo()
        {
            if (_rce.GetModel().Codes.TryFind(CodeId, out var code))
            {
                code.Text.Set(_undoText);
            }
            return Task.CompletedTask;
        }
    }

    public ReplaceAllCommand()
    {
        Title = Localization.LocalizeString("Replace All", 166);
        Description = Localization.LocalizeString("Replace all matched terms with given text", 167);
    }

    public override Task ExecuteWith(RCE rce)
    {
        IEnumerable<Rhino.Runtime.Code.Code> codes = null!;

        // With IsActiveScriptOnly set, only the current script is processed. The null-forgiving
        // operator means this path expects a current script to exist.
        if (rce.ActiveState.ActiveSearchCriteria.IsActiveScriptOnly)
        {
            codes = Enumerable.Repeat(
                rce.GetModel().Codes.Current!.Code, 1
            );
        }
        else
        {
            codes = rce.GetModel().Codes
                .Select(sc => sc.Code);
        }

        var criteria = rce.ActiveState.ActiveSearchCriteria;

        // The batch is disposed when the method returns, so every replacement in the loop is
        // grouped into a single state change.
        using var _ = rce.ActiveState.BatchChange();

        foreach (var code in codes)
        {
            // The snapshot is taken before ReplaceAny changes the text, so undo can put back the
            // exact prior content.
            var undo = (string)code.Text;

            // An action is pushed only when ReplaceAny reports a change, so scripts without
            // matches add no undo entries.
            if (code.Text.ReplaceAny(criteria, out IEnumerable<TextSearchMatch>? _))
            {
                rce.GetModel().Actions.Push(
                    new Action(rce, code, undo, criteria)
                );
            }
        }

        return Task.CompletedTask;
    }
}
