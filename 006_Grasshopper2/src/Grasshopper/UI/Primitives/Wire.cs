/*
 * Describes a connection wire between two points and draws it as a straight line or an S-shaped
 * Bezier curve. Render chooses each end's colour from explicit overrides or selection flags, then
 * builds the path with GetWireShape. It strokes the path with an outer pen in the start colour and
 * an inner pen in the lightened end colour.
 */
namespace Grasshopper.UI.Primitives;

public sealed class Wire
{
  #region Factory methods

  /// <summary>
  /// Both ends are marked connected, and no end is selected.
  /// </summary>
  public static Wire Create(PointF start, PointF end)
  {
    return new Wire
    {
      StartPoint = start,
      EndPoint = end,
      StartConnected = true,
      EndConnected = true,
      Straightness = 0f
    };
  }


  /// <summary>
  /// The connection flags are left false; only the selection flags are set.
  /// </summary>
  public static Wire Create(PointF start, PointF end, bool startSelected, bool endSelected)
  {
    return new Wire
    {
      StartPoint = start,
      EndPoint = end,
      StartSelected = startSelected,
      EndSelected = endSelected,
      Straightness = 0f
    };
  }

  #endregion

  #region Constructors and initialisation

  /// <summary>
  /// The private constructor means instances come only from the Create methods.
  /// </summary>
  private Wire() { }

  #endregion

  public PointF StartPoint { get; set; }
  public PointF EndPoint { get; set; }

  public Color? StartColour { get; set; }
  public Color? EndColour { get; set; }

  public bool StartConnected { get; set; }
  public bool EndConnected { get; set; }

  public bool StartSelected { get; set; }
  public bool EndSelected { get; set; }

  /// <summary>
  /// A value of 0 gives the full curve, 1 or more gives a straight line, and values between pull
  /// the control points toward the line.
  /// </summary>
  public float Straightness { get; set; }

  public void Render(Graphics graphics, WireSkin skin)
  {
    if (graphics is null) throw new ArgumentNullException(nameof(graphics));
    if (skin is null) throw new ArgumentNullException(nameof(skin));

    // Wires shorter than 1 unit are not drawn.
    if (StartPoint.DistanceTo(EndPoint) < 1.0) return;

    // An explicit colour wins. Otherwise a selected end uses Selected, and an unselected end uses
    // Unselected only when the other end is selected; for example, StartSelected alone gives
    // Selected then Unselected.
    var startColour = StartColour.HasValue
        ? StartColour.Value
        : StartSelected
            ? skin.Selected
            : EndSelected
                ? skin.Unselected
                : skin.Normal;

    var endColour = EndColour.HasValue
        ? EndColour.Value
        : EndSelected
            ? skin.Selected
            : StartSelected
                ? skin.Unselected
                : skin.Normal;

    var shape = this.GetWireShape();

    if (skin.Outer != null)
    {
      var trunk = new Pen(startColour, 1.0f);
      skin.Outer.AssignToPen(trunk);
      graphics.DrawPath(trunk, shape);
      trunk.Dispose();
    }

    if (skin.Inner != null)
    {
      var core = new Pen(endColour.Lighten(1.0f), 1.0f);
      skin.Inner.AssignToPen(core);
      graphics.DrawPath(core, shape);
      core.Dispose();
    }

    shape.Dispose();
  }

  public GraphicsPath GetWireShape()
  {
    return GetWireShape(StartPoint, EndPoint, Straightness);
  }

  public static GraphicsPath GetWireShape(PointF startPoint, PointF endPoint, float straightness)
  {
    var path = new GraphicsPath();

    if (straightness >= 1.0f)
    {
      path.AddLine(startPoint, endPoint);
      return path;
    }

    var p0 = startPoint;
    var p1 = startPoint;
    var p2 = endPoint;
    var p3 = endPoint;

    var vertdist = 0.65f * Math.Abs(p0.Y - p3.Y);
    var horidist = 0.55f * Math.Abs(p0.X - p3.X);
    // The larger distance is used, so even a mostly vertical wire bows outward sideways. For (0,0)
    // to (100,40): vertdist is 26 and horidist is 55, giving p1 = (55,0) and p2 = (45,40).
    var distance = Math.Max(vertdist, horidist);
    p1.X += distance;
    p2.X -= distance;

    // With straightness 0.5 in the example above, p1 moves halfway toward (25,10), giving (40,5),
    // and p2 moves halfway toward (75,30), giving (60,35).
    if (straightness > 0.0f)
    {
      var fp0 = p0 + 0.25f * (p3 - p0);
      var fp1 = p0 + 0.75f * (p3 - p0);
      p1 += straightness * (fp0 - p1);
      p2 += straightness * (fp1 - p2);
    }

    path.AddBezier(p0, p1, p2, p3);

    return path;
  }
}
