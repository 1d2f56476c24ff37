namespace Grasshopper2.Types.Constraints.Consol;

/// <summary>A free entity the solver positions.</summary>
internal sealed class Point : Entity
{
    /// <summary>Declares a point it owns the slots of.</summary>
    internal Point(ID id, int x, int y)
        : base(id)
    {
        // X and Y are slot indices into the value vector, not coordinates; the solver reads and
        // moves the values there.
        X = x;
        Y = y;
    }

    /// <summary>The slot of the h-coordinate.</summary>
    public int X { get; }

    /// <summary>The slot of the v-coordinate.</summary>
    public int Y { get; }

    /// <inheritdoc/>
    internal override System.Collections.Generic.IEnumerable<int> Slots
    {
        get
        {
            // X comes before Y, and callers pairing slots with coordinates rely on that order.
            yield return X;
            yield return Y;
        }
    }
}
