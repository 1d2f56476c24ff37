/*
 * Options model for the Grasshopper editor, built around a fresh ScriptEditorGeneralOptions
 * instance.
 */
using RhinoCodeEditor.Aspects;

namespace RhinoCodePlatform.GH.Context
{
    public class ScriptEditorOptionsVM : MiniOptionsVM<ScriptEditorGeneralOptions>
    {
        public ScriptEditorOptionsVM() : base("gh", "shared", new ScriptEditorGeneralOptions()) { }
    }
}
