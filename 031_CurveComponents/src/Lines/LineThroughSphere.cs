using Rhino;
using Grasshopper2.Components;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry.Intersect;
using Rhino.Geometry;

namespace CurveComponents.Lines;

/// <summary>
/// C# Component that returns the section of a larger line that passes through the interior of a sphere.
/// </summary>
[IoId("00000000-09a7-4081-9574-d7698bf98f27")]
[Author("ObleDor")]
public sealed class LineThroughSphere : Component
{
    /// <summary>
    /// Create a new instance of the component.
    /// </summary>
    public LineThroughSphere()
      : base(new Nomen("Line Through Sphere", "Create a line through the interior of a sphere.", "Curve", "Line", 3, Rank.Normal))
    {
    }

    /// <summary>
    /// Used only for deserialization. Do not use.
    /// </summary>
    public LineThroughSphere(IReader reader)
      : base(reader)
    {
    }

    /// <inheritdoc/>
    protected override void AddInputs(InputAdder inputs)
    {
        inputs.AddLine("Guide", "Gd", "Guiding line.", Access.Item).Set(new Line(-3, 0, 0, -2, 0, 0));
        inputs.AddSphere("Sphere", "Sp", "Sphere to intersect.", Access.Item).Set(new Sphere(Plane.WorldXY, 1.0));
    }

    /// <inheritdoc/>
    protected override void AddOutputs(OutputAdder outputs)
    {
        outputs.AddLine("Line", "Ln", "Line through the interior of the sphere.");
    }

    /// <inheritdoc/>
    protected override void Process(IDataAccess access)
    {
        access.GetItem(0, out Line line);
        access.GetItem(1, out Sphere sphere);

        // Intersection.LineSphere treats the guide as an infinite line, so the result can extend
        // past the guide's own endpoints; the default guide from x=-3 to x=-2 still yields the
        // chord from x=-1 to x=1.
        var unbounded = Rhino.Geometry.Intersect.Intersection.LineSphere(line, sphere, out Point3d p1, out Point3d p2);
        if (unbounded == LineSphereIntersection.None)
        {
            // Check if the line closest point is on the sphere, and we are basically just missing because of numerical imprecision.
            var closestPointOnLine = line.ClosestPoint(sphere.Center, false);
            var correction = sphere.ClosestPoint(closestPointOnLine);
            // The tolerance is absolute in model units, so large spheres or large coordinates may
            // miss this rescue and report disjoint input.
            if (closestPointOnLine.DistanceTo(correction) < 0.000001)
            {
                p1 = correction;
                p2 = correction;
            }
            else
            {
                access.AddWarning("Disjoint Input", "Guide line does not intersect with the sphere.");
                return;
            }
        }

        // A near-zero length chord is still output as a degenerate line, with only a warning
        // attached.
        if (p1.DistanceTo(p2) < 0.000000000001)
            access.AddWarning("Tangent Input", "Guide line is tangent to the sphere and only intersects in a single location.");

        access.SetItem(0, new Line(p1, p2));
    }
}
