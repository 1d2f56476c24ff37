// Stand-in for the older node editor's SDK: the first C# script component, kept so that documents with
// it still open; it runs nothing and asks to be upgraded (its script stays in m_script).
using System;
using Grasshopper.Kernel;

namespace Grasshopper.GUI.Script
{
  public class Component_CSNET_Script_OBSOLETE : GH_Component
  {
    public ScriptSource m_script = new ScriptSource();

    public Component_CSNET_Script_OBSOLETE() : base("C# Script", "C#", "An obsolete C#.NET scriptable component", "Maths", "Script") { }

    public override Guid ComponentGuid => new Guid("F5E3456B-DCFC-4faa-AC4E-7804CB75EE6D");
    public override bool Obsolete => true;
    public override GH_Exposure Exposure => GH_Exposure.hidden;

    protected override void RegisterInputParams(GH_InputParamManager pManager) { }
    protected override void RegisterOutputParams(GH_OutputParamManager pManager) { }

    protected override void SolveInstance(IGH_DataAccess DA) =>
      AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "This component is obsolete; upgrade it to the current C# script component.");
  }
}
