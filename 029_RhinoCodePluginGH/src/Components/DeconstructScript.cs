/*
 * Grasshopper component that takes one script value and splits it into thirteen outputs: identity
 * and text fields, the visible inputs and outputs, three marshalling flags and whether code is
 * cached. SolveInstance reads the input into a ScriptType, treats its value as a
 * Grasshopper1Script and writes each field by output index, so the order in RegisterOutputParams
 * and the indices in SolveInstance must stay in step. When no script can be read, only an error
 * message is added and no outputs are set.
 */
using System;
using System.Drawing;
using System.Linq;

using Grasshopper.Kernel;

using Rhino.Runtime.Code.Execution;

using RhinoCodePlatform.GH;

using RhinoCodePluginGH.Parameters;
using RhinoCodePluginGH.Types;

using RhinoCodePlatform.PriviZa.Languages.GH1;

namespace RhinoCodePluginGH.Components
{
  public sealed class DeconstructScript : GH_Component
  {
    /// <summary>
    /// Fixed id identifies this component type in saved Grasshopper documents, so changing it stops
    /// existing definitions from finding it.
    /// </summary>
    public override Guid ComponentGuid => new Guid("6a69a1bf-e2f6-4022-a407-08e93ac601ea");

    protected override Bitmap Icon => AssemblyResources.GetBitmap(GetType().Assembly, @"ScriptParamDeconstruct");
    /// <summary>
    /// Hidden exposure keeps the component off the toolbar panels.
    /// </summary>
    public override GH_Exposure Exposure => GH_Exposure.hidden;

    public DeconstructScript() : base(
      @"Script Source (Deconstruct)",
      @"DS",
      @"Deconstruct script source",
      @"Maths",
      @"Script")
    {

    }

    protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
    {
      pManager.AddParameter(new Parameters.ScriptParam());
    }
    protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
    {
      // Outputs 0 to 6 are single text items, filled by SetData with the same indices in
      // SolveInstance.
      pManager.AddTextParameter("Id", "ID", "Script Id", GH_ParamAccess.item);
      pManager.AddTextParameter("Language Spec", "LS", "Script language specification", GH_ParamAccess.item);
      pManager.AddTextParameter("Title", "T", "Script title", GH_ParamAccess.item);
      pManager.AddTextParameter("Text", "X", "Script text", GH_ParamAccess.item);
      pManager.AddTextParameter("Signature", "S", "Script text signature", GH_ParamAccess.item);
      pManager.AddTextParameter("Uri", "U", "Script storage uri", GH_ParamAccess.item);
      pManager.AddTextParameter("EnvironId", "E", "Script environ id", GH_ParamAccess.item);

      // Indices 7 and 8 are lists, each item a ScriptParameterType wrapping one script parameter.
      pManager.AddParameter(new ScriptParameterParam(), "Inputs", "IN", "Script inputs", GH_ParamAccess.list);
      pManager.AddParameter(new ScriptParameterParam(), "Outputs", "OUT", "Script outputs", GH_ParamAccess.list);

      pManager.AddBooleanParameter(@"Marshall Inputs", "M_IN", @"Marshalls inputs from dotnet types into language-native types", GH_ParamAccess.item);
      pManager.AddBooleanParameter(@"Marshall Outputs", "M_OUT", @"Marshalls outputs from language-native types into dotnet types", GH_ParamAccess.item);
      pManager.AddBooleanParameter(@"Marshall Guids", "M_ID", @"Marshalls Rhino elements to and from guids for RhinoScript interoperability", GH_ParamAccess.item);

      pManager.AddBooleanParameter(@"IsCached", "IC", @"Script is compiled and cached", GH_ParamAccess.item);
    }
    protected override void SolveInstance(IGH_DataAccess DA)
    {
      // IO

      var script = new ScriptType();

      // Process

      if (DA.GetData(0, ref script))
      {
        var value = script.Value as Grasshopper1Script;

        DA.SetData(0, value.Id);

        DA.SetData(1, value.LanguageSpec.ToString());

        DA.SetData(2, value.Title);

        DA.SetData(3, value.Text);

        DA.SetData(4, value.Signature);

        DA.SetData(5, value.Uri);

        // The environment id comes from a text-based exec specifier applied to the script; an
        // empty string is sent when it yields none.
        var envId = new ExecSpecifierByText().Specify(value).GetEnvironIdOrDefault(string.Empty);

        DA.SetData(6, envId);

        // Hidden parameters are skipped, so a script with 3 inputs of which 1 is hidden yields a
        // list of 2.
        DA.SetDataList(7, value.Inputs.Where(p => !p.IsHidden).Select(p => new ScriptParameterType(p)));

        DA.SetDataList(8, value.Outputs.Where(p => !p.IsHidden).Select(p => new ScriptParameterType(p)));

        DA.SetData(9, (value as Grasshopper1Script).MarshInputs);

        DA.SetData(10, (value as Grasshopper1Script).MarshOutputs);

        DA.SetData(11, (value as Grasshopper1Script).MarshGuids);

        // HasCode feeds the IsCached output.
        DA.SetData(12, value.HasCode);
      }
      else
      {
        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Failed to collect input script");
      }
    }
  }
}
