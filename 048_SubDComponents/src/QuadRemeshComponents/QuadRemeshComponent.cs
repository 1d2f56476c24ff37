/*
 * Quad-remeshes one mesh or brep-convertible geometry item, optionally guided by curves, using a
 * QuadRemeshParameters settings item. In its pre-solve pass the component reads the inputs and
 * queues Compute on a task, and the later pass collects the mesh through GetSolveResults. When no
 * stored result is available, the later pass reads the inputs itself and calls Compute directly.
 * AsMeshable turns each supported goo into the Mesh or Brep that Compute dispatches on.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using XformComponents.Properties;

// ReSharper disable once CheckNamespace
namespace QuadRemeshComponents
{
  public sealed class QuadRemeshComponent : GH_TaskCapableComponent<Mesh>
  {
    public QuadRemeshComponent()
      : base(
        "Quad Remesh",
        "QRMesh",
        "Perform quad-remeshing on a shape.",
        "Mesh",
        "Triangulation"
      )
    { }

    public override Guid ComponentGuid =>
      new Guid("{1A17D3F0-C8F8-4EE9-8DAB-EA1C29DB6A49}");
    public override GH_Exposure Exposure => GH_Exposure.septenary | GH_Exposure.obscure;

    protected override Bitmap Icon => Resources.QuadRemeshComponent_24x24;

    protected override void RegisterInputParams(GH_InputParamManager pManager)
    {
      pManager.AddGeometryParameter(
        "Geometry",
        "G",
        "Geometry to operate on",
        GH_ParamAccess.item);
      pManager.AddCurveParameter(
        "Guides",
        "C",
        "Guide curves",
        GH_ParamAccess.list);
      pManager.AddParameter(
        new QuadRemeshSettingsParameter(),
        "Settings",
        "S",
        "Remeshing settings",
        GH_ParamAccess.item);

      // Guides are optional; an empty list reaches Compute as an empty curve sequence.
      pManager[1].Optional = true;

      // Default settings are placed in the settings input's persistent data, so the component can
      // run without a settings component; mode 2 is the value the settings component labels
      // Strict.
      var def = new QuadRemeshParameters { PreserveMeshArrayEdgesMode = 2 };

      if (pManager[2] is QuadRemeshSettingsParameter p3)
        p3.SetPersistentData(new QuadRemeshSettingsGoo(def));
    }

    protected override void RegisterOutputParams(GH_OutputParamManager pManager)
    {
      pManager.AddMeshParameter(
        "Mesh",
        "M",
        "Resulting mesh with quad faces only.",
        GH_ParamAccess.item);
    }

    /// <summary>
    /// Hands the geometry to remesh back through meshable. For extrusions and SubDs, the converted
    /// Brep is also returned as the IDisposable; wrapped values that need no conversion return
    /// null. Unsupported goo yields a null meshable.
    /// </summary>
    private static IDisposable AsMeshable(IGH_GeometricGoo obj, out GeometryBase meshable)
    {
      switch (obj)
      {
        case GH_Mesh mesh:
          meshable = mesh.Value;
          return null;

        case GH_Brep brep:
          meshable = brep.Value;
          return null;

        case GH_Surface surface:
          meshable = surface.Value;
          return null;

        case GH_Extrusion extrusion:
          return meshable = extrusion.Value.ToBrep();

        case GH_SubD subD:
          return meshable = subD.Value.ToBrep();

        default:
          meshable = null;
          return null;
      }
    }

    private Mesh Compute(
      IGH_GeometricGoo        geometricGoo,
      QuadRemeshParameters    parameters,
      IEnumerable<Curve>      guides)
    {
      // Null geometry or null settings give a null result.
      if (geometricGoo == null) return null;
      if (parameters == null) return null;

      Mesh result = null;

      AsMeshable(geometricGoo, out var meshable);

      // Only Mesh and Brep are handled; any other meshable, including null, leaves result null.
      switch (meshable)
      {
        case Mesh   mesh:
          // Meshes use the instance method with an empty int array. Both calls pass CancelToken,
          // the component's cancellation token.
          result = mesh.QuadRemesh(Array.Empty<int>(), parameters, guides, null, CancelToken);
          break;

        case Brep   brep:
          result = Mesh.QuadRemeshBrep(brep, parameters, guides, null, CancelToken);
          break;
      }

      // Normals are recomputed on the new mesh; a null result skips this step.
      result?.RebuildNormals();

      return result;
    }

    protected override void SolveInstance(IGH_DataAccess access)
    {
      IGH_GeometricGoo        geometricGoo = null;
      List<GH_Curve>          guides       = new List<GH_Curve>();
      QuadRemeshParameters    settings     = null;

      // Pre-solve pass: the inputs are read here and the remesh is queued on a task whose result
      // GetSolveResults hands back in the later pass.
      if (InPreSolve)
      {
        access.GetData(0, ref geometricGoo);
        access.GetDataList(1, guides);
        access.GetData(2, ref settings);

        var task = Task.Run(() =>
          {
            var goo        = geometricGoo;
            var parameters = settings;
            // Guide values are unwrapped and filtered to Curve lazily, so the enumeration runs
            // inside Compute on the task.
            var curves     = guides?.Select(x => x.Value).OfType<Curve>();

            return Compute(goo, parameters, curves);
          },
          CancelToken);

        TaskList.Add(task);
      }
      else
      {
        // When there is no stored task result, the inputs are read again and the remesh runs
        // synchronously in this pass.
        if (!GetSolveResults(access, out Mesh result))
        {
          access.GetData(0, ref geometricGoo);
          access.GetDataList(1, guides);
          access.GetData(2, ref settings);

          result = Compute(geometricGoo, settings, guides?.Select(x => x.Value).OfType<Curve>());
        }

        access.SetData(0, result);
      }
    }
  }
}
