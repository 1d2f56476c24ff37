/*
 * Shows an editor library card's title and description as read-only, unwrapped text in a console
 * tray. Callers can check CanShowCard before calling ShowCard, which adds the library name to the
 * title. ClearView only restores the default title and leaves the last text in place.
 */
using Eto.Drawing;
using Eto.Forms;
using Rhino.Runtime.Code.Editing;
using RhinoCodeEditor.Controls;
using RhinoCodeEditor.Editor.Controls;
using Rhino.UI;
using RhinoCodeEditor.UI;

namespace RhinoCodeEditor.Editor.Panels.Consoles
{
    internal sealed class HelpCardTray : BaseConsoleTray
    {
        private readonly PureTextArea _description = new PureTextArea { ReadOnly = true, Wrap = false };
        private static readonly string s_defaultHeader = Localization.LocalizeString("Help", 621);
        public override ConsoleTray TrayType { get; } = ConsoleTray.HelpCard;

        public HelpCardTray(ICommands cmds, CodeEditorLaunchOptions options) : base(s_defaultHeader, options)
        {
            m_container.Content = new TableLayout
            {
                Padding = new Padding(Theme.LayoutSpacing, Theme.LayoutSpacing),
                Rows = { _description },
            };
        }

        /// <summary>
        /// Rejects cards whose description is null, empty or whitespace, so callers can skip cards
        /// that would show only a title.
        /// </summary>
        public bool CanShowCard(EditorLibraryCard card) => !string.IsNullOrWhiteSpace(card.Description);

        public void ShowCard(EditorLibrary library, EditorLibraryCard card)
        {
            Title = $"{s_defaultHeader} ({library.Name})";
            _description.Text = card.Title + "\n" + card.Description;
        }

        public override void ClearView() => Title = s_defaultHeader;
    }
}
