/*
 * Builds a sphere tangent to four planes by intersecting angle-bisector planes. Process reads the
 * four planes and hands them to Solve, which returns either a sphere or a failure text that
 * becomes an error. Solve asks MidPlanes for two bisectors of each pair (a,b), (a,c) and (a,d). It
 * intersects the ab and ac bisectors into up to four lines, then cuts each line with both ad
 * bisectors, giving up to eight candidate centres. It keeps the candidate whose summed distance to
 * all four planes, scored by TotalDistance, is lowest.
 */
using System;
using System.Collections.Generic;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Doc;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using GrasshopperIO;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;

namespace SurfaceComponents.Spheres
{
  [IoId("00000000-e4ff-4cd5-a6b0-51a5f3d27cd8")]
  [Author("AlexM")]
  public sealed class Sphere4Planes : Component
  {
    public Sphere4Planes() : base(new Nomen("Sphere 4 Planes", "Create a sphere out of four tangent planes.", "Surface", "Primitive", 21, Rank.Normal)) { }
    public Sphere4Planes(IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddPlane("First Plane", "T1", "First tangent plane for sphere.");
      inputs.AddPlane("Second Plane", "T2", "Second tangent plane for sphere.");
      inputs.AddPlane("Third Plane", "T3", "Third tangent plane for sphere.");
      inputs.AddPlane("Fourth Plane", "T4", "Fourth tangent plane for sphere.");
    }
    protected override void AddOutputs(OutputAdder outputs) => outputs.AddSphere("Sphere", "Sp", "Sphere defined by the four tangent planes.");
    protected override void Process(IDataAccess access)
    {
      access.GetItem(FirstPlaneParam, out Plane a);
      access.GetItem(SecondPlaneParam, out Plane b);
      access.GetItem(ThirdPlaneParam, out Plane c);
      access.GetItem(FourthPlaneParam, out Plane d);
      // Every path where Solve returns false sets failure first, so the error always carries a
      // reason.
      if (!Solve(a, b, c, d, out Sphere sphere, out string? failure))
        access.AddError("Unsolveable inputs.", failure);
      else
        access.SetItem(SphereParam, sphere);
    }

    const int FirstPlaneParam = 0;
    const int SecondPlaneParam = 1;
    const int ThirdPlaneParam = 2;
    const int FourthPlaneParam = 3;
    const int SphereParam = 0;

    /// <summary>
    /// Public and static, so it can be called without a component instance; sphere stays
    /// Sphere.Unset whenever false is returned.
    /// </summary>
    public static bool Solve(Plane a, Plane b, Plane c, Plane d, out Sphere sphere, out string? failure)
    {
      failure = null;
      sphere = Sphere.Unset;
      // Each pair must intersect; parallel planes have no bisector construction, so they fail at
      // once with the pair named.
      if (!MidPlanes(a, b, out Plane aBmid0, out Plane aBmid1))
        {failure = "Planes 'a' and 'b' are parallel."; return false;}
      if (!MidPlanes(a, c, out Plane aCmid0, out Plane aCmid1))
        {failure = "Planes 'a' and 'c' are parallel."; return false;}
      if (!MidPlanes(a, d, out Plane aDmid0, out Plane aDmid1))
        {failure = "Planes 'a' and 'd' are parallel."; return false;}

      // Set before the line intersections so that any early return below carries this message; it
      // is cleared once all four lines exist.
      failure = "Planes 'a', 'b' and 'c' do not allow for a tangent sphere construction.";

      // Each line holds points equidistant from a, b and c, and l11 through l22 cover all four
      // combinations of the ab and ac bisectors.
      if (!Intersection.PlanePlane(aBmid0, aCmid0, out var l11)) return false;
      if (!Intersection.PlanePlane(aBmid0, aCmid1, out var l12)) return false;
      if (!Intersection.PlanePlane(aBmid1, aCmid0, out var l21)) return false;
      if (!Intersection.PlanePlane(aBmid1, aCmid1, out var l22)) return false;

      failure = null;

      var candidates = new List<Point3d>(8);
      // A line parallel to a bisector of a and d yields no point and is skipped, so the list may
      // hold fewer than eight candidates.
      if (Intersection.LinePlane(l11, aDmid0, out double t)) candidates.Add(l11.PointAt(t));
      if (Intersection.LinePlane(l12, aDmid0, out t)) candidates.Add(l12.PointAt(t));
      if (Intersection.LinePlane(l21, aDmid0, out t)) candidates.Add(l21.PointAt(t));
      if (Intersection.LinePlane(l22, aDmid0, out t)) candidates.Add(l22.PointAt(t));
      if (Intersection.LinePlane(l11, aDmid1, out t)) candidates.Add(l11.PointAt(t));
      if (Intersection.LinePlane(l12, aDmid1, out t)) candidates.Add(l12.PointAt(t));
      if (Intersection.LinePlane(l21, aDmid1, out t)) candidates.Add(l21.PointAt(t));
      if (Intersection.LinePlane(l22, aDmid1, out t)) candidates.Add(l22.PointAt(t));

      if (candidates.Count is 0)
      {
        failure = "Planes 'a', 'b', 'c', and 'd' do not allow for a tangent sphere construction.";
        return false;
      }
      // An exact centre is equally far from all four planes, so its sum is four times the radius.
      // Picking the lowest sum therefore picks the smallest such sphere among the candidates.
      double minDistance = double.MaxValue;
      var minCandidate = candidates[0];
      for (int i = 0; i < candidates.Count; i++)
      {
        var overlap = TotalDistance(candidates[i], a, b, c, d);
        if (overlap < minDistance)
        {
          minDistance = overlap;
          minCandidate = candidates[i];
        }
      }
      // Catches the case where no candidate's sum compares below double.MaxValue, such as every
      // sum being NaN or infinite.
      if (minDistance is double.MaxValue)
      {
        failure = "Planes 'a', 'b', 'c', and 'd' do not allow for a tangent sphere construction.";
        return false;
      }

      // The radius is the mean distance: a centre 2 units from each plane sums to 8, which gives
      // radius 2.
      sphere = new Sphere(minCandidate, minDistance / 4.0);
      return true;
    }

    /// <summary>
    /// The two output planes bisect the two dihedral angles between a and b; their normals are the
    /// sum and the difference of the unit normals of a and b.
    /// </summary>
    static bool MidPlanes(Plane a, Plane b, out Plane mid0, out Plane mid1)
    {
      if (!Intersection.PlanePlane(a, b, out var line))
      {
        mid0 = Plane.Unset;
        mid1 = Plane.Unset;
        return false;
      }

      var aNormal = a.Normal;
      var bNormal = b.Normal;
      // Every point on the intersection line lies in both bisectors; the one nearest the midpoint
      // of the two origins is used as the origin.
      var origin = line.ClosestPoint(0.5 * a.Origin + 0.5 * b.Origin, false);
      mid0 = new Plane(origin, aNormal + bNormal);
      mid1 = new Plane(origin, aNormal - bNormal);
      return true;
    }
    /// <summary>
    /// Taking absolute values stops points on the negative side of a plane from cancelling
    /// distances to the other planes.
    /// </summary>
    static double TotalDistance(Point3d p, Plane a, Plane b, Plane c, Plane d)
    {
      double sum = 0;
      sum += Math.Abs(a.DistanceTo(p));
      sum += Math.Abs(b.DistanceTo(p));
      sum += Math.Abs(c.DistanceTo(p));
      sum += Math.Abs(d.DistanceTo(p));
      return sum;
    }
  }
}
