/*
 * Grasshopper component that splits one script parameter into its name, pretty name, description,
 * access, kind and value type name. SolveInstance reads a ScriptParameterType and writes each
 * field by output index in registration order, adding only an error when no parameter can be read.
 */
using System;
using System.Drawing;

using Grasshopper.Kernel;

using RhinoCodePluginGH.Parameters;
using RhinoCodePluginGH.Types;
using RhinoCodePlatform.PriviZa.Languages.GH1;

namespace RhinoCodePluginGH.Components
{
  public sealed class DeconstructScriptParam : GH_Component
  {
    public override Guid ComponentGuid => new Guid("eb972c86-8957-4d27-acf5-063710e88b7e");

    protected override Bitmap Icon => AssemblyResources.GetBitmap(GetType().Assembly, @"ScriptParamDeconstruct");
    public override GH_Exposure Exposure => GH_Exposure.hidden;

    public DeconstructScriptParam() : base(
      @"Script Parameter (Deconstruct)",
      @"DSP",
      @"Deconstruct script parameter",
      @"Maths",
      @"Script")
    {

    }

    protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
    {
      pManager.AddParameter(new ScriptParameterParam());
    }
    protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
    {
      pManager.AddTextParameter("Name", "N", @"Parameter name", GH_ParamAccess.item);
      pManager.AddTextParameter("Pretty Name", "PN", @"Parameter pretty name (human-readable)", GH_ParamAccess.item);
      pManager.AddTextParameter("Description", "D", @"Parameter description", GH_ParamAccess.item);
      // Access and Kind are integer outputs; SolveInstance passes the parameter's Access and Kind
      // values straight to them.
      pManager.AddIntegerParameter("Access", "A", @"Parameter access", GH_ParamAccess.item);
      pManager.AddIntegerParameter("Kind", "K", @"Parameter kind", GH_ParamAccess.item);
      pManager.AddTextParameter("Type", "T", @"Parameter data type", GH_ParamAccess.item);
    }
    protected override void SolveInstance(IGH_DataAccess DA)
    {
      // IO

      var parameter = new ScriptParameterType();

      // Process

      if (DA.GetData(0, ref parameter))
      {
        // The wrapped script parameter whose fields fill outputs 0 to 5.
        var value = parameter.Value;

        DA.SetData(0, value.Name);

        DA.SetData(1, value.PrettyName);

        DA.SetData(2, value.Description);

        DA.SetData(3, value.Access);

        DA.SetData(4, value.Kind);

        // The data type is written as its namespace-qualified full name, not the short type name.
        DA.SetData(5, value.ValueType.FullName);
      }
      else
      {
        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Failed to collect input script parameter");
      }
    }
  }
}
