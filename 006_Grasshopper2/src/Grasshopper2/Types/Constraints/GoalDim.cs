/*
 * Computes screen-space drawing geometry for a constraint goal that carries a value, then draws
 * it, hit-tests it and lets the user change its value. Update picks a routine by goal kind. Each
 * routine looks up the goal's nodes in the ConstraintSystem, converts their model locations to
 * screen points with the supplied map function, and stores the result in the Dots, Lines, Arcs and
 * TextBox fields. Pick, IsOnLabel and Draw work on these cached fields, so Update has to run
 * before them each time the system or the view changes. FitLabelIntoLine and FitLabelIntoArc
 * measure the label text and either open a gap for it in the dimension line or arc, or place it
 * beside the line or arc when it is too long.
 */
using System.Runtime.CompilerServices;
using Eto.Drawing;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.Types.Constraints.Goals;

namespace Grasshopper2.Types.Constraints;

/// <summary>
/// Represents constraint dimension.
/// </summary>
public sealed class GoalDim
{
  /// <summary>
  /// Arc pieces of a circular length dimension. Only the circular length routine fills this; the
  /// straight length routine and a failed location update set it to null.
  /// </summary>
  private ArcF[]? Arcs;
  private LineF[]? Lines;
  /// <summary>
  /// Marker points, each drawn as a filled circle of radius 4 and picked within 6 pixels.
  /// </summary>
  private PointF[]? Dots;
  /// <summary>
  /// Label rectangle used both to place the text in Draw and to hit-test the label; Draw skips the
  /// text when it is empty.
  /// </summary>
  private AngledRectangleF TextBox;
  /// <summary>
  /// Distance in pixels that witness lines are pulled back at one end and carried on at the other.
  /// A label fits inside a line only if at least twice this length is left over.
  /// </summary>
  private const int Extend = 8;

  /// <summary>
  /// The constraint goal connected to this dimension.
  /// </summary>
  public readonly GoalWithValue Goal;

  /// <summary>
  /// Initializes a new instance of the <see cref="GoalDim"/> class.
  /// </summary>
  public GoalDim(GoalWithValue goal)
  {
    this.Goal = goal ?? throw new ArgumentNullException(nameof(goal));
  }

  /// <summary>
  /// Updates the render geometry of this goal dim.
  /// </summary>
  /// <param name="offset">The offset for the update.</param>
  [MethodImpl(MethodImplOptions.AggressiveInlining)]
  public bool Update(ConstraintSystem system, float offset, Func<Point2d, PointF> map)
  {
    // A LengthGoal is routed by the type of its first edge. Any goal type not listed throws
    // instead of returning false.
    switch (this.Goal)
    {
      case WidthGoal g:
        return UpdateWidthGoal(system, g, offset, map);
      case HeightGoal g:
        return UpdateHeightGoal(system, g, offset, map);
      case RadiusGoal g:
        return UpdateRadiusGoal(system, g, offset, map);
      case LocationGoal g:
        return UpdateLocationGoal(system, g, offset, map);
      case LengthGoal g:
        // Every edge type other than Line goes to the circular routine, which returns false for
        // types other than Circle and Arc.
        if (g.Edge(0)!.Type == EdgeType.Line)
          return UpdateLineLengthGoal(system, g, offset, map);
        else
          return UpdateCircularLengthGoal(system, g, offset, map);
      default:
        throw new ArgumentException("This goal type is not supported.");
    }
  }

  [MethodImpl(MethodImplOptions.AggressiveInlining)]
  private bool UpdateWidthGoal(ConstraintSystem system, WidthGoal goal, float offset, Func<Point2d, PointF> map)
  {
    // FindNode returns a negative index when a node is missing. In that case the method returns
    // false and leaves the previous geometry in place.
    if (system.FindNode(goal.Edge(0)!.NodeA, out var nodeA) >= 0 && system.FindNode(goal.Edge(0)!.NodeB, out var nodeB) >= 0)
    {
      var a = map(nodeA!.Location);
      var b = map(nodeB!.Location);
      float y;
      // A negative offset puts the dimension line past the smaller Y of the two points, a positive
      // one past the larger. The swap makes it run right-to-left or left-to-right respectively.
      // Example: a=(10,50), b=(90,20), offset=-15 swaps to a=(90,20), b=(10,50) and gives y=5.
      if (offset < 0.0)
      {
        if (a.X < b.X)
          Maths.Swap(ref a, ref b);
        y = Math.Min(a.Y, b.Y) + offset;
      }
      else
      {
        if (a.X > b.X)
          Maths.Swap(ref a, ref b);
        y = Math.Max(a.Y, b.Y) + offset;
      }
      this.Dots =
      [
        new PointF(a.X, y),
        new PointF(b.X, y)
      ];
      // Lines[0] and Lines[1] are witness lines from each node to its dot; Lines[2] is the
      // dimension line between the dots.
      this.Lines =
      [
        new LineF(a, this.Dots[0]).Extend(-Extend, +Extend),
        new LineF(b, this.Dots[1]).Extend(-Extend, +Extend),
        new LineF(this.Dots[0], this.Dots[1])
      ];
      // When the label fits, the dimension line becomes two pieces around a gap, making four
      // lines. Otherwise three lines remain and TextBox sits beside the line.
      if (FitLabelIntoLine(this.Lines[2], goal.Value.Text, out var lineA, out var lineB, out this.TextBox))
      {
        Lines[2] = lineA;
        Lines = Lines.Append(lineB);
      }
      return true;
    }
    return false;
  }

  [MethodImpl(MethodImplOptions.AggressiveInlining)]
  private bool UpdateHeightGoal(ConstraintSystem system, HeightGoal goal, float offset, Func<Point2d, PointF> map)
  {
    if (system.FindNode(goal.Edge(0)!.NodeA, out var nodeA) >= 0 && system.FindNode(goal.Edge(0)!.NodeB, out var nodeB) >= 0)
    {
      var a = map(nodeA!.Location);
      var b = map(nodeB!.Location);
      float x;
      // Mirrors the width case on the other axis. Example: a=(30,10), b=(60,80), offset=-12 swaps
      // to a=(60,80), b=(30,10) and gives x=60+12=72.
      if (offset < 0.0)
      {
        if (a.Y < b.Y)
          Maths.Swap(ref a, ref b);
        x = Math.Max(a.X, b.X) - offset;
      }
      else
      {
        if (a.Y > b.Y)
          Maths.Swap(ref a, ref b);
        x = Math.Min(a.X, b.X) - offset;
      }
      this.Dots =
      [
        new PointF(x, a.Y),
        new PointF(x, b.Y)
      ];
      this.Lines =
      [
        new LineF(a, this.Dots[0]).Extend(-Extend, +Extend),
        new LineF(b, this.Dots[1]).Extend(-Extend, +Extend),
        new LineF(this.Dots[0], this.Dots[1])
      ];
      if (FitLabelIntoLine(this.Lines[2], goal.Value.Text, out var lineA, out var lineB, out this.TextBox))
      {
        Lines[2] = lineA;
        Lines = Lines.Append(lineB);
      }
      return true;
    }
    return false;
  }

  [MethodImpl(MethodImplOptions.AggressiveInlining)]
  private bool UpdateLineLengthGoal(ConstraintSystem system, LengthGoal goal, float offset, Func<Point2d, PointF> map)
  {
    if (system.FindNode(goal.Edge(0)!.NodeA, out var nodeA) >= 0 && system.FindNode(goal.Edge(0)!.NodeB, out var nodeB) >= 0)
    {
      var a = map(nodeA!.Location);
      var b = map(nodeB!.Location);
      var line = new LineF(a, b);
      // Both branches move the copied edge by the offset's magnitude along (TangentY, -TangentX),
      // since negating offset and both factors cancel out.
      if (offset < 0.0)
        line = line.Move(-line.TangentY * offset, +line.TangentX * offset);
      else
        line = line.Move(+line.TangentY * offset, -line.TangentX * offset);
      this.Dots =
      [
        line.Start,
        line.End
      ];
      this.Lines =
      [
        new LineF(a, this.Dots[0]).Extend(-Extend, +Extend),
        new LineF(b, this.Dots[1]).Extend(-Extend, +Extend),
        line
      ];
      // Clears arcs left by an earlier circular update; this method also serves as the flat-arc
      // fallback of the circular routine.
      this.Arcs = null;
      if (FitLabelIntoLine(this.Lines[2], goal.Value.Text, out var lineA, out var lineB, out this.TextBox))
      {
        Lines[2] = lineA;
        Lines = Lines.Append(lineB);
      }
      return true;
    }
    return false;
  }

  [MethodImpl(MethodImplOptions.AggressiveInlining)]
  private bool UpdateCircularLengthGoal(ConstraintSystem system, LengthGoal goal, float offset, Func<Point2d, PointF> map)
  {
    var edge = goal.Edge(0)!;
    if (system.FindNode(edge.NodeA, out var nodeA) >= 0 && system.FindNode(edge.NodeB, out var nodeB) >= 0)
    {
      var a = map(nodeA!.Location);
      var b = map(nodeB!.Location);
      var arc = ArcF.Unset;
      switch (edge.Type)
      {
        case EdgeType.Circle:
          // a is the centre and b a point on the circle, so the radius is their distance. The arc
          // starts at the direction from a to b and sweeps 360 degrees.
          arc = new ArcF(a, a.Distance(b), Angle(a, b), 360.0f);
          break;
        case EdgeType.Arc:
          // If the edge's scalar cannot be found, the update fails and returns false.
          if (system.FindScalar(goal.Edge(0)!.Scalar, out var scalar) >= 0)
          {
            // Falls back to a straight dimension when |scalar| times the screen chord is below 1.
            // For example, 0.005 × 150 = 0.75.
            if (Math.Abs(scalar!.Value) * a!.Distance(b) < 1.0)
              return UpdateLineLengthGoal(system, goal, offset, map);
            // The middle point is computed in model space and then mapped, so the three-point arc
            // passes through the screen images of both nodes and that point.
            var midPoint = map(Curve.ComputeMidPoint(nodeA!.Location, nodeB!.Location, scalar.Value));
            arc = ArcF.CreateThreePoint(a, midPoint, b);
          }
          else
            return false;
          break;
        default:
          return false;
      }
      // A degenerate three-point arc cannot carry a dimension, so the update fails.
      if (arc.IsEmpty || arc.IsUnset)
        return false;
      // The offset sign is dropped, so circular dimensions always sit radially outside the arc.
      offset = Math.Abs(offset);
      var arcStart = arc.PointAt(arc.Start);
      // Each dot lies on the radial line through an arc end, offset further from the centre, so
      // the witness lines point straight out from the centre.
      var arcStartB = arcStart + offset * (arcStart - arc.Centre).UnitVector;
      var arcEnd = arc.PointAt(arc.Start + arc.Sweep);
      var arcEndB = arcEnd + offset * (arcEnd - arc.Centre).UnitVector;
      this.Dots =
      [
        arcStartB,
        arcEndB
      ];
      this.Lines =
      [
        new LineF(arcStart, arcStartB).Extend(-Extend, +Extend),
        new LineF(arcEnd, arcEndB).Extend(-Extend, +Extend)
      ];
      // The label is fitted on the offset arc. If it fits, the arc is drawn as two pieces around
      // the text; otherwise it is drawn whole with the label outside.
      arc = arc.Offset(offset);
      if (FitLabelIntoArc(arc, goal.Value.Text, out var arcA, out var arcB, out this.TextBox))
      {
        this.Arcs =
        [
          arcA,
          arcB
        ];
      }
      else
      {
        this.Arcs = [arc];
      }
      return true;
      // Direction from origin to target in degrees, between -180 and 180. For example, (0,0) to
      // (0,10) gives 90.
      float Angle(PointF origin, PointF target)
      {
        var x = target.X - origin.X;
        var y = target.Y - origin.Y;
        return (float)((180.0 / Math.PI) * Math.Atan2(y, x));
      }
    }
    return false;
  }

  [MethodImpl(MethodImplOptions.AggressiveInlining)]
  private bool UpdateRadiusGoal(ConstraintSystem system, RadiusGoal goal, float offset, Func<Point2d, PointF> map)
  {
    // Fails when either the curve centre or the sampled curve point is invalid.
    var curve = system.EdgeCurve(goal.Edge(0)!);
    var center = curve.Centre;
    var onCurve = curve.PointAt(0.3);
    if (center.IsValid && onCurve.IsValid)
    {
      var centerPt = map(center);
      var onCurvePt = map(onCurve);
      // Coincident points are nudged by (1,-1) so the reference line still has a direction.
      if (centerPt.Distance(onCurvePt) < 1e-6)
        onCurvePt = onCurvePt.Move(1.0f, -1.0f);
      var refLine = new LineF(centerPt, onCurvePt);
      var refTangentX = refLine.TangentX;
      var refTangentY = refLine.TangentY;
      // Rebuilds the leader so it starts on the curve and continues in the centre-to-curve
      // direction. Its far end is then taken at PointAt(2 × offset) along that line.
      refLine = new LineF(refLine.End, refLine.End + new SizeF(refTangentX, refTangentY));
      refLine = new LineF(refLine.Start, refLine.PointAt(2.0f * offset));
      // If the leader ends left of its start, the 10-pixel horizontal tail and the label extend to
      // the left; otherwise they extend to the right.
      var leftward = refLine.X0 > refLine.X1;
      var textLine = new LineF(refLine.End, leftward ? refLine.End.Move(-10.0f, 0.0f) : refLine.End.Move(+10.0f, 0.0f));
      this.Dots =
      [
        refLine.Start
      ];
      this.Lines =
      [
        refLine,
        textLine.Extend(0.0f, -2.0f)
      ];
      // The box spans the text width from the tail end and reaches half the text height on each
      // side of the tail's line.
      var textBounds = StandardFonts.Sans().MeasureString(goal.Value.Text);
      if (leftward)
        this.TextBox = new AngledRectangleF(new LineF(textLine.End.Move(-textBounds.Width, 0.0f), textLine.End), textBounds.Height / 2.0f, textBounds.Height / 2.0f);
      else
        this.TextBox = new AngledRectangleF(new LineF(textLine.End, textLine.End.Move(textBounds.Width, 0.0f)), textBounds.Height / 2.0f, textBounds.Height / 2.0f);
      this.TextBox = this.TextBox.Upright;
      return true;
    }
    return false;
  }

  [MethodImpl(MethodImplOptions.AggressiveInlining)]
  private bool UpdateLocationGoal(ConstraintSystem system, LocationGoal goal, float offset, Func<Point2d, PointF> map)
  {
    var content = goal.Value.Text;
    // An empty label or a missing node clears all cached dots, arcs and lines and returns false.
    // Location dimensions never set Dots on success.
    if (!string.IsNullOrWhiteSpace(content) && system.FindNode(goal.Node, out var node) >= 0)
    {
      var location = node!.Location;
      if (location.IsValid)
      {
        var pt = map(location);
        // The leader runs diagonally from 4 pixels up-right of the node. For example, offset 30
        // ends it 30 right and 30 up in screen coordinates; a negative offset ends it left and
        // down, which makes it leftward.
        var refLine = new LineF(pt.Move(+4.0f, -4.0f), pt.Move(offset, -offset));
        var leftward = refLine.X0 > refLine.X1;
        var textLine = new LineF(refLine.End, leftward ? refLine.End.Move(-10.0f, 0.0f) : refLine.End.Move(+10.0f, 0.0f));
        this.Lines =
        [
          refLine,
          textLine.Extend(0.0f, -2.0f)
        ];
        var textBounds = StandardFonts.Sans().MeasureString(content);
        if (leftward)
          this.TextBox = new AngledRectangleF(new LineF(textLine.End.Move(-textBounds.Width, 0.0f), textLine.End), textBounds.Height / 2.0f, textBounds.Height / 2.0f);
        else
          this.TextBox = new AngledRectangleF(new LineF(textLine.End, textLine.End.Move(textBounds.Width, 0.0f)), textBounds.Height / 2.0f, textBounds.Height / 2.0f);
        this.TextBox = this.TextBox.Upright;
        return true;
      }
    }
    this.Dots = null;
    this.Arcs = null;
    this.Lines = null;
    return false;
  }

  /// <summary>
  /// Returns true only when the label fits with 2 × Extend to spare. In that case lineA and lineB
  /// are the two pieces on either side of the text.
  /// </summary>
  private static bool FitLabelIntoLine(LineF baseLine, string label, out LineF lineA, out LineF lineB, out AngledRectangleF textBox)
  {
    if (string.IsNullOrWhiteSpace(label))
    {
      lineA = baseLine;
      lineB = baseLine;
      textBox = new AngledRectangleF();
      return false;
    }
    var textBounds = StandardFonts.Sans().MeasureString(label);
    var targetLength = baseLine.Length;
    if (textBounds.Width < targetLength - Extend * 2)
    {
      // Cuts each piece back from the inner end. Example: length 100 and text width 40 give gap =
      // -0.5 × 140 - 2 = -72, leaving two 28-pixel pieces around a 44-pixel opening, which is the
      // text width plus 4.
      var gap = -0.5f * (targetLength + textBounds.Width) - 2.0f;
      lineA = baseLine.Extend(0.0f, gap);
      lineB = baseLine.Extend(gap, 0.0f);
      textBox = new AngledRectangleF(new LineF(lineA.End, lineB.Start), textBounds.Height / 2.0f, textBounds.Height / 2.0f);
      textBox = textBox.Upright;
      return true;
    }
    else
    {
      // The label is too long, so the box runs along the line extended by half the overflow at
      // each end and is moved sideways by the text height. Example: length 50 and width 70 give
      // delta 10. The false result makes the caller keep the single line.
      var delta = 0.5f * (textBounds.Width - targetLength);
      lineA = baseLine;
      lineB = LineF.Unset;
      var overshoot = baseLine.Extend(delta, delta);
      overshoot = overshoot.Move(-overshoot.TangentY * textBounds.Height, +overshoot.TangentX * textBounds.Height);
      textBox = new AngledRectangleF(overshoot, textBounds.Height / 2.0f, textBounds.Height / 2.0f);
      textBox = textBox.Upright;
      return false;
    }
  }

  /// <summary>
  /// Same contract as FitLabelIntoLine, but for arcs. A blank label returns false with an empty
  /// text box, so Draw shows no text.
  /// </summary>
  private static bool FitLabelIntoArc(ArcF baseArc, string label, out ArcF arcA, out ArcF arcB, out AngledRectangleF textBox)
  {
    if (string.IsNullOrWhiteSpace(label))
    {
      arcA = baseArc;
      arcB = ArcF.Unset;
      textBox = new AngledRectangleF();
      return false;
    }
    var textBounds = StandardFonts.Sans().MeasureString(label);
    var gap = textBounds.Width + 4.0f;
    var mid = baseArc.Start + 0.5f * baseArc.Sweep;
    // The label fits only if its width is under 1.25 times the radius and under 0.85 times the arc
    // length.
    if (textBounds.Width < 1.25f * baseArc.Radius && textBounds.Width < 0.85f * baseArc.Length)
    {
      // Half the angular opening is asin(half chord / radius), with the sign of the sweep.
      // Example: R=100 and width 46 give chord 50, asin(0.25) ≈ 14.48°, and cuts at mid ± 14.48°.
      var angularGap = Math.Sign(baseArc.Sweep) * Math.Asin(0.5f * gap / baseArc.Radius);
      var deltaAngle = (float)(angularGap * 180.0 / Math.PI);
      var leftCut = mid - deltaAngle;
      var rightCut = mid + deltaAngle;
      arcA = new ArcF(baseArc.Centre, baseArc.Radius, baseArc.Start, leftCut - baseArc.Start);
      // arcB reuses arcA's sweep. Because the cuts are symmetric about mid, it starts at rightCut
      // and ends exactly at the original arc end.
      arcB = new ArcF(baseArc.Centre, baseArc.Radius, rightCut, leftCut - baseArc.Start);
      var textArcA = arcA;
      // The text chord joins the inner cut ends at a radius 1.5 larger, and the box is centred on
      // that chord.
      textArcA.Radius += 1.5f;
      var textArcB = arcB;
      textArcB.Radius += 1.5f;
      var textLine = new LineF(textArcA.PointAt(arcA.Start + arcA.Sweep), textArcB.PointAt(arcB.Start));
      textBox = new AngledRectangleF(textLine, textBounds.Height / 2.0f, textBounds.Height / 2.0f);
      textBox = textBox.Upright;
      return true;
    }
    else
    {
      // From the centre through the arc midpoint. Below, a 0.02-wide segment across this radius,
      // half a text height beyond the arc, is extended by half the text width at each end. This
      // lays the box tangent to the arc, just outside it.
      var radius = new LineF(baseArc.Centre, baseArc.PointAt(mid));
      var overshoot = new LineF(
        radius.End.Move(
          0.5f * textBounds.Height * radius.TangentX + 0.01f * radius.TangentY,
          0.5f * textBounds.Height * radius.TangentY - 0.01f * radius.TangentX),
        radius.End.Move(
          0.5f * textBounds.Height * radius.TangentX - 0.01f * radius.TangentY,
          0.5f * textBounds.Height * radius.TangentY + 0.01f * radius.TangentX));
      overshoot = overshoot.Extend(0.5f * textBounds.Width, 0.5f * textBounds.Width);
      arcA = baseArc;
      // arcB stays default and the result is false, so the caller draws the whole offset arc.
      arcB = default;
      textBox = new AngledRectangleF(overshoot, textBounds.Height / 2.0f, textBounds.Height / 2.0f);
      textBox = textBox.Upright;
      return false;
    }
  }

  /// <summary>
  /// Tests whether the given point is on this dimension's text label.
  /// </summary>
  /// <param name="point">The point to test.</param>
  /// <returns><see langword="true"/> if the label contains the given point,
  /// otherwise <see langword="false"/>.</returns>
  public bool IsOnLabel(PointF point)
  {
    return TextBox.Contains(point);
  }

  /// <summary>
  /// Finds which character of a numeric label lies under the point and returns its place value. It
  /// walks the measured character widths from the start of the box mid line. Example for "12.34":
  /// '1' gives 10, '2' gives 1, both '.' and '3' give 0.1, and '4' gives 0.01. Non-numeric values
  /// and points past the text return false.
  /// </summary>
  public bool IsOnLabel(PointF point, out decimal increment)
  {
    increment = new decimal();
    if (!TextBox.Contains(point))
      return false;
    if (this.Goal.Value.Type == ValueKind.Number)
    {
      var midLine = TextBox.MidLine;
      var start = midLine.Start;
      var target = midLine.ClosestPoint(point, true);
      var distance = start.Distance(target);
      var text = this.Goal.Value.Text;
      var sections = StandardFonts.Sans().MeasureCharacterRanges(text);
      var index = -1;
      for (var i = 0; i < sections.Length; i++)
      {
        if (distance <= sections[i].Width)
        {
          index = i;
          break;
        }
        distance -= sections[i].Width;
      }
      if (index >= 0)
      {
        var dot = text.IndexOf('.');
        if (dot < 0) dot = text.Length;
        if (index < dot)
          increment = Convert.ToDecimal(Math.Pow(10, dot - index - 1));
        else if (index == dot)
          increment = 0.1m;
        else
          increment = Convert.ToDecimal(Math.Pow(10, dot - index));
      }
    }
    return increment != decimal.Zero;
  }

  /// <summary>
  /// Asks for new value text. It returns false on cancel, unchanged text, unparsable text, or a
  /// value of the wrong kind: a Number for a location goal, or a Coordinate for any other goal. In
  /// the wrong-kind case, value is still set when false is returned.
  /// </summary>
  public bool EditValue(out Value? value)
  {
    value = default;
    string caption, message;
    switch (this.Goal)
    {
      case WidthGoal:
        caption = "Width Expression";
        message = "Type a numeric constant or expression to set the width.";
        break;
      case HeightGoal:
        caption = "Height Expression";
        message = "Type a numeric constant or expression to set the height.";
        break;
      case LengthGoal:
        caption = "Length Expression";
        message = "Type a numeric constant or expression to set the length.";
        break;
      case RadiusGoal:
        caption = "Radius Expression";
        message = "Type a numeric constant or expression to set the radius.";
        break;
      case LocationGoal:
        caption = "Location Expression";
        message = "Type a coordinate or expression to set the location.";
        break;
      default:
        return false;
    }
    if (!Rhino.UI.Dialogs.ShowEditBox(caption, message, this.Goal.Value.Text, false, out string result) || string.Equals(this.Goal.Value.Text, result))
      return false;
    value = Value.Create(result);
    if (value is null)
      return false;
    if (this.Goal is LocationGoal)
    {
      if (value.Type == ValueKind.Number)
        return false;
    }
    else
    {
      if (value.Type == ValueKind.Coordinate)
        return false;
    }
    return true;
  }

  /// <summary>
  /// Tests whether the given point is on this visual.
  /// </summary>
  /// <param name="point">The point to test.</param>
  /// <returns><see langword="true"/> if any part of the visual contains the given point
  /// within a few pixels of tolerance; otherwise, <see langword="false"/>.</returns>
  [MethodImpl(MethodImplOptions.AggressiveInlining)]
  public bool Pick(PointF point)
  {
    // Tests the label box first, then lines and arcs within 4 pixels, then dots within 6 pixels.
    if (TextBox.Contains(point))
      return true;
    if (this.Lines is not null)
    {
      foreach (var line in this.Lines)
      {
        if (point.Distance(line.ClosestPoint(point, true)) < 4.0f)
          return true;
      }
    }
    if (this.Arcs is not null)
    {
      foreach (var arc in this.Arcs)
      {
        if (point.Distance(arc.ClosestPoint(point)) < 4.0f)
          return true;
      }
    }
    if (this.Dots is  not null)
    {
      foreach (var dot in this.Dots)
      {
        if (point.Distance(dot) < 6.0f)
          return true;
      }
    }
    return false;
  }

  /// <summary>
  /// Draw a visual with a graphic.
  /// </summary>
  /// <param name="graphics">The graphics object.</param>
  /// <param name="edge">The edge color.</param>
  [MethodImpl(MethodImplOptions.AggressiveInlining)]
  public void Draw(Graphics graphics, Color edge)
  {
    // Draws lines and arcs with a 2-pixel pen and dots as radius-4 circles. The label is drawn in
    // a colour darkened by 0.30, centred and angled on TextBox, and only when the text is not
    // blank and the box is not empty.
    var font = StandardFonts.Sans();
    using (var pen = new Pen(edge, 2.0f))
    {
      if (this.Lines is not null)
      {
        for (var i = 0; i < Lines.Length; i++)
          graphics.DrawLine(pen, Lines[i]);
      }
      if (this.Arcs is not null)
      {
        foreach (var arc in this.Arcs)
          graphics.DrawArc(pen, arc);
      }
    }
    if (this.Dots is not null)
    {
      foreach (var dot in this.Dots)
        graphics.FillCircle(edge, new CircleF(dot, 4.0f));
    }
    var content = this.Goal.Value.Text;
    if (!string.IsNullOrWhiteSpace(content) && !TextBox.IsEmpty)
      graphics.DrawAngledText(font, edge.Darken(0.30f), content, TextAnchor.CentreMiddle, TextBox.Centre, TextBox.Angle);
  }
}
