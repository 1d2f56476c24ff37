/*
 * Ties the base code-items view-model to one script object: BeginLock and EndLock relay to the
 * base execute-begin and execute-end hooks, and an item becoming stored calls Modify on that
 * object.
 */
using RhinoCodeEditor.Aspects;

using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Execution;

namespace RhinoCodePlatform.GH.Context
{
  /// <summary>
  /// Code items view-model for interaction component context
  /// </summary>
  public class GHCodesVM : MiniCodesVM
  {
    protected readonly IScriptObject m_scriptObj;

    public GHCodesVM(IScriptObject so, LaunchConfigs configs) : base(configs) 
    {
      m_scriptObj = so;
    }

    public void BeginLock(BuildKind buildKind, RhinoCodeEditor.Aspects.CodeItem item) 
    {
      OnExecuteBegin(buildKind, item);
    }

    public void EndLock(BuildKind buildKind, RhinoCodeEditor.Aspects.CodeItem item) 
    {
      OnExecuteEnd(buildKind, item);
    }

    protected override void OnItemStoredStatusChanged(RhinoCodeEditor.Aspects.CodeItem item) 
    {
      base.OnItemStoredStatusChanged(item);
      // An item turning unstored does not call Modify.
      if (item.IsStored) 
      {
        m_scriptObj.Modify();
      }
    }
  }
}
