/*
 * Builds a rectangle in a base plane whose diagonal runs between two corner points. Each corner is
 * reduced to its (u, v) coordinates in the plane, and those coordinates become the X and Y
 * intervals. Corners lying off the plane therefore land on their projections.
 */
using GrasshopperIO;

using Grasshopper2.Components;
using Grasshopper2.UI;
using Grasshopper2.Parameters;
using Rhino.Geometry;


namespace CurveComponents.Polygons
{
  /// <summary>
  /// Rectangle from corner points component.
  /// </summary>
  [IoId("00000000-9FD2-4BF8-BAC9-EF87B42547BF")]
  [Author("ObleDor")]
  public sealed class RectangleFrom2Points : Component
  {
    /// <summary/>
    public RectangleFrom2Points() : base(new Nomen("Rectangle From Corners", "Create a rectangle out of two corner points.", "Curve", "Polygon", 0, Rank.Normal))
    {
    }
    #region component boilerplate
    /// <summary/>
    public RectangleFrom2Points(IReader reader) : base(reader)
    {
    }
    /// <summary/>
    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddPlane("Base Plane", "Pl", "Rectangle base plane.").Set(Plane.WorldXY);
      inputs.AddPoint("First Corner", "Ca", "First corner point.").Set(new Point3d(-1.0, -1.0, 0.0));
      inputs.AddPoint("Second Corner", "Cb", "Second corner point.").Set(new Point3d(2.0, 3.0, 0.0));
    }
    /// <summary/>
    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddRectangle("Rectangle", "Rc", "Rectangle with given points on its diagonal.");
    }
    #endregion

    /// <summary>
    /// Contains the actual behavior of the component.
    /// </summary>
    /// <param name="access">Access to process data.</param>
    protected override void Process(IDataAccess access)
    {
      access.GetItem(0, out Plane plane);
      access.GetItem(1, out Point3d pa);
      access.GetItem(2, out Point3d pb);
      // If either projection fails, Process stops with an error and sets no output.
      if (!plane.ClosestParameter(pa, out double u0, out double v0))
      { access.AddError("Invalid Values", "First corner cannot be projected onto the base plane."); return; }
      if (!plane.ClosestParameter(pb, out double u1, out double v1))
      { access.AddError("Invalid Values", "Second corner cannot be projected onto the base plane."); return; }
      // The intervals keep the input order, so when the first corner has the larger u, the X
      // interval is decreasing. With the defaults on WorldXY, (-1, -1) and (2, 3) give X from -1
      // to 2 and Y from -1 to 3, a 3 by 4 rectangle.
      var rect = new Interval(u0, u1);
      var span = new Interval(v0, v1);
      access.SetItem(0, new Rectangle3d(plane, rect, span));
    }
  }
}
