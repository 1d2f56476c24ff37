/*
 * Keeps one grip for each value of a Plurality<decimal> and lays them along a rail inside Bounds.
 * It also hit-tests the grips and switches their states. CreateGrips builds the grips at the
 * origin, so PositionGrips must follow it to place them. GripAt, ActivateGrip and DefaultStates
 * set the state of all grips together.
 */
using Eto.Drawing;
using Grasshopper2.UI.Slider;
using Grasshopper2.Eto.Drawing;

namespace Grasshopper2.UI.Numberline;

internal sealed class NumberGripLayout
{
  public NumberGripLayout()
  {
    Grips = new List<NumberGrip>();
  }

  public void Clear()
  {
    Bounds = RectangleF.Empty;
    Grips.Clear();
  }

  public void CreateGrips(Plurality<decimal> plurality)
  {
    // The same values in the same order keep the existing grips and their states; any difference
    // rebuilds them all.
    if (GripsAlreadyCorrect(plurality))
    {
      return;
    }

    // One value gives an active grip; several values start ambiguous.
    var state = plurality.Count == 1 ? GripState.Active : GripState.Ambiguous;
    Grips.Clear();

    foreach (var value in plurality.Values)
    {
      // Shapes start at the origin until PositionGrips places them.
      var p = new TriangleF(PointF.Empty, 16f, 2f, 2f);
      Grips.Add(new NumberGrip(p, value, state));
    }
  }

  private bool GripsAlreadyCorrect(Plurality<decimal> plurality)
  {
    if (Grips.Count != plurality.Count) { return false; }

    for (var i = 0; i < Grips.Count; i++)
    {
      if (!Grips[i].Value.Equals(plurality[i]))
      {
        return false;
      }
    }

    return true;
  }

  public void PositionGrips(decimal t0, decimal t1)
  {
    var rail = Rail;

    var dt = t1 - t0;
    // A range narrower than 1e-16 leaves the grips where they are and avoids dividing by zero.
    if (Math.Abs(dt) < 0.0000000000000001M)
    {
      return;
    }

    var s = 1M / dt;

    foreach (var grip in Grips)
    {
      // With t0 = 0, t1 = 10 and a value of 2.5, t is 0.25, a quarter of the way along the rail.
      // Values outside the range give a t outside 0 to 1, and the grip sits 14 units below the
      // rail.
      var t = (grip.Value - t0) * s;
      var p = rail.PointAt((float)t);
      p.Y += 14;

      grip.Shape = new TriangleF(p, 16f, 2, 2);
    }
  }

  public bool IsEmpty => Bounds.IsEmpty;

  public RectangleF Bounds { get; set; }

  /// <summary>
  /// Bounds at least 24 tall put the rail across the middle; shorter bounds put it along the top
  /// edge.
  /// </summary>
  public bool IsTall => Bounds.Height >= 24.0F;

  public LineF Rail
  {
    get
    {
      if (IsTall)
      {
        return new LineF(Bounds.MiddleLeft, Bounds.MiddleRight);
      }

      return new LineF(Bounds.TopLeft, Bounds.TopRight);
    }
  }

  public List<NumberGrip> Grips { get; }

  /// <summary>
  /// Skips grips whose shape lies entirely left or right of Bounds; the vertical position is not
  /// tested.
  /// </summary>
  public IEnumerable<NumberGrip> VisibleGrips
  {
    get
    {
      var x0 = Bounds.Left;
      var x1 = Bounds.Right;

      foreach (var grip in Grips)
      {
        var b = grip.Shape.Bounds;
        if (b.Right < x0) { continue; }
        if (b.Left > x1) { continue; }

        yield return grip;
      }
    }
  }

  /// <summary>
  /// Among the grips that contain the point, the one with the nearest centroid wins. With activate
  /// set and more than one grip, a hit activates that grip and deactivates the rest, and a miss
  /// makes all grips ambiguous.
  /// </summary>
  public NumberGrip? GripAt(PointF location, bool activate)
  {
    NumberGrip? hit = null;
    var distance = float.MaxValue;

    foreach (var grip in Grips)
    {
      if (!grip.Shape.Contains(location))
      {
        continue;
      }

      var d = grip.Shape.VertexAt(TriangleVertex.Centroid).Distance(location);
      if (d >= distance)
      {
        continue;
      }

      distance = d;
      hit = grip;
    }

    if (activate && Grips.Count > 1)
    {
      if (hit is null)
      {
        foreach (var grip in Grips)
        {
          grip.State = GripState.Ambiguous;
        }
      }

      else
      {
        foreach (var grip in Grips)
        {
          if (ReferenceEquals(grip, hit))
          {
            grip.State = GripState.Active;
          }
          else
          {
            grip.State = GripState.Inactive;
          }
        }
      }
    }

    return hit;
  }

  public void ActivateGrip(NumberGrip grip)
  {
    foreach (var n in Grips)
    {
      if (ReferenceEquals(n, grip))
      {
        n.State = GripState.Active;
      }
      else
      {
        n.State = GripState.Inactive;
      }
    }
  }

  /// <summary>
  /// Restores the states that CreateGrips assigns: Active for one grip and Ambiguous for several.
  /// </summary>
  public void DefaultStates()
  {
    if (Grips.Count == 0)
    {
      return;
    }

    var defaultState = GripState.Active;
    if (Grips.Count > 1)
    {
      defaultState = GripState.Ambiguous;
    }

    foreach (var grip in Grips)
    {
      if (grip.State != defaultState)
      {
        grip.State = defaultState;
      }
    }
  }
}
