/*
 * Abstract Grasshopper component base that stores script code and command arguments handed in
 * through IScriptCommandProxy and IScriptCommand, and reports them back through the same
 * interfaces.
 */
using Rhino.Commands;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Text;
using Rhino.UI;

using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;

using RhinoCodePlatform.GH;
using RhinoCodePlatform.GH.Context;

namespace RhinoCodePluginGH.Components
{
  public abstract class ScriptCommandProxyComponent : GH_Component, IScriptCommandProxy, IScriptCommand
  {
    /// <summary>
    /// Becomes true on the first SetArguments call and is never reset here.
    /// </summary>
    protected bool m_hasArguments = false;

    protected Code m_code = null;
    protected Command m_command = null;
    protected Rhino.RhinoDoc m_doc = null;
    protected RunMode m_runMode = RunMode.Interactive;

    Code IScriptCommandProxy.Code => m_code;

    Command IScriptCommand.Command => m_command;
    /// <summary>
    /// Falls back to the Rhino document of the owning Grasshopper document when none was set; null
    /// if neither exists.
    /// </summary>
    Rhino.RhinoDoc IScriptCommand.Document => m_doc ?? OnPingDocument()?.RhinoDocument;
    RunMode IScriptCommand.Mode => m_runMode;
    /// <summary>
    /// LanguageSpec.Any is reported while no code has been set.
    /// </summary>
    LanguageSpec IScriptCommand.LanguageSpec => m_code?.Language.Id ?? LanguageSpec.Any;

    public ScriptCommandProxyComponent(string name, string nickname, string description, string category, string subCategory) : base(
      name, nickname, description, category, subCategory)
    {

    }

    void IScriptCommandProxy.SetCode(Code code)
    {
      m_code = code;
    }
    void IScriptCommand.SetArguments(Command command, Rhino.RhinoDoc doc, RunMode mode)
    {
      m_hasArguments = true;

      m_command = command;
      m_doc = doc;
      m_runMode = mode;
    }
  }
}
