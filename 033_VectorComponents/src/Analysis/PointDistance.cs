/*
 * Reads two points, each defaulting to the world origin, and outputs their straight-line distance
 * as one number. Process stops without setting the output when either point can't be read.
 */
using Grasshopper2.Components;
using Grasshopper2.Extensions;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using GrasshopperIO;
using Rhino.Geometry;

namespace VectorComponents.Analysis;

/// <summary>Computes the Euclidean distance between two points using <see cref="Point3d.DistanceTo"/>.</summary>
[IoId("00000000-E9E2-4AB0-B3DE-831B9AFBE05A")]
[Author("MarkT")]
public sealed class PointDistance : Component
{
    /// <summary>Constructs the component with its <see cref="Nomen"/> fields.</summary>
    public PointDistance()
        : base(new Nomen("Distance", "Compute the Euclidean distance between two points.", "Vector", "Point", 2, Rank.Obscure))
    {
    }

    /// <summary>Serialization constructor.</summary>
    public PointDistance(IReader reader)
        : base(reader)
    {
    }

    /// <inheritdoc />
    protected override void AddInputs(InputAdder inputs)
    {
        // Both defaults are the origin, so with nothing wired the output is 0.
        inputs.AddPoint("First Point", "Pa", "First point for distance calculation.", Grasshopper2.Parameters.Access.Item)
            .Set(Point3d.Origin);
        inputs.AddPoint("Second Point", "Pb", "Second point for distance calculation.", Grasshopper2.Parameters.Access.Item)
            .Set(Point3d.Origin);
    }

    /// <inheritdoc />
    protected override void AddOutputs(OutputAdder outputs)
    {
        outputs.AddNumber("Distance", "Ds", "Distance between points.");
    }

    /// <inheritdoc />
    protected override void Process(IDataAccess access)
    {
        // A failed read returns before SetItem, leaving the Distance output unset for this
        // iteration rather than emitting a number.
        if (!access.GetItem(0, out Point3d pointA))
        {
            return;
        }
        if (!access.GetItem(1, out Point3d pointB))
        {
            return;
        }

        // Euclidean distance, for example (0,0,0) to (3,4,0) gives sqrt(9 + 16 + 0) = 5.
        double distance = pointA.DistanceTo(pointB);
        access.SetItem(0, distance);
    }
}
