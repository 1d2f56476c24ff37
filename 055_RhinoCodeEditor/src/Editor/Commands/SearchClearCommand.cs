/*
 * Clears the search term while keeping the other search options, as an undoable step. Execute
 * derives from the active criteria a version with no search or replace text, applies it, and
 * pushes an action that holds the previous criteria. Undo reapplies that saved criteria, while
 * redo sets SearchTrayCriteria.None rather than the derived criteria. UpdateState disables the
 * command when the search term already equals the term of None.
 */
using System.Threading.Tasks;
using RhinoCodeEditor.Attributes;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.UI;
using Rhino.Runtime.Code.Text;

namespace RhinoCodeEditor.Editor.Commands;

[CommandId("editor.clearSearch", prefixTitle: true)]
sealed class SearchClearCommand : WithInitCommand
{
    private static readonly string s_name = Localization.LocalizeString("Clear Search", 100);

    public override StateScope StateScope { get; protected set; } =
        Editor.StateScope.CurrentStateChange
        | Editor.StateScope.SearchCriteriaChanged;

    private sealed class Action : CommandAction
    {
        private readonly RCE _rce;
        private readonly SearchTrayCriteria _criteria;

        public Action(
            RCE rce,
            SearchTrayCriteria criteria
        ) : base(s_name)
        {
            _rce = rce;
            _criteria = criteria;
        }

        public override Task Redo()
        {
            _rce.ActiveState.SetSearchCriteria(SearchTrayCriteria.None);
            return Task.CompletedTask;
        }

        public override Task Undo()
        {
            _rce.ActiveState.SetSearchCriteria(_criteria);
            return Task.CompletedTask;
        }
    }

    public SearchClearCommand()
    {
        Title = s_name;
        Description = Localization.LocalizeString("Clear search results", 101);
    }

    public override Task ExecuteWith(RCE rce)
    {
        var criteria = rce.ActiveState.ActiveSearchCriteria;
        // If the derivation fails, no criteria are applied and no undo entry is recorded.
        if (criteria.TryWithNoSearchReplace(out SearchTrayCriteria noSearchReplace))
        {
            rce.ActiveState.SetSearchCriteria(noSearchReplace);
            rce.GetModel().Actions.Push(new Action(rce, criteria));
        }

        return Task.CompletedTask;
    }

    public override void UpdateState(RCE rce)
    {
        base.UpdateState(rce);
        // The base enablement still applies, and the command additionally needs a search term that
        // differs from the term of SearchTrayCriteria.None.
        Enabled = Enabled
            && rce.ActiveState.ActiveSearchCriteria.SearchTerm
            != SearchTrayCriteria.None.SearchTerm;
    }
}
