/*
 * Builds a SubD from a box. The box is meshed with the same number of divisions along each axis,
 * and that mesh is turned into a SubD control net, with creases if requested.
 */
using Grasshopper.Kernel;

using Rhino.Geometry;

using System;

namespace SubDComponents
{
  public class SubDBox : GH_Component
  {
    public SubDBox() : base("SubD Box", "SubDBox", "Create a subdivision box", "Surface", "SubD") { }

    public override GH_Exposure Exposure => GH_Exposure.hidden;
    public override Guid ComponentGuid => new Guid("{10487E4E-A405-48B5-B188-5A8A6328418B}");

    protected override void RegisterInputParams(GH_InputParamManager pManager)
    {
      pManager.AddBoxParameter("Box", "B", "Box", GH_ParamAccess.item);
      pManager.AddIntegerParameter("Density", "D", "Subdivision density", GH_ParamAccess.item, 2);
      pManager.AddBooleanParameter("Creases", "C", "Sharp box creases", GH_ParamAccess.item, false);
    }

    protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
    {
      pManager.AddSubDParameter("SubD", "S", "SubD", GH_ParamAccess.item);
    }

    protected override void SolveInstance(IGH_DataAccess access)
    {
      var box = default(Box);
      int density = 2;
      bool creases = false;

      // If any input cannot be read, the solve ends with no output.
      if (access.GetData(0, ref box) is false)
        return;
      if (access.GetData(1, ref density) is false)
        return;
      if (access.GetData(2, ref creases) is false)
        return;

      // A density below 1 is clamped to 1 with a warning instead of failing, so 0 and -3 both
      // become 1.
      if (density < 1)
      {
        density = 1;
        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Box density must be one or higher.");
      }

      // The box mesh is used as the control net instead of being interpolated, and no convex
      // corner tags are added. The interior crease test is switched on only when Creases is true.
      var opts = new SubDCreationOptions
      {
        InterpolateMeshVertices = false,
        ConvexCornerTest = SubDCreationOptions.ConvexCornerOption.None,
        InteriorCreaseTest = creases ? SubDCreationOptions.InteriorCreaseOption.AtMeshDoubleEdge : SubDCreationOptions.InteriorCreaseOption.None
      };
      // Density divides every box side in both directions, so density 2 gives 4 quads per side and
      // 24 in all.
      var mesh = Mesh.CreateFromBox(box, density, density, density);
      var sd = SubD.CreateFromMesh(mesh, opts);

      access.SetData(0, sd);
    }
  }
}
