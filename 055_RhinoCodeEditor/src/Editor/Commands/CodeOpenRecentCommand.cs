/*
 * Shows the recently opened scripts as a pick list. Each one is wrapped in a
 * CodeOpenTargetCodeCommand, so picking it opens that script.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Eto.Forms;
using RhinoCodeEditor.Attributes;
using Rhino.UI;

namespace RhinoCodeEditor.Editor.Commands;

[CommandId("editor.openRecentCode", (Keys.Shift | Keys.T), true, true)]
internal sealed class CodeOpenRecentCommand : WithEditorReadyNotEmbeddedCommand
{
    /// <summary>
    /// Workspace changes are included because the recent list decides whether this command is
    /// enabled.
    /// </summary>
    public override StateScope StateScope { get; protected set; }
    = StateScope.CurrentStateChange
    | StateScope.ActiveCodeChange
    | StateScope.WorkspaceChanged;

    public CodeOpenRecentCommand()
    {
        this.Title = Localization.LocalizeString("Open Recent", 266);
        this.Description = Localization.LocalizeString("Open recently opened script", 267);
    }

    public override async Task ExecuteWith(RhinoCodeEditor.RCE rce)
    {
        IEnumerable<CodeOpenTargetCodeCommand> commands = rce.ActiveState.GetRecentCodes()
            .Select(rc => new CodeOpenTargetCodeCommand(rc));
        await rce.PromptPickDynamicCommandAsync(commands);
    }

    public override void UpdateState(RhinoCodeEditor.RCE rce)
    {
        base.UpdateState(rce);
        // The command stays disabled while there are no recent scripts, even if the base state
        // would enable it.
        Enabled &= rce.ActiveState.HasRecentCodes;
    }
}
