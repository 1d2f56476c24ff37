/*
 * Measures the distance between two n-dimensional points under a metric chosen through an integer
 * input that is bound to the DistanceMetric enumeration. Each point's coordinates are handed to
 * that metric as plain arrays, and the single result goes to the only output.
 */
using Grasshopper2.Components;
using Grasshopper2.Extensions;
using static Grasshopper2.Maths;
using Grasshopper2.Types.Coordinates;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using GrasshopperIO;
using Rhino.Geometry;

namespace VectorComponents.Analysis;

/// <summary>Computes the distance between two points under a caller-selected metric.</summary>
[IoId("00000000-4217-470F-9114-6D29CED4257B")]
[Author("MarkT")]
public sealed class PointDistanceMetric : Component
{
    /// <summary>Constructs the component with its <see cref="Nomen"/> fields.</summary>
    public PointDistanceMetric()
        : base(new Nomen("Distance With Metric", "Compute the distance between two coordinates using a specific metric.", "Vector", "Point", 2, Rank.Normal))
    {
    }

    /// <summary>Serialization constructor.</summary>
    public PointDistanceMetric(IReader reader)
        : base(reader)
    {
    }

    /// <inheritdoc />
    protected override void AddInputs(InputAdder inputs)
    {
        inputs.AddNPoint("First Point", "Pa", "First n-point for distance calculation.", Grasshopper2.Parameters.Access.Item)
            .Set(new NPoint(0, 0, 0));
        // The defaults differ by one on every axis, so the two unwired inputs are distinct points
        // rather than coinciding.
        inputs.AddNPoint("Second Point", "Pb", "Second n-point for distance calculation.", Grasshopper2.Parameters.Access.Item)
            .Set(new NPoint(1, 1, 1));
        // SetEnum ties this integer input to the enumeration's members, starting at its default
        // value, and the value is read back below as a DistanceMetric.
        inputs.AddInteger("Metric", "M", "Distance metric.", Grasshopper2.Parameters.Access.Item)
            .SetEnum(default(DistanceMetric));
    }

    /// <inheritdoc />
    protected override void AddOutputs(OutputAdder outputs)
    {
        outputs.AddNumber("Distance", "Ds", "Distance between points as measured by the given metric.");
    }

    /// <inheritdoc />
    protected override void Process(IDataAccess access)
    {
        if (!access.GetItem(0, out NPoint pointA))
        {
            return;
        }
        if (!access.GetItem(1, out NPoint pointB))
        {
            return;
        }
        // If any of the three reads fails, the method returns before SetItem, so the output stays
        // unset for this iteration.
        if (!access.GetItem(2, out DistanceMetric metric))
        {
            return;
        }

        // ToArray turns each NPoint into its coordinates, so the metric works on raw coordinate
        // arrays rather than on NPoint values.
        double distance = metric.Distance(pointA.ToArray(), pointB.ToArray());
        access.SetItem(0, distance);
    }
}
