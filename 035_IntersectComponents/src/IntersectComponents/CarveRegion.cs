/*
 * Cuts a region into parallel strips along lines through the carving points. The direction is
 * projected into the region's plane and then rotated a quarter turn, so each cut runs
 * perpendicular to the direction. The points are ordered along an axis through the plane origin,
 * and each cut stores its left piece and carries the right piece on to the next cut.
 */
using System;
using System.Linq;
using GrasshopperIO;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types.Shapes;
using Grasshopper2.UI;
using Rhino.Geometry;

namespace IntersectComponents;

[IoId("00000000-4ce4-48d2-bf53-c56a7e6eb7f1")]
[Author("JaneD")]
public sealed class CarveRegion : Component
{
  public CarveRegion() : base(new Nomen("Carve Region", "Carve a region into parallel slices using points.", "Intersect", "Region", 50, Rank.Hidden))
  {
  }

  public CarveRegion(IReader reader) : base(reader)
  {
  }

  protected override void AddInputs(InputAdder inputs)
  {
    inputs.AddRegion("Region", "Rg", "Region to carve.").Set(Region.CreateFromCurves(new ArcCurve(new Circle(Plane.WorldXY, 4))));
    inputs.AddPoint("Points", "Pt", "Carving points.", Access.Twig).Set(new Point3d(0, 0, 0), new Point3d(0, 1, 0));
    inputs.AddVector("Direction", "Dr", "Direction of parallel slices.").Set(Vector3d.YAxis);
  }

  protected override void AddOutputs(OutputAdder outputs)
  {
    outputs.AddRegion("Slices", "Sl", "Resulting region slices.", Access.Twig);
  }

  protected override void Process(IDataAccess access)
  {
    access.GetItem<Region>(0, out var region);
    access.GetTwig<Point3d>(1, out var points);
    access.GetItem<Vector3d>(2, out var direction);

    var plane = region.Plane;
    // Projecting removes any out-of-plane part of the direction, so rotating about the plane
    // normal keeps the cut line inside the region's plane.
    direction.Transform(Transform.PlanarProjection(plane));
    var along = direction;
    along.Rotate(-Math.PI / 2, plane.ZAxis);
    var axis = new Line(plane.Origin, direction);

    Point3d[] cutters = points.NonNullItems.ToArray();
    // Sorting on the negated axis parameter puts the cutters farthest along the direction first;
    // for example, parameters 0 and 1 become keys 0 and -1, so the point at 1 is cut first.
    Array.Sort(cutters.Convert(p => -axis.ClosestParameter(p)), cutters);

    // There is one more slot than cutters; each pass writes the right piece into slot i+1, and the
    // next pass overwrites that slot with its own left piece.
    var shards = new Region[cutters.Length + 1];
    for (int i = 0; i < cutters.Length; i++)
    {
      region.Slice(new Line(cutters[i], along), out var left, out var right);
      shards[i] = left;
      shards[i + 1] = right;

      region = right;
      // If a cut leaves nothing on the right, the loop stops and the remaining slots stay null.
      if (region is null)
        break;
    }

    access.SetTwig(0, Garden.TwigFromList(shards));
  }
}
