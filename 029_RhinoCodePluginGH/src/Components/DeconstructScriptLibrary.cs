/*
 * Grasshopper component that splits a script library value into its base, its language spec as
 * text, and its scripts. SolveInstance reads a ScriptLibraryType, treats its value as a
 * Grasshopper1ScriptLibrary and writes outputs by index in registration order; if no library can
 * be read it only adds an error.
 */
using System;
using System.Drawing;
using System.Linq;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;

using Rhino.Runtime.Code.Execution;

using RhinoCodePlatform.PriviZa.Languages.GH1;

using RhinoCodePluginGH.Parameters;
using RhinoCodePluginGH.Types;

namespace RhinoCodePluginGH.Components
{
  public sealed class DeconstructScriptLibrary : GH_Component
  {
    public override Guid ComponentGuid => new Guid("ae3b6678-0856-4e38-8100-3e31ceb6779b");

    protected override Bitmap Icon => AssemblyResources.GetBitmap(GetType().Assembly, "ScriptLibraryParamDeconstruct");
    public override GH_Exposure Exposure => GH_Exposure.hidden;

    public DeconstructScriptLibrary() : base(
      @"Script Library (Deconstruct)",
      "DSL",
      "Deconstruct script library",
      @"Maths",
      @"Script")
    {

    }

    protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
    {
      pManager.AddParameter(new ScriptLibraryParam());
    }
    protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
    {
      pManager.AddTextParameter("Base", "B", @"Library base", GH_ParamAccess.item);
      pManager.AddTextParameter("Language Spec", "LS", @"Library language spec", GH_ParamAccess.item);
      // The scripts output uses the same ScriptParam type as the script deconstruct component's
      // input, so its items can be wired there.
      pManager.AddParameter(new ScriptParam(), "Scripts", "S", @"Library scripts", GH_ParamAccess.list);
    }
    protected override void SolveInstance(IGH_DataAccess DA)
    {
      // IO

      var handle1 = new ScriptLibraryType();

      // Process

      if (DA.GetData(0, ref handle1))
      {
        var value = handle1.Value as Grasshopper1ScriptLibrary;

        DA.SetData(0, value.Base.ToString());

        DA.SetData(1, value.LanguageSpec.ToString());

        // The library is enumerated, each item cast to Grasshopper1Script and wrapped in a new
        // ScriptType; an empty library gives an empty list.
        DA.SetDataList(2, value.Cast<Grasshopper1Script>().Select(s => new ScriptType(s)));
      }
      else
      {
        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Failed to collect input script library");
      }
    }
  }
}
