/*
 * Toggles the help card tray. It is enabled only when the help browser has a selected card that
 * the help card tray can show, and it refreshes on browser selection changes so the button follows
 * the selection.
 */
using Rhino;
using Rhino.UI;

using RhinoCodeEditor.Attributes;
using RhinoCodeEditor.Editor.Panels;


namespace RhinoCodeEditor.Editor.Commands {
    [CommandId("editor.toggleHelpCardTray")]
    sealed class ToggleHelpCardTrayCommand : ConsoleTrayToggleCommand {
        public ToggleHelpCardTrayCommand() : base(ConsoleTray.HelpCard) {
            Title = Localization.LocalizeString("Toggle Help Tray", 529);
            Description = Localization.LocalizeString("Toggle help tray that shows info on selected help item", 600);
        }

        public override StateScope StateScope { get; protected set; } = StateScope.CurrentStateChange | StateScope.BrowserSelectionChanged | StateScope.ActiveConsoleChanged | StateScope.PreviewChanged;


        public override void UpdateState(RCE rce) {
            base.UpdateState(rce);

            // A selection that is not an EditorLibraryCard disables the command.
            Enabled = Enabled && rce.Browser.Help.GetSelectedCard() is Rhino.Runtime.Code.Editing.EditorLibraryCard card && rce.Console.HelpCard.CanShowCard(card);
        }
    }
}
