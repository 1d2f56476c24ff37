/*
 * Creates a rectangle from three points: two corners that form one edge, and a third point that,
 * per its input description, lies on the opposite edge. All the geometry is delegated to
 * StandardPickers.RectangleFrom3Points, and the result goes straight to the output.
 */
using GrasshopperIO;

using Grasshopper2.Components;
using Grasshopper2.UI;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Pickers;

using Rhino.Geometry;


namespace CurveComponents.Polygons
{
  /// <summary>
  /// Rectangle from corner points component.
  /// </summary>
  [IoId("00000000-f2ff-4127-b855-a311524328fd")]
  [Author("ObleDor")]
  public sealed class RectangleFrom3Points : Component
  {
    /// <summary/>
    public RectangleFrom3Points() : base(new Nomen("Rectangle From 3 Points", "Create a rectangle out of two corner points and a coincidence point.", "Curve", "Polygon", 0, Rank.Normal))
    {
    }
    #region component boilerplate
    /// <summary/>
    public RectangleFrom3Points(IReader reader) : base(reader)
    {
    }
    /// <summary/>
    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddPoint("First Corner", "Ca", "First corner point.").Set(Point3d.Origin);
      inputs.AddPoint("Second Corner", "Cb", "Second corner point.").Set(new Point3d(1.0, 0.0, 0.0));
      // The default third point has a nonzero z, so it does not lie in the XY plane of the first
      // two defaults.
      inputs.AddPoint("Coincidence Point", "Cp", "Point coincident with the edge opposite the corner points.").Set(new Point3d(0.5, 1.0, 1.0));
    }
    /// <summary/>
    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddRectangle("Rectangle", "Rc", "Rectangle defined by three points.");
    }
    #endregion

    /// <summary>
    /// Contains the actual behavior of the component.
    /// </summary>
    /// <param name="access">Access to process data.</param>
    protected override void Process(IDataAccess access)
    {
      access.GetItem(0, out Point3d origin);
      access.GetItem(1, out Point3d pb);
      access.GetItem(2, out Point3d pc);

      // Argument order matters here: origin and pb are the corner pair and pc is the opposite-edge
      // point. NaN is passed as the fourth argument exactly as written.
      var rect = StandardPickers.RectangleFrom3Points(origin, pb, pc, double.NaN);

      access.SetItem(0, rect);
    }
  }
}
