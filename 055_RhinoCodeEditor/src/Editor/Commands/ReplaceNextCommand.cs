/*
 * Replaces a single match of the active search criteria in the current script and records an undo
 * action for it. If a match is selected in the browser's search tray, the replacement targets that
 * match's position; otherwise the first match found by the criteria is replaced. The action stores
 * the text from before the replacement for undo. For redo it stores the replaced match and the
 * criteria, and ReplaceFirst is applied again at the stored match position.
 */
using System.Threading.Tasks;

using RhinoCodeEditor.Attributes;

using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Text;
using Rhino.UI;

namespace RhinoCodeEditor.Editor.Commands;

[CommandId("editor.replaceNext", prefixTitle: true)]
sealed class ReplaceNextCommand : WithCodeCommand
{
    private static readonly string s_name = Localization.LocalizeString("Replace Next", 656);

    private sealed class Action : CodeCommandAction<Rhino.Runtime.Code.Editor.Commands.ICommand>
    {
        private readonly RCE _rce;
        private readonly string _undoText;
        /// <summary>
        /// Position of the match replaced on execute. Redo replaces at this position instead of
        /// searching for the first match again.
        /// </summary>
        private readonly TextSearchMatch _redoMatch;
        private readonly TextSearchReplaceCriteria _redoCriteria;

        public Action(
            RCE rce,
            ICode code,
            string before,
            TextSearchMatch match,
            TextSearchReplaceCriteria criteria
        ) : base(null, s_name, CodeActionScope.Code, code.Id)
        {
            _rce = rce;
            _undoText = before;
            _redoMatch = match;
            _redoCriteria = criteria;
        }

        public override Task Redo()
        {
            if (_rce.GetModel().Codes.TryFind(CodeId, out var code))
            {
                _ = code.Text.ReplaceFirst(_redoMatch.Position, _redoCriteria);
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

    public ReplaceNextCommand()
    {
        Title = Localization.LocalizeString("Replace Next", 509);
        Description = Localization.LocalizeString("Replace next occurrence of matched terms with given text", 355);
    }

    public override Task ExecuteWith(RCE rce)
    {
        var code = rce.GetModel().Codes.Current!.Code;
        var criteria = rce.ActiveState.ActiveSearchCriteria;
        var replaced = false;
        TextSearchMatch match;
        // The whole text is captured before the replacement so that Undo can restore it with Set.
        var undo = (string)code.Text;

        // When a tray match is selected, its position decides which occurrence is replaced, so the
        // replacement follows the tray's selection.
        if (rce.Browser.Search.SelectedItem is { } selected)
        {
            replaced = code.Text.ReplaceFirst(selected.Match.Position, criteria, out match);
        }
        else replaced = code.Text.ReplaceFirst(criteria, out match);

        // When nothing was replaced, no action is pushed and the undo stack stays unchanged.
        if (replaced)
        {
            rce.GetModel().Actions.Push(
                new Action(rce, code, undo, match, criteria)
            );
        }

        return Task.CompletedTask;
    }
}
