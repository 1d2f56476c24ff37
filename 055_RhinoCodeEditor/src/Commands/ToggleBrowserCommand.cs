/*
 * Toggles the editor's browser side panel. Switch writes the requested mode to the editor's
 * ShowBrowser. Bind registers OnModelChanged for that same property, so Mode follows the editor's
 * value however that value changes.
 */
using System.Threading;
using System.Threading.Tasks;

using Eto.Forms;

using Rhino.Runtime.Code.Editor;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.UI;

using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.UI;
using IEditor = RhinoCodeEditor.Aspects.IEditor;

namespace RhinoCodeEditor.Commands
{
    [CommandIdentity("editor.toggleBrowser", CommandExposure.Public)]
    public class ToggleBrowserCommand<TEditor> : EditorToggleCommand<TEditor> where TEditor : IEditor
    {
        public Keys Shortcut { get; }
        public ToggleBrowserCommand() : base(true)
        {
            Shortcut = UI.Extensions.Modifier | Eto.Forms.Keys.B;

            Title = Localization.LocalizeString("Toggle Browser", 120);
            Description = Localization.LocalizeString("Toggle browser side panel", 121);
            Keys = new ShortKeys(Shortcut, false);
            // Nothing in this class clears CanExecute once the constructor sets it.
            CanExecute = true;
        }

        public override void Bind(TEditor editor)
        {
            base.Bind(editor);
            Bind(OnModelChanged, editor, "ShowBrowser");
        }

        /// <summary>
        /// The token is not consulted: the change is applied at once and a completed task is
        /// returned.
        /// </summary>
        public override Task Switch(bool mode, CancellationToken token)
        {
            m_editor.ShowBrowser = mode;
            return Task.CompletedTask;
        }

        protected virtual void OnModelChanged()
        {
            Mode = m_editor.ShowBrowser;
        }

        protected override string GetErrorMessage() => Localization.LocalizeString("Error Toggling Browser", 680);
    }
}
