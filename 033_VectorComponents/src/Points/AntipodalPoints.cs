/*
 * Finds antipodal point pairs in a set of points, using a projection plane that is either supplied
 * or fitted to the points. GetPointsInPlane collects the points from input 0 and the optional
 * plane from input 1, and it yields both the points and a planar set, fixedPoints.
 * Boundary.FindAntipodalPoints works on the planar set and returns index pairs. Each pair is
 * turned into a line between the collected points and into two parallel index lists.
 */
using System.Collections.Generic;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Doc.Attributes;
using static Grasshopper2.Maths;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;

namespace VectorComponents.Points
{
  [IoId("00000000-c936-47f1-a0f9-798fc5747305")]
  [Author("AlexK")]
  public sealed class AntipodalPoints : Component
  {
    public AntipodalPoints() : base(new Nomen("Antipodal Points", "Find all antipodal point pairs in a planar collection of points.", "Vector", "Point", 2, Rank.Normal)) {}
    #region I/O

    public AntipodalPoints(IReader reader) : base(reader) {}

    protected override void AddInputs(InputAdder inputs)
    {
      // The default is seven planar points; the last one, (0.5, 0.5), lies inside the outline of
      // the other six.
      _ = inputs.AddPoint("Points", "Pt", "Points for antipodal pair search.", Grasshopper2.Parameters.Access.Twig).Set(new Point3d(0, 0, 0), new Point3d(1, 0.0, 0), new Point3d(1.5, 0.5, 0), new Point3d(1, 1.2, 0), new Point3d(0.5, 1.25, 0), new Point3d(0.1, 1.1, 0), new Point3d(0.5, 0.5, 0));
      _ = inputs.AddPlane("Projection plane", "Pl", "Optional plane for planar projection. If not specified, the plane which best approximates the input points will be used.", Grasshopper2.Parameters.Access.Item, Grasshopper2.Parameters.Requirement.MayBeMissing);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      _ = outputs.AddLine("Lines", "Ln", "Lines connecting antipodal point pairs, sorted anti-clockwise.", Grasshopper2.Parameters.Access.Twig);
      _ = outputs.AddInteger("Index A", "Ia", "Index of first point in each pair.", Grasshopper2.Parameters.Access.Twig);
      _ = outputs.AddInteger("Index B", "Ib", "Index of second point in each pair.", Grasshopper2.Parameters.Access.Twig);
    }
    #endregion

    #region Processing

    protected override void Process(IDataAccess access)
    {
      // The plane is read from input 1 and the points from input 0. On failure all outputs are
      // left unset and an error is raised.
      if (!access.GetPointsInPlane(1, 0, out var plane, out var points, out var fixedPoints))
      {
        access.AddError("Invalid inputs.", "No valid two-dimensional point set could be collected from the inputs.");
        return;
      }

      var lines = new List<Line>();
      var indexA = new List<int>();
      var indexB = new List<int>();
      // The pair indices refer to fixedPoints and are used here to index points, so both
      // collections must share the same order and length.
      foreach (var item in Boundary.FindAntipodalPoints(fixedPoints))
      {
        int a = item.Item1;
        int b = item.Item2;
        indexA.Add(a);
        indexB.Add(b);
        // Lines join entries of points rather than the planar fixedPoints, at the same indices.
        lines.Add(new Line(points[a], points[b]));
      }

      // The three outputs are parallel: entry k of Lines joins the points at positions Index A[k]
      // and Index B[k].
      access.SetTwig(0, lines.ToArray());
      access.SetTwig(1, indexA.ToArray());
      access.SetTwig(2, indexB.ToArray());
    }
    #endregion
  }
}
