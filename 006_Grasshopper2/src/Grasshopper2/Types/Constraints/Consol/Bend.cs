namespace Grasshopper2.Types.Constraints.Consol;

using System.Collections.Generic;

/// <summary>
/// An arc defined by its two end points and a bulge parameter.
/// </summary>
internal sealed class Bend : Entity
{
    internal Bend(ID id, Point start, Point end, int bulge)
        : base(id)
    {
        Start = start;
        End = end;
        Bulge = bulge;
    }

    /// <summary>The start point of this bend.</summary>
    public Point Start { get; }

    /// <summary>The end point of this bend.</summary>
    public Point End { get; }

    /// <summary>The bulge slot.</summary>
    public int Bulge { get; }

    /// <summary>
    /// The bulge is a slot of its own beside the four end coordinates, so it is solved for like any
    /// other unknown.
    /// </summary>
    internal override IEnumerable<int> Slots
    {
        get
        {
            yield return Start.X;
            yield return Start.Y;
            yield return End.X;
            yield return End.Y;
            yield return Bulge;
        }
    }

    /// <summary>
    /// Only the end points are listed as pieces; the bulge slot has no point of its own here.
    /// </summary>
    public override IEnumerable<Entity> Fragments
    {
        get
        {
            yield return Start;
            yield return End;
        }
    }
}
