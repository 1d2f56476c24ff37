/*
 * Evaluates a sphere at a longitude and latitude angle pair. It outputs a tangent plane, the
 * meridian arc and the circle of latitude through that spot. Process reads the three inputs and
 * builds the parallel first. The parallel then supplies the plane's tangent direction and is also
 * the third output.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Doc;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types.Numeric;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using GrasshopperIO;
using Rhino.Geometry;

namespace SurfaceComponents.Spheres
{
  [IoId("00000000-a54f-4771-a37d-32d5088d8bcf")]
  [Author("AlexM")]
  public sealed class EvaluateSphere : Component
  {
    public EvaluateSphere() : base(new Nomen("Evaluate Sphere", "Compute the tangent plane and lines of latitude and longitude of a sphere.", "Surface", "Analysis", 3, Rank.Normal)) { }
    public EvaluateSphere(IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
      // The default is a radius 10 sphere centred on the world origin, with both angles at zero,
      // so the evaluated spot sits on the equator.
      inputs.AddSphere("Sphere", "Sp", "Sphere to evaluate.").Set(new Sphere(Plane.WorldXY, 10));
      inputs.AddAngle("Longitude Angle", "Lo", "Longitudinal angle.").Set(Angle.FromDegrees(0));
      inputs.AddAngle("Latitude Angle", "La", "Latitudinal angle.").Set(Angle.FromDegrees(0));
    }
    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddPlane("Plane", "Pl", "Tangent plane at the angular coordinates.");
      outputs.AddArc("Meridian", "Mr", "Meridian, or arc-of-longitude, at the angular coordinates.");
      outputs.AddCircle("Parallel", "Pr", "Parallel, or circle-of-latitude, at the angular coordinates.");
    }
    protected override void Process(IDataAccess access)
    {
      access.GetItem(SphereParam, out Sphere sphere);
      access.GetItem(LongitudeAngleParam, out Angle longitudeAngle);
      access.GetItem(LatitudeAngleParam, out Angle latitudeAngle);

      // The circle of latitude is built first because its tangent at the evaluated point becomes
      // the plane's X direction.
      var parallel = sphere.LatitudeRadians(latitudeAngle.Radians);
      var testPt = sphere.PointAt(longitudeAngle.Radians, latitudeAngle.Radians);
      var testNormal = sphere.NormalAt(longitudeAngle.Radians, latitudeAngle.Radians);
      // Projects the evaluated point onto the parallel to find the circle parameter whose tangent
      // runs along the line of latitude at that point.
      parallel.ClosestParameter(testPt, out double t);
      var testTangent = parallel.TangentAt(t);
      // The X axis follows the parallel, and the Y axis is the cross product of that tangent with
      // the surface normal, so Y also lies in the tangent plane, along the meridian.
      var plane = new Plane(testPt, testTangent, Vector3d.CrossProduct(testTangent, testNormal));

      access.SetItem(PlaneParam, plane);
      // A three-point arc runs from the south pole through the equator point at the given
      // longitude to the north pole, so the meridian does not depend on the latitude input.
      access.SetItem(MeridianParam, new Arc(sphere.SouthPole, sphere.PointAt(longitudeAngle.Radians, 0), sphere.NorthPole));
      access.SetItem(ParallelParam, parallel);
    }

    /// <summary>
    /// Input and output indices are counted separately, so 0 to 2 are used on both sides.
    /// </summary>
    const int SphereParam = 0;
    const int LongitudeAngleParam = 1;
    const int LatitudeAngleParam = 2;
    const int PlaneParam = 0;
    const int MeridianParam = 1;
    const int ParallelParam = 2;
  }
}
