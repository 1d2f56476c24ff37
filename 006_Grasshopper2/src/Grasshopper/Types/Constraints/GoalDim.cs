/*
 * Builds and draws the on-screen dimension annotation (witness lines, dots, bar or arc, and label
 * box) for one width, height, length, radius or location goal in a constraint editor. Update picks
 * a layout routine by goal type. Each routine looks up the goal's nodes or edge in the
 * ConstraintSystem and maps model points to screen points through the supplied function. It then
 * caches the result in the private Dots, Lines, Arcs and TextBox fields. Pick, both IsOnLabel
 * overloads and Draw only read that cache, so they show the last geometry written by Update. A
 * failed update returns false and, outside the location routine, leaves the earlier cache in
 * place. EditValue is separate from layout: it prompts for new text and parses it into a Value of
 * the kind the goal accepts.
 */
using System;
using System.Linq;
using Eto.Drawing;
using Grasshopper.Extensions;
using Grasshopper.Types.Constraints.Goals;
using Rhino.Geometry;
using Rhino.UI;

namespace Grasshopper.Types.Constraints
{
  /// <summary>
  /// Helper class for working with goal dimensions in the editor.
  /// </summary>
  public sealed class GoalDim
  {
    /// <summary>
    /// These are cached screen-space shapes. They stay null until an Update writes them, and
    /// TextBox keeps its default until then.
    /// </summary>
    private ArcF[] Arcs;
    private LineF[] Lines;
    private PointF[] Dots;
    private AngledRectangleF TextBox;

    /// <summary>
    /// The goal that this dimension is created for.
    /// </summary>
    public readonly GoalWithValue Goal;

    private const int Extend = 8;

    public GoalDim(GoalWithValue goal)
    {
      // The goal is fixed for the lifetime of this object, so the routine that Update picks never
      // changes type.
      this.Goal = goal ?? throw new ArgumentNullException(nameof(goal));
    }

    /// <summary>
    /// Update dimensional geometry from a constraint system.
    /// </summary>
    public bool Update(ConstraintSystem system, float offset, Func<Point2d, PointF> map)
    {
      // A length goal is split by the type of its first edge. Any goal type not listed throws
      // instead of returning false.
      switch (Goal)
      {
        case WidthGoal gdw: return UpdateWidthGoal(system, gdw, offset, map);
        case HeightGoal gdh: return UpdateHeightGoal(system, gdh, offset, map);
        case RadiusGoal gdr: return UpdateRadiusGoal(system, gdr, offset, map);
        case LocationGoal gdl: return UpdateLocationGoal(system, gdl, offset, map);
        case LengthGoal gdlg:
          // Only line edges take the straight routine. Every other edge type goes to the circular
          // routine, which returns false for anything other than a circle or an arc.
          if (gdlg.Edge(0).Type == EdgeType.Line) return UpdateLineLengthGoal(system, gdlg, offset, map);
          else return UpdateCircularLengthGoal(system, gdlg, offset, map);
      }
      throw new ArgumentException("This goal type is not supported.");
    }

    /// <summary>
    /// Lays out a horizontal bar at one fixed Y below or above both nodes, with vertical witness
    /// lines up to it. Returns false, without touching the cache, if either node is missing.
    /// </summary>
    private bool UpdateWidthGoal(ConstraintSystem system, WidthGoal goal, float offset, Func<Point2d, PointF> map)
    {
      if (system.FindNode(goal.Edge(0).NodeA, out Node nodeA) >= 0 &&
          system.FindNode(goal.Edge(0).NodeB, out Node nodeB) >= 0)
      {
        // Get on-screen locations.
        var A = map(nodeA.Location);
        var B = map(nodeB.Location);

        // Create points for extensions.
        float yy;
        // With a negative offset the bar sits |offset| beyond the smaller Y and A is made the
        // right-hand point; otherwise it sits offset beyond the larger Y and A is the left-hand
        // point. For example, A=(10,50), B=(90,30) and offset -20 swap to A=(90,30), B=(10,50),
        // giving yy = 30 - 20 = 10.
        if (offset < 0)
        {
          if (A.X < B.X) Maths.Swap(ref A, ref B);
          yy = Math.Min(A.Y, B.Y) + offset;
        }
        else
        {
          if (A.X > B.X) Maths.Swap(ref A, ref B);
          yy = Math.Max(A.Y, B.Y) + offset;
        }
        // The dots are the feet of the witness lines on the bar. Each witness line below is
        // extended by -8 at the node end and +8 at the dot end, so it starts short of the geometry
        // and runs past the bar.
        Dots = new[]
        {
          new PointF(A.X, yy),
          new PointF(B.X, yy)
        };

        // Create extensions and bar
        Lines = new[]
        {
          new LineF(A, Dots[0]).Extend(-8, +8),
          new LineF(B, Dots[1]).Extend(-8, +8),
          new LineF(Dots[0], Dots[1]),
        };

        // Try to fit text into line.
        if (FitLabelIntoLine(Lines[2], Goal.Value.Text, out LineF arcA, out LineF arcB, out TextBox))
        {
          // When the label fits, the bar is replaced by its two halves with a gap for the text, so
          // Lines grows from three entries to four.
          Lines[2] = arcA;
          Lines = Lines.Append(arcB);
        }

        return true;
      }
      return false;
    }

    /// <summary>
    /// Mirrors the width layout on the X axis, with a vertical bar and horizontal witness lines.
    /// </summary>
    private bool UpdateHeightGoal(ConstraintSystem system, HeightGoal goal, float offset, Func<Point2d, PointF> map)
    {
      if (system.FindNode(goal.Edge(0).NodeA, out Node nodeA) >= 0 &&
          system.FindNode(goal.Edge(0).NodeB, out Node nodeB) >= 0)
      {
        // Get on-screen locations.
        var A = map(nodeA.Location);
        var B = map(nodeB.Location);

        // Create points for extensions.
        float xx;
        // A negative offset puts the bar |offset| right of the larger X; a positive one puts it
        // offset left of the smaller X. For example, A=(40,100), B=(60,20) and offset 15 swap to
        // A=(60,20), B=(40,100), giving xx = 40 - 15 = 25.
        if (offset < 0)
        {
          if (A.Y < B.Y) Maths.Swap(ref A, ref B);
          xx = Math.Max(A.X, B.X) - offset;
        }
        else
        {
          if (A.Y > B.Y) Maths.Swap(ref A, ref B);
          xx = Math.Min(A.X, B.X) - offset;
        }
        this.Dots = new[]
        {
          new PointF(xx, A.Y),
          new PointF(xx, B.Y)
        };

        // Create extensions and bar
        this.Lines = new[]
        {
          new LineF(A, Dots[0]).Extend(-8, +8),
          new LineF(B, Dots[1]).Extend(-8, +8),
          new LineF(Dots[0], Dots[1]),
        };

        // Try to fit text into line.
        if (FitLabelIntoLine(Lines[2], Goal.Value.Text, out LineF arcA, out LineF arcB, out TextBox))
        {
          Lines[2] = arcA;
          Lines = Lines.Append(arcB);
        }

        return true;
      }
      return false;
    }

    /// <summary>
    /// Draws the bar parallel to the segment from A to B, shifted sideways from it.
    /// </summary>
    private bool UpdateLineLengthGoal(ConstraintSystem system, LengthGoal goal, float offset, Func<Point2d, PointF> map)
    {
      if (system.FindNode(goal.Edge(0).NodeA, out Node nodeA) >= 0 &&
          system.FindNode(goal.Edge(0).NodeB, out Node nodeB) >= 0)
      {
        // Get on-screen locations.
        var A = map(nodeA.Location);
        var B = map(nodeB.Location);

        // Create extension lines.
        var edge = new LineF(A, B);
        var tx = edge.TangentX;
        var ty = edge.TangentY;
        // Both branches move the bar by (ty, -tx) times |offset|. The sign of offset therefore
        // does not pick the side; the A-to-B direction does.
        if (offset < 0) edge = edge.Move(-ty * offset, +tx * offset);
        else edge = edge.Move(+ty * offset, -tx * offset);

        Dots = new[]
        {
          edge.Start,
          edge.End
        };

        Lines = new[]
        {
          new LineF(A, Dots[0]).Extend(-8, +8),
          new LineF(B, Dots[1]).Extend(-8, +8),
          edge,
        };
        // Arcs is cleared because the same length dimension may have gone through the circular
        // routine before, which fills Arcs, and a straight layout must not draw or pick those
        // stale arcs.
        Arcs = null;

        // Try to fit text into line.
        if (FitLabelIntoLine(Lines[2], Goal.Value.Text, out LineF arcA, out LineF arcB, out TextBox))
        {
          Lines[2] = arcA;
          Lines = Lines.Append(arcB);
        }

        return true;
      }
      return false;
    }

    private bool UpdateCircularLengthGoal(ConstraintSystem system, LengthGoal goal, float offset, Func<Point2d, PointF> map)
    {
      // Returns the screen angle from origin to target in degrees, in the range -180 to 180.
      float Angle(PointF origin, PointF target)
      {
        var dx = target.X - origin.X;
        var dy = target.Y - origin.Y;
        return (float)(180 / Math.PI * Math.Atan2(dy, dx));
      }

      var edge = goal.Edge(0);
      if (system.FindNode(edge.NodeA, out Node nodeA) >= 0 &&
          system.FindNode(edge.NodeB, out Node nodeB) >= 0)
      {
        // Get on-screen locations.
        var A = map(nodeA.Location);
        var B = map(nodeB.Location);

        // Create extension lines.
        var arc = ArcF.Unset;
        switch (edge.Type)
        {
          case EdgeType.Circle:
            // A circle edge uses NodeA as the centre and NodeB as a point on the rim, with a full
            // 360-degree sweep that starts at the angle toward B.
            arc = new ArcF(A, A.Distance(B), Angle(A, B), +360);
            break;

          case EdgeType.Arc:
            // An arc edge needs its bulge scalar; if the scalar is not found, the method returns
            // false. An arc whose bulge times its on-screen chord is under one unit gets a
            // straight dimension, for example 0.005 × 150 = 0.75.
            if (system.FindScalar(goal.Edge(0).Scalar, out Scalar val) >= 0)
            {
              // Partially determined arcs should get the length dimension on the underlying line
              if (Math.Abs(val.Value) * A.Distance(B) < 1) return UpdateLineLengthGoal(system, goal, offset, map);

              // Curved construction - compute the circular arc.
              var M = map(Curve.ComputeMidPoint(nodeA.Location, nodeB.Location, val.Value));
              arc = ArcF.CreateThreePoint(A, M, B);

            }
            else return false;
            break;

          default:
            return false;
        }

        // A degenerate arc aborts before any cached field is written.
        if (arc.IsEmpty || arc.IsUnset) return false;

        // Offset the arc radially OUTWARDS, regardless of it's orientation.
        offset = Math.Abs(offset);

        // The witness lines run radially outward from both ends of the arc by |offset|, ending at
        // the two dots.
        var start = arc.PointAt(arc.Start);
        var endA = start + offset * (start - arc.Centre).UnitVector;

        var end = arc.PointAt(arc.Start + arc.Sweep);
        var endB = end + offset * (end - arc.Centre).UnitVector;

        this.Dots = new[]
        {
          endA,
          endB,
        };

        this.Lines = new[]
        {
          new LineF(start, endA).Extend(-8, +8),
          new LineF(end, endB).Extend(-8, +8),
        };

        // The dimension arc is the base arc offset by the same |offset| used for the dots.
        arc = arc.Offset(offset);
        if (FitLabelIntoArc(arc, Goal.Value.Text, out ArcF arcA, out ArcF arcB, out TextBox))
        {
          // When the label fits, the arc is split into two pieces around it; otherwise one whole
          // arc is drawn with the label beside its middle.
          this.Arcs = new[] { arcA, arcB };
        }
        else this.Arcs = new[] { arc };

        return true;
      }
      return false;
    }

    private bool UpdateRadiusGoal(ConstraintSystem system, RadiusGoal goal, float offset, Func<Point2d, PointF> map)
    {
      // The leader starts from the curve point at parameter 0.3, measured from the curve's centre.
      var outline = system.EdgeCurve(goal.Edge(0));

      var a = outline.Centre;
      var b = outline.PointAt(0.3);

      if (a.IsValid && b.IsValid)
      {
        // Get on-screen locations.
        var A = map(a);
        var B = map(b);

        // If the centre and that point coincide on screen, B is nudged by (1,-1) so the leader
        // still has a direction.
        if (A.Distance(B) < 1e-6) B = B.Move(1, -1);

        // Create extension lines.
        var edge = new LineF(A, B);
        var tx = edge.TangentX;
        var ty = edge.TangentY;
        // The leader continues the centre-to-B direction beyond B: first a segment one tangent
        // step long, then re-ended at PointAt(2 * offset) along it.
        edge = new LineF(edge.End, edge.End + new SizeF(tx, ty));
        edge = new LineF(edge.Start, edge.PointAt(2 * offset));

        // A leader pointing left gets a 10-unit horizontal hand going left, with the label
        // right-aligned to the hand's end; otherwise both go right.
        var side = edge.X0 > edge.X1;
        var hand = new LineF(edge.End, side ? edge.End.Move(-10, 0) : edge.End.Move(+10, 0));

        // A single dot marks the point on the curve. Arcs is not touched here.
        this.Dots = new[] { edge.Start };
        this.Lines = new[] { edge, hand.Extend(0, -2) };

        // The label box is centred on its baseline, half the text height above and half below.
        var textSize = StandardFonts.Sans().MeasureString(Goal.Value.Text);
        if (side) this.TextBox = new AngledRectangleF(new LineF(hand.End.Move(-textSize.Width, 0), hand.End), textSize.Height / 2, textSize.Height / 2);
        else this.TextBox = new AngledRectangleF(new LineF(hand.End, hand.End.Move(+textSize.Width, 0)), textSize.Height / 2, textSize.Height / 2);
        this.TextBox = this.TextBox.Upright;

        return true;
      }
      return false;
    }

    private bool UpdateLocationGoal(ConstraintSystem system, LocationGoal goal, float offset, Func<Point2d, PointF> map)
    {
      // A blank label makes this routine fail, unlike the others, which still lay out geometry
      // without text.
      var text = Goal.Value.Text;

      if (!string.IsNullOrWhiteSpace(text) && system.FindNode(goal.Node, out Node node) >= 0)
      {
        var point = node.Location;
        if (point.IsValid)
        {
          // Get on-screen locations.
          var P = map(point);

          // Create extension lines.
          var edge = new LineF(P.Move(4, -4), P.Move(offset, -offset));

          // Same hand and label placement as the radius leader. The leader itself starts 4 units
          // diagonally off the node and ends at P + (offset, -offset).
          var side = edge.X0 > edge.X1;
          var hand = new LineF(edge.End, side ? edge.End.Move(-10, 0) : edge.End.Move(+10, 0));

          this.Lines = new[] { edge, hand.Extend(0, -2) };

          var textSize = StandardFonts.Sans().MeasureString(text);
          if (side) this.TextBox = new AngledRectangleF(new LineF(hand.End.Move(-textSize.Width, 0), hand.End), textSize.Height / 2, textSize.Height / 2);
          else this.TextBox = new AngledRectangleF(new LineF(hand.End, hand.End.Move(+textSize.Width, 0)), textSize.Height / 2, textSize.Height / 2);
          this.TextBox = this.TextBox.Upright;

          return true;
        }
      }

      // Only this routine clears the cached shapes on failure; TextBox keeps its last value.
      this.Dots = null;
      this.Arcs = null;
      this.Lines = null;

      return false;
    }

    /// <summary>
    /// Returns true only when the bar is split around the label, with lineA and lineB as the two
    /// pieces. On false, lineA is the whole bar and the label floats beside it.
    /// </summary>
    private static bool FitLabelIntoLine(LineF baseLine, string label, out LineF lineA, out LineF lineB, out AngledRectangleF textBox)
    {
      if (string.IsNullOrWhiteSpace(label))
      {
        lineA = baseLine;
        lineB = baseLine;
        textBox = default;
        return false;
      }

      // The split is used when the label is more than 16 units narrower than the bar. With length
      // 100 and width 40, delta = -0.5 × 140 - 2 = -72, so each piece is 28 long and the gap is
      // 44, the text width plus 4.
      var sz = StandardFonts.Sans().MeasureString(label);

      // The arrow's base length
      var baseLength = baseLine.Length;

      // Extend the line enough on either side, to make a likely-large-enough
      // gap for the text to fit.
      if (sz.Width < baseLength - 16)
      {
        var delta = -0.5f * (baseLength + sz.Width) - 2;

        lineA = baseLine.Extend(0, delta);
        lineB = baseLine.Extend(delta, 0);
        textBox = new AngledRectangleF(new LineF(lineA.End, lineB.Start), sz.Height / 2, sz.Height / 2);
        textBox = textBox.Upright;

        return true;
      }

      // Extend the line just enough to make room for the text.
      var d = 0.5f * (sz.Width - baseLength);
      // If the label is too wide, the text baseline is the bar stretched or shrunk to the text
      // width and shifted one text height sideways. With length 30 and width 50, d = 10, giving a
      // 50-long baseline.
      lineA = baseLine;
      lineB = LineF.Unset;

      var edge = baseLine.Extend(d, d);

      edge = edge.Move(-edge.TangentY * sz.Height, +edge.TangentX * sz.Height);
      textBox = new AngledRectangleF(edge, sz.Height / 2, sz.Height / 2);
      textBox = textBox.Upright;

      return false;
    }

    /// <summary>
    /// Returns true only when the arc is split around the label. The split needs the text narrower
    /// than 1.25 × radius and 0.85 × arc length.
    /// </summary>
    private static bool FitLabelIntoArc(ArcF baseArc, string label, out ArcF arcA, out ArcF arcB, out AngledRectangleF textBox)
    {
      if (string.IsNullOrWhiteSpace(label))
      {
        arcA = baseArc;
        arcB = ArcF.Unset;
        textBox = default;
        return false;
      }

      var sz = StandardFonts.Sans().MeasureString(label);
      var gap = sz.Width + 4;
      var mid = baseArc.Start + 0.5f * baseArc.Sweep;

      // Split the arc in two just big enough to make room for the text
      if (sz.Width < 1.25f * baseArc.Radius && sz.Width < 0.85f * baseArc.Length)
      {
        // The half-gap angle is the one whose chord equals the gap, so a chord of 64 at radius 100
        // gives asin(0.32), about 18.7°. It takes the sign of the sweep so that negative sweeps
        // split correctly.
        var B = Math.Sign(baseArc.Sweep) * Math.Asin(0.5f * gap / baseArc.Radius);
        var delta = (float)(180 / Math.PI * B);
        var offsetA = mid - delta;
        var offsetB = mid + delta;

        arcA = new ArcF(baseArc.Centre, baseArc.Radius, baseArc.Start, +offsetA - baseArc.Start);
        // Both pieces get the same sweep, so arcB ends exactly where the base arc ends: (mid +
        // delta) + (mid - delta - Start) = Start + Sweep.
        arcB = new ArcF(baseArc.Centre, baseArc.Radius, offsetB, offsetA - baseArc.Start);

        // The label baseline joins the inner ends of the two pieces at 1.5 units more radius.
        var bA = arcA; bA.Radius += 1.5f;
        var bB = arcB; bB.Radius += 1.5f;

        var bX = new LineF(bA.PointAt(arcA.Start + arcA.Sweep), bB.PointAt(arcB.Start));
        textBox = new AngledRectangleF(bX, sz.Height / 2, sz.Height / 2);
        textBox = textBox.Upright;

        return true;
      }

      // Place the text beside the arc midpoint.
      var hand = new LineF(baseArc.Centre, baseArc.PointAt(mid));
      // Otherwise a tiny segment, perpendicular to the radius and pushed out half a text height
      // past the arc midpoint, is stretched to the text width to form the baseline. arcB is left
      // as default.
      var edge = new LineF(hand.End.Move(0.5f * sz.Height * hand.TangentX + 0.01f * hand.TangentY, 0.5f * sz.Height * hand.TangentY - 0.01f * hand.TangentX),
          hand.End.Move(0.5f * sz.Height * hand.TangentX - 0.01f * hand.TangentY, 0.5f * sz.Height * hand.TangentY + 0.01f * hand.TangentX));
      edge = edge.Extend(0.5f * sz.Width, 0.5f * sz.Width);

      arcA = baseArc;
      arcB = default;
      textBox = new AngledRectangleF(edge, sz.Height / 2, sz.Height / 2);
      textBox = textBox.Upright;

      return false;
    }

    /// <summary>
    /// Check if this point is on the label of the dimension.
    /// </summary>
    public bool IsOnLabel(PointF point) => TextBox.Contains(point);

    /// <summary>
    /// Check if a point is on the Label, and how to perform a value editing operation.
    /// </summary>
    public bool IsOnLabel(PointF point, out decimal increment)
    {
      // For a numeric value, this finds the character under the point and returns its place value
      // as the step. It returns false outside the box, for non-numeric values, and when the point
      // lies past the last character.
      increment = default;
      if (!TextBox.Contains(point)) return false;

      switch (Goal.Value.Type)
      {
        case ValueKind.Numeric:
          var molten = TextBox.MidLine;
          var offset = (float)molten.Start.Distance(molten.ClosestPoint(point, true));

          // Figure out where this character is.
          var text = Goal.Value.Text;
          var widths = StandardFonts.Sans().MeasureCharacterRanges(text);
          var charIndex = -1;
          for (var i = 0; i < widths.Length; i++)
          {
            // The distance along the label's mid line is used up character by character until it
            // falls within one character's width.
            if (offset <= widths[i].Width) { charIndex = i; break; }
            else offset -= widths[i].Width;
          }

          // Now build up the increment value we need for this character position.
          if (charIndex >= 0)
          {
            var dot = text.IndexOf('.');
            // With no decimal point, the point counts as just after the last character, so in
            // "125" the first character gives a step of 100.
            if (dot < 0) dot = text.Length;

            // For "12.5" the point is at index 2. Characters 0 and 1 give 10 and 1, the point
            // itself gives 0.1, and character 3 gives 10^(2-3) = 0.1.
            if (charIndex < dot) increment = (decimal)Math.Pow(10, dot - charIndex - 1);
            else if (charIndex == dot) increment = 0.1M;
            else increment = (decimal)Math.Pow(10, dot - charIndex);
          }
          break;
      }

      return increment != decimal.Zero;
    }

    /// <summary>
    /// Create an edit value for this dimension.
    /// </summary>
    public bool EditValue(out Value value)
    {
      // Returns false when the goal type has no prompt, the dialog is cancelled, the text is
      // unchanged, or the text does not parse. It also returns false when the kind does not fit: a
      // numeric value for a location, or a coordinate for the others. In that last case value
      // still holds the parsed result, so callers must check the return value.
      value = null;

      string title;
      string prompt;
      switch (Goal)
      {
        case WidthGoal _: title = "Width Expression"; prompt = "Type a numeric constant or expression to set the width."; break;
        case HeightGoal _: title = "Height Expression"; prompt = "Type a numeric constant or expression to set the height."; break;
        case LengthGoal _: title = "Length Expression"; prompt = "Type a numeric constant or expression to set the length."; break;
        case RadiusGoal _: title = "Radius Expression"; prompt = "Type a numeric constant or expression to set the radius."; break;
        case LocationGoal _: title = "Location Expression"; prompt = "Type a coordinate or expression to set the location."; break;

        default: return false;
      }

      if (!Dialogs.ShowEditBox(title, prompt, Goal.Value.Text, false, out string text) || string.Equals(Goal.Value.Text, text))
        return false;

      value = Value.Create(text);
      if (value == null) return false;

      if (Goal is LocationGoal)
      {
        if (value.Type == ValueKind.Numeric) return false;
      }
      else
      {
        if (value.Type == ValueKind.Coordinate) return false;
      }

      return true;
    }

    /// <summary>
    /// Check if a point is picking this dimension.
    /// </summary>
    public bool Pick(PointF point)
    {
      // A hit is anywhere in the label box, within 4 units of any line or arc, or within 6 units
      // of a dot.
      if (TextBox.Contains(point)) return true;

      if (Lines != null)
      {
        foreach (var line in Lines)
        {
          if (point.Distance(line.ClosestPoint(point, true)) < 4) return true;
        }
      }
      if (Arcs != null)
      {
        foreach (var arc in Arcs)
        {
          if (point.Distance(arc.ClosestPoint(point)) < 4) return true;
        }
      }
      if (Dots != null)
      {
        foreach (var dot in Dots)
        {
          if (point.Distance(dot) < 6) return true;
        }
      }
      return false;
    }

    /// <summary>
    /// Draw this dimension into a graphics context.
    /// </summary>
    public void Draw(Graphics graphics, Color edge)
    {
      // Lines and arcs are drawn with a 2-unit pen and dots as filled circles of radius 4, all in
      // the edge colour. The label uses a darker shade, centred on TextBox and rotated to its
      // angle.
      var font = StandardFonts.Sans();

      // Draw edges dimensions
      using (var pen = new Pen(edge, 2))
      {
        if (Lines != null)
        {
          for (var i = 0; i < Lines.Length; i++)
            graphics.DrawLine(pen, Lines[i]);
        }

        if (Arcs != null)
        {
          foreach (var arc in Arcs)
            graphics.DrawArc(pen, arc);
        }
      }

      // Draw dots
      if (Dots != null)
      {
        foreach (var dot in Dots)
          graphics.FillCircle(edge, new CircleF(dot, 4));
      }

      // Draw text
      var txt = Goal.Value.Text;
      // The text is skipped when it is blank or no label box was laid out.
      if (!string.IsNullOrWhiteSpace(txt) && !TextBox.IsEmpty)
        graphics.DrawAngledText(font, edge.Darken(0.3f), txt, TextAnchor.CentreMiddle, TextBox.Centre, TextBox.Angle);
    }
  }
}
