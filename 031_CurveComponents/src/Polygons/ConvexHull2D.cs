/*
 * Builds the closed convex hull of a set of points after mapping them into a plane, either the
 * supplied one or one fitted to the points. GetPointsInPlane returns the original 3D points and
 * their 2D plane coordinates in matching order. The hull is found on the 2D coordinates as a list
 * of indices, and those indices select the original 3D points as vertices. As a result, the hull
 * keeps the points' real positions rather than their projections.
 */
using GrasshopperIO;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using Rhino.Geometry;

namespace CurveComponents.Polygons;

[IoId("00000000-0c7b-4470-8b3b-8ad35745aa8f")]
[Author("ObleDor")]
public sealed class ConvexHull2D : Component
{
  public ConvexHull2D()
    : base(new Nomen("Convex Hull 2D", "Create a two-dimensional convex hull for a set of points.", "Curve", "Line", 30, Rank.Obscure))
  { }

  public ConvexHull2D(IReader reader) : base(reader) { }

  protected override void AddInputs(InputAdder inputs)
  {
    // MayBeMissing lets the plane stay unset, in which case a fitted plane is used.
    inputs.AddPlane("Plane", "Pl", "Optional polyline base plane. If omitted, the plane which best approximates the points is used.", requirement: Requirement.MayBeMissing);
    inputs.AddPoint("Points", "Pt", "Points to encase within the hull.", Access.Twig).Set(
      new Point3d(0.0, 0.0, 0.0),
      new Point3d(1.0, 0.0, 0.0),
      new Point3d(1.0, 1.0, 0.0),
      new Point3d(0.5, 1.5, 0.0),
      new Point3d(0.6, 0.5, 0.0));
  }

  protected override void AddOutputs(OutputAdder outputs)
  {
    outputs.AddPolyline("Polyline", "Pl", "Polyline representing convex hull boundary.");
    outputs.AddInteger("Indices", "Ix", "Indices of input points used as vertices on the hull.", Access.Twig);
  }

  protected override void Process(IDataAccess access)
  {
    access.GetPointsInPlane(0, 1, out Plane plane, out Point3d[]? points, out Point2d[]? points2d);
    // With no usable points, VerifyNonEmpty reports the problem and both outputs stay unset.
    if (points2d is null || points2d.Length == 0)
    {
      access.VerifyNonEmpty(points2d, "points");
      return;
    }

    // The boundary holds indices into points2d, which line up with points. For the default set,
    // (0.6, 0.5) lies inside the other four points, so index 4 does not appear.
    var boundary = Grasshopper2.Maths.Boundary.FindConvexHull(points2d);
    var polyline = new Polyline();
    for (var i = 0; i < boundary.Count; ++i)
      polyline.Add(points[boundary[i]]);

    // The first vertex is appended only when needed to close the loop; the Indices output does not
    // repeat it.
    if (polyline.IsClosed is false)
      polyline.Add(polyline[0]);

    access.SetItem(0, polyline);
    access.SetTwig(1, Garden.TwigFromValues(boundary.ToArray()));
  }
}
