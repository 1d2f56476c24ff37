/*
 * Removes the search term from the active explorer search criteria, applying new criteria only
 * when TryWithNoSearchTerm produces them. The command stays enabled only while the current term
 * differs from the term of LibraryAspectSearchCriteria.None.
 */
using System.Threading.Tasks;

using Eto.Forms;

using Rhino.UI;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Text;

using RhinoCodeEditor.Attributes;

namespace RhinoCodeEditor.Editor.Commands
{
    [CommandId("editor.clearExplorerSearch", Keys.None, acceptEscape: true, acceptTextBox: true)]
    internal sealed class ExplorerClearSearchCommand : WithExplorerCommand
    {
        public override StateScope StateScope { get; protected set; } = StateScope.CurrentStateChange | StateScope.ExplorerSearchCriteriaChanged;

        public ExplorerClearSearchCommand()
        {
            Title = Localization.LocalizeString("Clear Explorer Search", 727);
            Description = Localization.LocalizeString("Clear search in active explorer panel", 728);
        }

        public override Task ExecuteWith(RCE rce)
        {
            // When TryWithNoSearchTerm fails, the criteria are left as they are and the command
            // finishes without error.
            if (rce.ActiveState.ActiveExplorerSearchCriteria.TryWithNoSearchTerm(out var criteria))
            {
                rce.ActiveState.SetExplorerSearchCriteria(criteria);
            }

            return Task.CompletedTask;
        }

        public override void UpdateState(RCE rce)
        {
            base.UpdateState(rce);

            // Comparing against None's term means an already cleared search disables the command.
            Enabled = Enabled && rce.ActiveState.ActiveExplorerSearchCriteria.SearchTerm != LibraryAspectSearchCriteria.None.SearchTerm;
        }
    }
}
