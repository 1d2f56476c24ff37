/*
 * Describes a circle by a centre point and a separate radius slot; the centre is its only
 * fragment.
 */
namespace Grasshopper2.Types.Constraints.Consol;

using System.Collections.Generic;

/// <summary>
/// A circle - a radius about a centre point.
/// </summary>
internal sealed class Circle : Entity
{
    internal Circle(ID id, Point centre, int radius)
        : base(id)
    {
        Centre = centre;
        Radius = radius;
    }

    public Point Centre { get; }
    public int Radius { get; }

    /// <summary>
    /// Yields the centre's two coordinate slots, then the radius slot, so a circle contributes
    /// three slots.
    /// </summary>
    internal override IEnumerable<int> Slots
    {
        get
        {
            yield return Centre.X;
            yield return Centre.Y;
            yield return Radius;
        }
    }

    public override IEnumerable<Entity> Fragments
    {
        get
        {
            yield return Centre;
        }
    }
}
