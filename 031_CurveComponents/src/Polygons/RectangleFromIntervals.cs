/*
 * Builds a rectangle directly from a base plane and two intervals measured along the plane's X and
 * Y axes, with no checks or adjustments on the inputs.
 */
using GrasshopperIO;

using Grasshopper2.Components;
using Grasshopper2.UI;
using Grasshopper2.Parameters;

using Rhino.Geometry;


namespace CurveComponents.Polygons
{
  /// <summary>
  /// Rectangle from intervals component.
  /// </summary>
  [IoId("00000000-C0CE-457B-9911-584A63C3A1EE")]
  [Author("ObleDor")]
  public sealed class RectangleFromIntervals : Component
  {
    /// <summary/>
    public RectangleFromIntervals() : base(new Nomen("Rectangle From Intervals", "Create a rectangle out of two intervals.", "Curve", "Polygon", 0, Rank.Normal))
    {
    }
    #region component boilerplate
    /// <summary/>
    public RectangleFromIntervals(IReader reader) : base(reader)
    {
    }
    /// <summary/>
    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddPlane("Base Plane", "Pl", "Rectangle base plane.").Set(Plane.WorldXY);
      // With both default intervals running from -1 to 1 on WorldXY, the result is a 2 by 2 square
      // centred on the world origin.
      inputs.AddInterval("X Interval", "Xi", "Interval for rectangle along basis x direction.").Set(new Interval(-1, 1));
      inputs.AddInterval("Y Interval", "Yi", "Interval for rectangle along basis y direction.").Set(new Interval(-1, 1));
    }
    /// <summary/>
    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddRectangle("Rectangle", "Rc", "Rectangle.");
    }
    #endregion

    /// <summary>
    /// Contains the actual behavior of the component.
    /// </summary>
    /// <param name="access">Access to process data.</param>
    protected override void Process(IDataAccess access)
    {
      access.GetItem(0, out Plane pl);
      access.GetItem(1, out Interval xi);
      access.GetItem(2, out Interval yi);
      // The intervals are used exactly as received, so a decreasing interval reaches the output
      // unreordered. The rectangle's position depends on the plane's axes as well as on the
      // interval values.
      access.SetItem(0, new Rectangle3d(pl, xi, yi));
    }
  }
}
