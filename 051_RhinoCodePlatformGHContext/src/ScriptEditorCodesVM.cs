/*
 * Connects the editor's code items to one script object, exposing the base execution begin and end
 * hooks as public lock calls and marking the script object modified when an item's stored status
 * changes.
 */
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Execution;
using RhinoCodeEditor.Aspects;

namespace RhinoCodePlatform.GH.Context
{
    public class ScriptEditorCodesVM : MiniCodesVM
    {
        protected readonly IScriptObject m_scriptObj;

        public ScriptEditorCodesVM(IScriptObject so, LaunchConfigs configs) : base(configs)
        {
            m_scriptObj = so;
        }

        public void BeginLock(BuildKind buildKind, CodeItem item) => OnExecuteBegin(buildKind, item);

        public void EndLock(BuildKind buildKind, CodeItem item) => OnExecuteEnd(buildKind, item);

        protected override void OnItemStoredStatusChanged(CodeItem item)
        {
            base.OnItemStoredStatusChanged(item);

            // Statuses ordered below AppliedToDoc mark the script object modified; AppliedToDoc
            // and any later status leave it untouched.
            if (item.StoredStatus < StoredStatus.AppliedToDoc)
                m_scriptObj.Modify();
        }
    }
}
