/*
 * Clears the editor's current notification. It is enabled only when the base rules allow it and a
 * notification exists, and it refreshes when the active notification changes.
 */
using System.Threading.Tasks;
 

using Rhino;
using Rhino.UI;

using RhinoCodeEditor.Attributes;


namespace RhinoCodeEditor.Editor.Commands {
    [CommandId("editor.dismissNotification")]
    sealed class DismissNotificationCommand : WithInitCommand {
        public DismissNotificationCommand() {
            Title = Localization.LocalizeString("Dismiss Notification", 198);
            Description = Localization.LocalizeString("Clear active notification", 199);
        }


        public override StateScope StateScope { get; protected set; } = StateScope.CurrentStateChange | StateScope.ActiveNotificationChange;


        public override Task ExecuteWith(RCE rce) {
            rce.ActiveState.DismissNotification();

            return Task.CompletedTask;
        }

        public override void UpdateState(RCE rce) {
            base.UpdateState(rce);

            // Base enablement comes first, so this check can only narrow it.
            Enabled = Enabled && rce.ActiveState.HasNotification;
        }
    }
}
