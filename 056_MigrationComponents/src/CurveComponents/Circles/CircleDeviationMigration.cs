/*
 * Measures how far a set of points strays from a circle by keeping the largest
 * point-to-closest-point distance. It receives one circle and a whole twig of points per call, and
 * outputs that maximum as one number.
 */
using Grasshopper2.Components;
using Grasshopper2.Data;
using GrasshopperIO;
using Rhino.Geometry;

namespace CurveComponents.Circles
{
  /// <summary>
  /// Migration aide component that stands in for Grasshopper 1 Circle Fit's deviation output. It
  /// reports the largest distance between the circle and the points it was fitted to.
  /// </summary>
  [Grasshopper2.Author("JohnD")]
  [IoId("00000000-64f4-424b-8185-c55f0de4e361")]
  public sealed class CircleDeviationMigration : Grasshopper2.Doc.Migration.MigrationAideComponent
  {
    public CircleDeviationMigration()
      : base("Circle Deviation", "Measure the largest distance between a circle and a set of " +
          "points.", "Curve", "Analysis")
    {
    }

    /// <summary>
    /// Restores the component from stored data rather than building it afresh.
    /// </summary>
    public CircleDeviationMigration(IReader reader)
      : base(reader)
    {
    }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddCircle("Circle", "Ci", "Fitted circle.");
      // Twig access delivers all points of a twig in one call, so every point is measured against
      // the same circle.
      inputs.AddPoint("Points", "Pt", "Points the circle was fitted to.",
        Grasshopper2.Parameters.Access.Twig);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddNumber("Deviation", "Dv", "Largest distance between the circle and the points.");
    }

    protected override void Process(IDataAccess access)
    {
      access.GetItem(0, out Circle circle);
      access.GetTwig<Point3d>(1, out var twig);
      // Because the maximum starts at 0, an empty twig or one holding only nulls outputs 0.
      double deviation = 0.0;
      foreach (Point3d point in twig.NonNullItems)
      {
        // For a circle of radius 2 at the origin, the point (3,0,0) is 1 away and (0,2.5,0) is 0.5
        // away, so the deviation is 1.
        double distance = point.DistanceTo(circle.ClosestPoint(point));
        if (distance > deviation)
        {
          deviation = distance;
        }
      }
      access.SetItem(0, deviation);
    }
  }
}
