/*
 * Sets the base rule for commands usable at any time after initialization: they are disabled only
 * while the editor is Initializing.
 */
using Rhino.Runtime.Code.Editor;

namespace RhinoCodeEditor.Editor.Commands
{
    internal abstract class WithInitCommand : BaseCommand
    {
        /// <summary>
        /// Subscribes to any option change, though UpdateOptions does nothing here.
        /// </summary>
        public override OptionsScope OptionsScope { get; protected set; }
            = OptionsScope.Any;

        public override StateScope StateScope { get; protected set; }
            = StateScope.CurrentStateChange;

        public override void UpdateOptions(RCE rce)
        {
        }

        public override void UpdateState(RCE rce)
        {
            if (rce.ActiveState.CurrentState == EditorState.Initializing)
                Enabled = false;
            else
                Enabled = true;
        }
    }
}
