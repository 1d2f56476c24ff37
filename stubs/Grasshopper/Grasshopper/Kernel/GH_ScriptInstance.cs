// Stand-in for the older node editor's SDK: the base of the class a script component compiles from its
// script. The component makes one instance per compiled script and calls it once per solution step.
using System.Collections.Generic;

namespace Grasshopper.Kernel
{
  public abstract class GH_ScriptInstance
  {
    /// <summary>
    /// Runs the script for one solution step: inputs holds one value (or list of values) per input
    /// parameter, cast by its type hint; the script sets its outputs through DA.
    /// </summary>
    public abstract void InvokeRunScript(IGH_Component owner, object rhinoDocument, int iteration, List<object> inputs, IGH_DataAccess DA);

    /// <summary>Called once before the solution's steps.</summary>
    public virtual void BeforeRunScript() { }

    /// <summary>Called once after the solution's steps.</summary>
    public virtual void AfterRunScript() { }
  }
}
