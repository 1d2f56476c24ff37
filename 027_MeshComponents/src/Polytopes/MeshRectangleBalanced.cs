/*
 * Picks a grid size for a rectangle so that the facet count lands near a requested total while the
 * facets stay close to square. BalancedRectangle sizes the grid from the area per facet, then
 * tries counts one above and one below in each direction and keeps the closest product. Process
 * outputs the mesh and the face count it actually got.
 */
using Rhino.Geometry;

using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using GrasshopperIO;

namespace MeshComponents.Polytopes
{
  [IoId("C5D273C9-E6DB-4D45-8B2B-97ED390AF918")]
  [Author("ObleDor")]
  public sealed class MeshRectangleBalanced : Component
  {
    public MeshRectangleBalanced() : base(new Nomen("Mesh From Facet Count", "Create a rectangular mesh with an approximate number of squarish facets. This component tries to balance the oftentimes opposing goals of creating a mesh with a specific number of facets and creating a mesh with square facets.",
      "Mesh", "Polytope", 1, (Rank)21)) { }
    public MeshRectangleBalanced(IReader reader) : base(reader) { }
    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddRectangle("Rectangle", "Rc", "Rectangular boundary for mesh.", Access.Item, Requirement.MustExist)
        .Set(new Rectangle3d[] { new Rectangle3d(Plane.WorldXY, new Interval(-5.0, 5.0), new Interval(-10.0, 10.0)) });
      inputs.AddInteger("Face Count", "Fn", "Desired number of facets.", new UiInteger(1000, 1, 10000));
    }
    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddMesh("Mesh", "Ms", "Rectangular mesh.");
      outputs.AddInteger("Facet Count", "Fn", "Actual facet count used in mesh.");
    }
    protected override void Process(IDataAccess access)
    {
      access.GetItem(0, out Rectangle3d rec);
      access.GetItem(1, out int faceCount);
      access.RectifyPositive(ref faceCount, "face count");

      var mesh = BalancedRectangle(rec, faceCount);

      access.SetItem(0, mesh);
      access.SetItem(1, mesh.Faces.Count);
    }

    public static Mesh BalancedRectangle(Rectangle3d rec, int n)
    {
      double height = System.Math.Abs(rec.Width);
      double width = System.Math.Abs(rec.Height);
      double a = height * width;
      // f is the number of facets per unit length when each facet is a square of area a / n. For
      // the default 10 by 20 rectangle and n = 1000, f = √1000 / √200 ≈ 2.236.
      double f = System.Math.Sqrt(n) / System.Math.Sqrt(a);

      // use this to size grid, we back off to fewer by using FLOOR and adding one
      int dxrnd = System.Math.Max(1, (int)(height * f));
      // Max keeps at least one facet when an extent times f truncates to zero. With the default
      // numbers this gives 22 along the first extent and 44 along the second, which is 968 facets.
      int dyrnd = System.Math.Max(1, (int)(width * f));

      int xtra = 1;  //Can we add the extra row and/or column to get us closer to the mark?

      int bestdx = dxrnd;
      int bestdy = dyrnd;
      int bestdiff = System.Math.Abs(n - dxrnd * dyrnd);

      for (int xx = dxrnd - xtra; xx <= (dxrnd + xtra); xx++)
      {
        for (int yy = dyrnd - xtra; yy <= (dyrnd + xtra); yy++)
        {
          // This skips zero counts, which dxrnd - 1 or dyrnd - 1 reaches when that count is 1.
          if (xx > 0 && yy > 0)
          {
            int grid = xx * yy;
            int gridDiff = System.Math.Abs(n - grid);
            // The strict less-than keeps the earlier candidate on ties. In the default case 22 by
            // 45 = 990 wins with a difference of 10, ahead of 23 by 43 = 989.
            if (gridDiff < bestdiff)
            {
              bestdx = xx;
              bestdy = yy;
              bestdiff = gridDiff;
            }
          }
        }
      }

      return Mesh.CreateFromPlane(rec.Plane, rec.X, rec.Y, bestdx, bestdy);
    }
  }
}
