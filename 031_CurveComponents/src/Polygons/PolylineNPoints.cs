/*
 * Builds a single polyline from one twig of points, optionally closed. The non-null points are
 * copied in order into a Polyline. Runs of coincident neighbours are collapsed to one vertex. When
 * closing is requested and the ends differ, a copy of the first vertex is appended.
 */
using System.Collections.Generic;

using GrasshopperIO;

using Grasshopper2.Components;
using Grasshopper2.UI;

using Rhino.Collections;
using Rhino.Geometry;


namespace CurveComponents.Polygons
{
  /// <summary>
  /// Polyline through points component.
  /// </summary>
  [IoId("00000000-6AAA-4A27-833E-F663E666B121")]
  [Author("ObleDor")]
  public sealed class PolylineNPoints : Component
  {
    /// <summary/>
    public PolylineNPoints() : base(new Nomen("Polyline From Points", "Create a polyline through a sequence of points.", "Curve", "Line", 30, Rank.Obscure))
    {
    }
    #region component boilerplate
    /// <summary/>
    public PolylineNPoints(IReader reader) : base(reader)
    {
    }
    /// <summary/>
    protected override void AddInputs(InputAdder inputs)
    {
      // Twig access hands the whole list of points to one Process call, so one polyline is built
      // per twig rather than one per point.
      inputs.AddPoint("Points", "Pt", "Points.", Grasshopper2.Parameters.Access.Twig);
      inputs.AddBoolean("Closed", "Cl", "Close polyline.", ("Close", "Close the polyline if the final vertex is not already coincident with the first vertex."), ("Open", "Do not close the polyline if it isn't already.")).Set(false);
    }
    /// <summary/>
    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddPolyline("Polyline", "Pl", "Polyline through all the points.");
    }
    #endregion

    /// <summary>
    /// Contains the actual behavior of the component.
    /// </summary>
    /// <param name="access">Access to process data.</param>
    protected override void Process(Grasshopper2.Components.IDataAccess access)
    {
      access.GetTwig(0, out Grasshopper2.Data.Twig<Point3d> points);
      access.GetItem(1, out bool close);

      // Fewer than two points is reported through the access, since a single point gives no
      // segment.
      access.VerifyTwigItemCount(points, 2, int.MaxValue, "Points", "At least two points are required for a polyline.");

      // The cleanup loop below walks backwards so that RemoveAt never shifts a vertex still
      // waiting to be compared. Its 1e-16 tolerance only merges practically identical points, so
      // A, A, B becomes A, B.
      var polyline = new Polyline(points.NonNullItems);

      // Remove consecutive coincident points
      for (int i = polyline.Count - 1; i > 0; i--)
        if (polyline[i].DistanceTo(polyline[i - 1]) < 1e-16)
          polyline.RemoveAt(i);

      // Close line if requested
      if (close && !polyline.IsClosed)
        polyline.Add(polyline[0]);

      access.SetItem(0, polyline);
    }
  }
}
