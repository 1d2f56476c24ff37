/*
 * Supplies the Grasshopper script editor's commands by overriding the base save, debug-continue,
 * alternate-run and editor-options commands with script-specific instances from GetInstance, and
 * drops the reveal command by returning null.
 */
using Rhino.Runtime.Code.Editor.Commands;
using RhinoCodeEditor.Aspects;

namespace RhinoCodePlatform.GH.Context
{
    public class ScriptEditorCommandsVM : MiniCommandsVM
    {
        //Save
        public override ICommand CodeSaveCommand => GetInstance<ScriptSaveCommand>();

        //Run - Debug
        public override ICommand CodeRunDebugContinueCommand => GetInstance<ScriptRunDebugContinueCommand>();

        //Run - Alternate
        public override ICommand CodeRunAlternateCommand => GetInstance<ScriptExecAltCommand>();

        //Editor Options
        public override ICommand OpenEditorOptionsCommand => GetInstance<ScriptEditorOptionsCommand>();

        //Reveal
        public override ICommand CodeRevealCommand => null;


        /// <summary>
        /// Passes the editor straight to the base command set.
        /// </summary>
        public ScriptEditorCommandsVM(IMiniEditor editor) : base(editor) { }
    }
}
