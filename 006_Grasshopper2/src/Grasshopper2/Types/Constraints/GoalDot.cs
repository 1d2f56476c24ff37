using Eto.Drawing;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.Types.Constraints.Goals;

namespace Grasshopper2.Types.Constraints;

/// <summary>
/// Represents a user interface element for constraint goal.
/// </summary>
internal sealed class GoalDot
{
  /// <summary>
  /// The edge referenced by the goal.
  /// </summary>
  public readonly Edge Edge;
  /// <summary>
  /// The constraint goal connected to this dot.
  /// </summary>
  public readonly Goal Goal;
  /// <summary>
  /// The disc shape of this dot.
  /// </summary>
  public CircleF Disc;

  /// <summary>
  /// Represents a user interface element for constraint goal.
  /// </summary>
  public GoalDot(Goal goal, Edge edge)
  {
    this.Goal = goal ?? throw new ArgumentNullException(nameof(goal));
    this.Edge = edge;
    // Zero radius keeps the dot out of hit tests until a real disc is assigned.
    this.Disc = new CircleF(PointF.Empty, 0.0f);
  }

  /// <summary>
  /// Draw this goal dot.
  /// </summary>
  public void Draw(Graphics graphics, Color fill)
  {
    graphics.FillCircle(fill, this.Disc);
    var context = new UI.Icon.IconContext(Context.CreateFromGraphics(graphics, fill), this.Disc.Bounds, fill);
    this.Goal.Icon.Draw(context);
  }

  /// <summary>
  /// Draw a line between the two given goal visuals.
  /// </summary>
  /// <param name="graphics">The canvas surface.</param>
  /// <param name="edge">The edge colour.</param>
  /// <param name="other">Other goal dot</param>
  public void DrawConnection(Graphics graphics, Color edge, GoalDot other)
  {
    // Connection width equals the disc radius, so links scale with the dots.
    using (var pen = new Pen(edge, this.Disc.Radius))
    {
      pen.LineCap = PenLineCap.Round;
      graphics.DrawLine(pen, this.Disc.Centre, other.Disc.Centre);
    }
  }

  /// <summary>
  /// Tests whether the given circle intersects this goal dot's disc.
  /// </summary>
  /// <param name="circle">The circle to test.</param>
  /// <returns><see langword="true"/> if the discs intersect, otherwise <see langword="false"/>.</returns>
  public bool Intersects(CircleF circle)
  {
    if (this.Disc.Radius <= 0.0)
      return false;
    // Reducing the radius sum by 1 px means discs only touching or overlapping by under a pixel do
    // not count as intersecting.
    var R = this.Disc.Radius + circle.Radius - 1.0f;
    var D = this.Disc.Centre.Distance(circle.Centre);
    return R > D;
  }
}
