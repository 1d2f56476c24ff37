/*
 * Packs one optional constraint for tangent circles into a named tuple. All five inputs may be
 * missing. Process reads them, counts how many are present, and stops with an error unless exactly
 * one was supplied. The supplied value is stored under a single key (Area, Radius, Point, Axis or
 * Curve), and that tuple is sent to the only output.
 */
using Rhino;
using Grasshopper2.Components;
using GrasshopperIO;
using Grasshopper2.Types;
using Grasshopper2.Data;
using Grasshopper2.UI;
using Rhino.Geometry;
using Grasshopper2.Parameters.Standard;

namespace CurveComponents.Lines;

/// <summary>
/// C# Component that creates an additional constraint for tangent circles.
/// </summary>
[IoId("00000000-cc46-4909-8374-36912457d329")]
[Author("ObleDor")]
public sealed class CirclesConstraint : Component
{
    /// <summary>
    /// Create a new instance of the component.
    /// </summary>
    public CirclesConstraint()
      : base(new Nomen("Circles Constraint", "Create an additional constraint for tangent circles.", "Curve", "Conic", 20, Rank.Hidden))
    {
    }

    /// <summary>
    /// Used only for deserialization. Do not use.
    /// </summary>
    public CirclesConstraint(IReader reader)
      : base(reader)
    {
    }

    /// <inheritdoc/>
    protected override void AddInputs(InputAdder inputs)
    {
        inputs.AddNumber("Radius", "Rd", "Radius constraint.", Access.Item, Requirement.MayBeMissing);
        inputs.AddNumber("Area", "Ar", "Area constraint.", Access.Item, Requirement.MayBeMissing);
        inputs.AddPoint("Point", "Pt", "Point coincidence constraint.", Access.Item, Requirement.MayBeMissing);
        inputs.AddLine("Line", "Ln", "Circle centre on axis constraint.", Access.Item, Requirement.MayBeMissing);
        inputs.AddCurve("Curve", "Cr", "Circle centre on curve constraint.", Access.Item, Requirement.MayBeMissing);
    }

    /// <inheritdoc/>
    protected override void AddOutputs(OutputAdder outputs)
    {
        outputs.AddTuple("Constraint", "Cs", "Additional constraint for tangent circles.");
    }

    /// <inheritdoc/>
    protected override void Process(IDataAccess access)
    {
        // Inputs are read by index, so these indices must follow the order in AddInputs: 0 radius,
        // 1 area, 2 point, 3 line, 4 curve.
        var hasArea = access.GetItem(1, out double area);
        var hasRadius = access.GetItem(0, out double radius);
        var hasPoint = access.GetItem(2, out Point3d point);
        var hasLine = access.GetItem(3, out Line line);
        var hasCurve = access.GetItem(4, out object curveObject);

        // Each present input adds one. For example, radius plus point gives 2 and is rejected,
        // while a lone curve gives 1 and continues.
        var count = (hasArea ? 1 : 0) + (hasRadius ? 1 : 0) + (hasPoint ? 1 : 0) + (hasLine ? 1 : 0) + (hasCurve ? 1 : 0);
        if (count == 0)
        {
            access.AddError("Insuffient Inputs", "One of the constraints must be specified.");
            return;
        }
        if (count > 1)
        {
            access.AddError("Too Many Inputs", "At most one of the constraints may be specified.");
            return;
        }

        // The count check guarantees that only one branch below runs. If the curve cannot be
        // converted, nothing is added and the empty tuple is still set on the output.
        var data = NTuple.Empty;
        if (hasArea)
            data = data.Grow("Area", area);
        else if (hasRadius)
            data = data.Grow("Radius", radius);
        else if (hasPoint)
            data = data.Grow("Point", point);
        else if (hasLine)
            data = data.Grow("Axis", Garden.Pear(line, null));
        else if (hasCurve)
        {
            // The curve input arrives as a plain object and must be converted to a Rhino curve
            // before it is stored.
            var curve = CurveBroker.ToRhinoCurve(curveObject);
            if (curve is not null)
            {
                data = data.Grow("Curve", Garden.Pear(curve, null));
            }
        }

        access.SetItem(0, data);
    }
}
