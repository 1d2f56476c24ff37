/*
 * Keeps commands always enabled: the constructor sets Enabled and UpdateState leaves it alone.
 */
using Rhino.Runtime.Code.Editor;

namespace RhinoCodeEditor.Editor.Commands
{
    internal abstract class WithEnabledCommand : WithEditorReadyCommand
    {
        /// <summary>
        /// No initializer, so it keeps the property's default value.
        /// </summary>
        public override StateScope StateScope { get; protected set; }

        protected WithEnabledCommand()
        {
            Enabled = true;
        }

        public override void UpdateState(RCE rce)
        {
        }
    }
}
