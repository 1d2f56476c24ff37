/*
 * Moves the base plane origin of a rectangle to a cue point, or to the rectangle's centre when no
 * cue is given, and outputs the adjusted rectangle. The cue is first projected onto the
 * rectangle's plane, so the new origin stays in that plane.
 */
using GrasshopperIO;

using Grasshopper2.Components;
using Grasshopper2.UI;
using Grasshopper2.Parameters;
using Grasshopper2.Data;

using Rhino.Display;
using Rhino.Geometry;


namespace CurveComponents.Polygons
{
  /// <summary>
  /// Rectangle base plane recentring component.
  /// </summary>
  [IoId("00000000-EB8B-451E-9BF5-398FFA3A1CF6")]
  [Author("ObleDor")]
  public sealed class RecentreRectangle : Component
  {
    /// <summary/>
    public RecentreRectangle() : base(new Nomen("Recentre Rectangle", "Reposition the origin of a rectangle's base plane.", "Curve", "Polygon", 0, Rank.Normal))
    {
    }
    #region component boilerplate
    /// <summary/>
    public RecentreRectangle(IReader reader) : base(reader)
    {
    }
    /// <summary/>
    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddRectangle("Rectangle", "Rc", "Rectangle to recentre.").Set(new Rectangle3d(Plane.WorldXY, new Interval(0.0, 2.0), new Interval(0.0, 0.5)));
      // Marked MayBeMissing so that Process can detect an absent cue through GetItem returning
      // false and fall back to the centre.
      inputs.AddPoint("Origin", "Pt", "New origin point cue. To use rectangle's centre, pick null.", Access.Item, Requirement.MayBeMissing);
    }
    /// <summary/>
    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddRectangle("Rectangle", "Rc", "Rectangle with recentred base plane.");
    }
    #endregion

    /// <summary>
    /// Contains the actual behavior of the component.
    /// </summary>
    /// <param name="access">Access to process data.</param>
    protected override void Process(IDataAccess access)
    {
      access.GetItem<Rectangle3d>(0, out var recentre);
      // For the default 2 by 0.5 rectangle on WorldXY, the fallback centre is (1, 0.25, 0).
      if (!access.GetItem<Point3d>(1, out var origin))
        origin = recentre.Center;

      // Project the origin onto the base plane.
      origin = recentre.Plane.ClosestPoint(origin);
      // Rectangle3d is a struct, so this changes the local copy read from input 0, and that copy
      // is what gets written to the output.
      recentre.RecenterPlane(origin);

      access.SetItem(0, recentre);
    }
  }
}
