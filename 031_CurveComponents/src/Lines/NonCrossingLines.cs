/*
 * Pairs each point of group A with a distinct point of group B so that the connecting segments do
 * not cross once projected onto a plane. Null points are dropped first. A greedy nearest-neighbour
 * assignment built with a spatial tree gives the starting pairs. After that, any two crossing
 * segments swap their B partners, and this repeats until a full pass finds no crossing. The lines
 * are output in the order of the non-null A points.
 */
using Rhino;
using Grasshopper2.Components;
using GrasshopperIO;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using System;
using Grasshopper2.Types;
using Grasshopper2.Data;
using System.Linq;
using Grasshopper2.Extensions;
using Grasshopper2.UI;

namespace CurveComponents.Lines;

/// <summary>
/// C# Component that connects points between two groups with lines which do not cross.
/// </summary>
[IoId("00000000-0623-4798-887b-c486728fb691")]
[Author("ObleDor")]
public sealed class NonCrossingLines : Component
{
    /// <summary>
    /// Create a new instance of the component.
    /// </summary>
    public NonCrossingLines()
      : base(new Nomen("Non-crossing Lines", "Connect two groups of points with non-crossing lines.", "Curve", "Line", 1, Rank.Normal))
    {
    }

    /// <summary>
    /// Used only for deserialization. Do not use.
    /// </summary>
    public NonCrossingLines(IReader reader)
      : base(reader)
    {
    }

    /// <inheritdoc/>
    protected override void AddInputs(InputAdder inputs)
    {
        // Seeded random points on the unit disc as default inputs.
        var seedGenerator1 = new Random(2);
        // The fixed seeds make the default point sets the same every time the component is
        // created.
        var seedGenerator2 = new Random(3);
        var pointGenerator1 = new Point3d[100];
        var pointGenerator2 = new Point3d[100];
        // Both default sets have 100 points, so they pass the equal-count check in Process.
        for (int i = 0; i < 100; i++)
        {
            pointGenerator1[i] = seedGenerator1.NextPointOnUnitDisc().To3d();
            pointGenerator2[i] = seedGenerator2.NextPointOnUnitDisc().To3d();
        }

        inputs.AddPoint("A Points", "Pa", "First set of points to connect.", Access.Twig).Set(pointGenerator1);
        inputs.AddPoint("B Points", "Pb", "Second set of points to connect.", Access.Twig).Set(pointGenerator2);
        inputs.AddPlane("Plane", "Pl", "Plane for crossing test.", Access.Item).Set(Plane.WorldXY);
    }

    /// <inheritdoc/>
    protected override void AddOutputs(OutputAdder outputs)
    {
        outputs.AddLine("Lines", "Ln", "Lines connecting points in groups A and B.", Access.Twig);
    }

    /// <inheritdoc/>
    protected override void Process(IDataAccess access)
    {
        access.GetTwig(0, out Twig<Point3d> pointsA);
        access.GetTwig(1, out Twig<Point3d> pointsB);
        access.GetItem(2, out Plane plane);

        if (pointsA.ItemCount != pointsB.ItemCount)
        {
            access.AddError("Mismatched inputs.", $"The '{access.NameIn(0)}' and '{access.NameIn(1)}' inputs must have an equal number of points.");
            return;
        }

        // With no points, no output is set at all.
        if (pointsA.ItemCount == 0)
            return;

        var pointsAFlat = pointsA.NonNullItems.ToArray();
        var pointsBFlat = pointsB.NonNullItems.ToArray();
        // This is the identity array 0..n-1, so A point i always stays at index i.
        var oldIterators = 0.ArrayTo(pointsAFlat.Length);
        // Entry i is the index of the B point paired with A point i. Later steps only permute this
        // array, so each B point remains used exactly once.
        var newIterators = CreateInitialNearestMapping(pointsAFlat, pointsBFlat);

        var lines = new Line[pointsAFlat.Length];
        for (int i = 0; i < lines.Length; ++i)
            lines[i] = new Line(pointsAFlat[oldIterators[i]], pointsBFlat[newIterators[i]]);

        // Projecting onto the plane turns the crossing test into a planar one. Line is a struct,
        // so Cross transforms copies and the stored lines keep their original 3D geometry.
        var project = Transform.PlanarProjection(plane);
        bool Cross(Line l0, Line l1)
        {
            l0.Transform(project);
            l1.Transform(project);
            // The intersection is computed on the infinite lines. Parallel lines return false and
            // so count as not crossing.
            if (Intersection.LineLine(l0, l1, out var t0, out var t1))
            {
                // Parameters strictly inside (0,1) on both lines mean the segments really cross,
                // so lines that only touch at an endpoint do not count as crossing.
                if (t0 > RhinoMath.ZeroTolerance && t0 < 1 - RhinoMath.ZeroTolerance &&
                    t1 > RhinoMath.ZeroTolerance && t1 < 1 - RhinoMath.ZeroTolerance)
                {
                    return true;
                }
            }
            return false;
        }

        // Each pass checks pairs (i, j). On the first crossing for a given i, it swaps partners
        // and moves on to the next i. Passes repeat until one finds no crossing, and the
        // cancellation check runs once per pass.
        bool crossFound;
        do
        {
            access.Solution.Token.ThrowIfCancellationRequested();
            crossFound = false;
            for (int i = 0; i < lines.Length - 1; ++i)
            {
                for (int j = i + 1; j < lines.Length; ++j)
                {
                    if (Cross(lines[i], lines[j]))
                    {
                        crossFound = true;
                        // For example, if A0→B3 crosses A1→B5, they become A0→B5 and A1→B3. Both
                        // lines are then rebuilt from the updated mapping.
                        newIterators.Swap(i, j);
                        lines[i] = new Line(pointsAFlat[oldIterators[i]], pointsBFlat[newIterators[i]]);
                        lines[j] = new Line(pointsAFlat[oldIterators[j]], pointsBFlat[newIterators[j]]);
                        break;
                    }
                }
            }
        } while (crossFound);

        access.SetTwig(0, lines);
    }

    /// <summary>
    /// An identity mapping, used as a fallback when the nearest mapping cannot be completed.
    /// </summary>
    private static int[] CreateInitialOneToOneMapping(Point3d[] a, Point3d[] b)
    {
        // Returns the identity mapping, so A point i pairs with B point i. The B array is not
        // consulted.
        return 0.ArrayTo(a.Length);
    }

    /// <summary>
    /// A shortest distance mapping, which provides the most reasonable results.
    /// </summary>
    private static int[] CreateInitialNearestMapping(Point3d[] a, Point3d[] b)
    {
        // The tree holds the B points and reads their coordinates through PointCoordinates.
        var tree = new Grasshopper2.Geometry.SpatialTree.SpatialTree<Point3d>(PointCoordinates);
        tree.AddRange(b);
        tree.BuildTree();

        var map = new int[a.Length];
        for (int i = 0; i < a.Length; ++i)
        {
            // A points claim B points in array order. Each one takes the nearest B that is still
            // unclaimed, so the result depends on the order of the A points.
            var nearest = tree.NearestItem(a[i]);
            map[i] = nearest;

            // A negative index means no B point is left, for example when B has fewer non-null
            // points than A. The whole greedy mapping is then discarded in favour of the identity
            // mapping.
            if (nearest < 0)
                return CreateInitialOneToOneMapping(a, b);

            // Removing the claimed point stops any later A point from being paired with the same
            // B.
            tree.ForgetAbout(nearest);
        }

        return map;
    }
    /// <summary>
    /// Supplies the x, y and z coordinates the spatial tree uses to place each point.
    /// </summary>
    internal static void PointCoordinates(Point3d p, out double x, out double y, out double z)
    {
        x = p.X;
        y = p.Y;
        z = p.Z;
    }
}
