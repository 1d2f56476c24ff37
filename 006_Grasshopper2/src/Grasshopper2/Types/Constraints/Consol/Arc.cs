namespace Grasshopper2.Types.Constraints.Consol;

using System.Collections.Generic;
using System.Collections.Immutable;
using Constraints;

/// <summary>
/// A circular arc - a radius and a sweep from a start point to an end, on the circle about a centre point.
/// </summary>
internal sealed class Arc : Entity
{
    /// <summary>
    /// The arc carries its own OnArcCircle constraint, which adds equation rows to any sketch that
    /// holds it.
    /// </summary>
    internal Arc(ID id, Point centre, Point start, Point end)
        : base(id)
    {
        Centre = centre;
        Start = start;
        End = end;
        Constraints = ImmutableArray.Create<Constraint>(
            new OnArcCircle(this));
    }

    public Point Centre { get; }
    public Point Start { get; }
    public Point End { get; }

    /// <summary>
    /// The slot order is centre, start, end, each as X then Y; this gives six unknowns, and the
    /// radius is not stored as a separate slot.
    /// </summary>
    internal override IEnumerable<int> Slots
    {
        get
        {
            yield return Centre.X;
            yield return Centre.Y;
            yield return Start.X;
            yield return Start.Y;
            yield return End.X;
            yield return End.Y;
        }
    }

    /// <summary>
    /// The three points are exposed as pieces of the arc, so they can be hit and labelled on their
    /// own.
    /// </summary>
    public override IEnumerable<Entity> Fragments
    {
        get
        {
            yield return Centre;
            yield return Start;
            yield return End;
        }
    }

    public override ImmutableArray<Constraint> Constraints { get; }
}
