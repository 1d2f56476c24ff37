/*
 * Casts a segment from a start point along a span vector and shortens it wherever it reaches the
 * sphere around a cloud point. Span and radius are fields. The span is sampled at the start point,
 * and the radius is sampled at each cloud point, so the thickness can vary across space. Process
 * walks the cloud once and pulls the segment's end back on every hit. It outputs the final segment
 * and the index of the last point that shortened it, or -1.
 */
using Rhino;
using Grasshopper2.Components;
using GrasshopperIO;
using Rhino.Geometry;
using System;
using Grasshopper2.Types.Fields;
using Grasshopper2.Types;
using Grasshopper2.UI;
using Grasshopper2.Data;
using Grasshopper2.Extensions;
using Rhino.Geometry.Intersect;

namespace CurveComponents.Lines;

/// <summary>
/// C# Component that returns a line to the boundary of a point cloud.
/// </summary>
[IoId("00000000-4ae1-48be-9c60-d9755208f84a")]
[Author("ObleDor")]
public sealed class Line2Cloud : Component
{
    /// <summary>
    /// Create a new instance of the component.
    /// </summary>
    public Line2Cloud()
      : base(new Nomen("Line Into Cloud", "Create a line which terminates when it first hits the boundary of a point cloud.", "Curve", "Line", 1, Rank.Normal))
    {
    }

    /// <summary>
    /// Used only for deserialization. Do not use.
    /// </summary>
    public Line2Cloud(IReader reader)
      : base(reader)
    {
    }

    /// <inheritdoc/>
    protected override void AddInputs(InputAdder inputs)
    {
        inputs.AddPoint("Point", "Pt", "Line start point.", Access.Item).Set(Point3d.Origin);
        inputs.AddField("Span", "Sp", "Line span vector. Output lines will never be longer than the span vector.", Access.Item).Set(Vector3d.ZAxis);

        // The default cloud is 100 random points with x and y in [-1, 1] and z in [2, 4]. This
        // places it ahead of the default start at the origin along the default +Z span.
        var random = Grasshopper2.Types.Random.RandomEngine.Default.CreateInstance();
        var cloud = new Point3d[100];
        for (int i = 0; i < cloud.Length; ++i)
            cloud[i] = new Point3d(random.NextDouble(-1, 1), random.NextDouble(-1, 1), random.NextDouble(2, 4));

        inputs.AddPoint("Cloud", "Cl", "Point cloud.", Access.Twig).Set(cloud);
        inputs.AddField("Radius", "Rd", "Cloud thickness around each point.", new UiNumber(2, 0.25M, 0.1M, 100));
    }

    /// <inheritdoc/>
    protected override void AddOutputs(OutputAdder outputs)
    {
        outputs.AddLine("Line", "Ln", "Line from start point to cloud boundary.");
        outputs.AddInteger("Index", "Ix", "Index of point in cloud which was hit.");
    }

    /// <inheritdoc/>
    protected override void Process(IDataAccess access)
    {
        access.GetItem(0, out Point3d a);
        access.GetItem(1, out Field span);
        access.GetTwig(2, out Twig<Point3d> cloud);
        access.GetItem(3, out Field radius);

        // The sampled vector gives both the direction and the maximum length of the segment. A
        // zero vector would give a degenerate line, so it is rejected.
        var direction = span.VectorAt(a);
        if (direction.IsZero)
        {
            access.AddError("Zero length span.", $"The '{access.NameIn(1)}' input yielded a zero length span vector.");
            return;
        }

        // This stays -1 when no sphere touches the segment.
        int hit = -1;
        // The segment is modified in place. Each later point is therefore tested only against the
        // already shortened segment.
        var looker = new Line(a, direction);
        for (int i = 0; i < cloud.LeafCount; ++i)
        {
            if (cloud.NullAt(i))
                continue;

            var center = cloud.ItemAt(i);
            // Points whose sampled thickness is zero or negative have no sphere and are skipped.
            var thickness = radius.ScalarAt(center);
            if (thickness <= 0.0)
                continue;

            // The closest point is limited to the current finite segment. With the start at the
            // origin and the segment along +Z, a point at (0.5, 0, 5) with radius 1 gives a
            // closest point of (0, 0, 5). The distance is 0.5, which is at most 1, so it counts as
            // a hit.
            var closer = looker.ClosestPoint(center, limitToFiniteSegment: true);
            if (closer.DistanceTo(center) <= thickness)
            {
                // Move the end point to where the line enters the sphere around this point.
                var unbounded = Intersection.LineSphere(looker, new Sphere(center, thickness), out Point3d p1, out Point3d p2);
                // If the intersection reports no points, the closest point found above is kept as
                // the new end.
                if (unbounded != LineSphereIntersection.None)
                    closer = p1;

                hit = i;
                looker.To = closer;
            }
        }

        access.SetItem(0, looker);
        access.SetItem(1, hit);
    }
}
