/*
 * Holds two components that reorder a twig of points and report the reordering as an index map.
 * Each one computes a double key per leaf, using NaN for nulls. ArrayEx.SortMap then orders those
 * keys into a map, and the map is applied to the twig and also output as an integer array.
 * SortPoints derives keys from coordinates or distance to the average point, while SortAlong uses
 * the closest parameter on a guide curve. Both skip sorting when the twig is empty, has one leaf,
 * or holds only nulls, and then echo the input.
 */
using Rhino.Geometry;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Extensions;
using static Grasshopper2.Maths;
using Grasshopper2.Parameters;
using Grasshopper2.Types;
using Grasshopper2.UI;

using GrasshopperIO;

using System;

namespace VectorComponents.Points
{
    [Author("ObleDor"), IoId("00000000-5868-4065-9c7f-78950fa2e4af")]
    public sealed class SortPoints : Component
    {
        public SortPoints() : base(new Nomen("Sort Points", "Sort points based on their intrinsic properties.", "Vector", "Point", 4)) { }
        public SortPoints(GrasshopperIO.IReader reader) : base(reader) { }
        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddPoint("Points", "Pt", "Pointlist to sort.", Access.Twig).Set(new Point3d(0.0, 0.0, 0.0), new Point3d(1.0, 0.1, 0.1), new Point3d(1.1, 1.0, 0.2), new Point3d(0.5, 1.2, 0.1), new Point3d(0.1, 1.0, 1.0));
            inputs.AddEnum("Sorting Metric", "Sm", "Metric which determines the sort order.", PointSortRule.MinX);
        }
        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddPoint("Points", "Pt", "Sorted point list.", Access.Twig);
            outputs.AddInteger("Index Map", "Im", "Index map containing the changes applied to the list.", Access.Twig);
        }
        protected override void Process(IDataAccess access)
        {
            access.GetTwig(0, out Twig<Point3d> twig);
            access.GetItem(1, out PointSortRule rule);
            // These early exits mirror the ones in SortAlong. In each case the points are returned
            // unchanged, with a map sized to the leaf count.
            if (twig.LeafCount == 0)
            {
                access.SetTwig(0, twig);
                access.SetTwig(1, new int[0] { });
                return;
            }
            if (twig.LeafCount == 1)
            {
                access.SetTwig(0, twig);
                // A single leaf, null or not, maps to itself, so the map is the one-element array
                // {0}.
                access.SetTwig(1, new int[1]);
                return;
            }
            if (twig.NullCount == twig.LeafCount)
            {
                access.SetTwig(0, twig);
                access.SetTwig(1, 0.ArrayTo(twig.LeafCount));
                return;
            }
            // The map from SortMap both reorders the twig and is output as its array, so the two
            // outputs always agree.
            ArrayEx.SortMap(CreateKeys(twig, rule), out var map);
            access.SetTwig(0, twig.Map(map));
            access.SetTwig(1, map.Array);
        }

        /// <summary>
        /// Builds one sort key per leaf for the chosen rule. The Max rules and Furthest negate
        /// their values, so the same ascending sort yields descending order. CombinedXYZ sums the
        /// coordinates; for example, (1, 2, 3) gets key 6. None ignores point positions entirely,
        /// and an unknown rule throws.
        /// </summary>
        public static double[] CreateKeys(Twig<Point3d> twig, PointSortRule rule) => rule switch
        {
            PointSortRule.None => 0.0.ArrayTo(1.0, twig.LeafCount - 1),
            PointSortRule.MinX => CreateKeys(twig, p => p.X, double.NaN),
            PointSortRule.MaxX => CreateKeys(twig, p => -p.X, double.NaN),
            PointSortRule.MinY => CreateKeys(twig, p => p.Y, double.NaN),
            PointSortRule.MaxY => CreateKeys(twig, p => -p.Y, double.NaN),
            PointSortRule.MinZ => CreateKeys(twig, p => p.Z, double.NaN),
            PointSortRule.MaxZ => CreateKeys(twig, p => -p.Z, double.NaN),
            PointSortRule.CombinedXYZ => CreateKeys(twig, p => p.X + p.Y + p.Z, double.NaN),
            PointSortRule.Nearest => CreateKeys(twig, closest(twig), double.NaN),
            PointSortRule.Furthest => CreateKeys(twig, furthest(twig), double.NaN),
            _ => throw new ArgumentException($"Unrecognised sorting rule: {rule}")
        };

        static double[] CreateKeys(Twig<Point3d> twig, Func<Point3d, double> item, double @null)
        {
            var values = new double[twig.LeafCount];
            for (int i = 0; i < twig.LeafCount; i++)
            {
                if (twig.NullAt(i))
                    values[i] = @null;
                else
                    values[i] = item(twig.ItemAt(i));
            }
            return values;
        }

        /// <summary>
        /// Squared distance to the average keeps the same order as plain distance, because squaring
        /// is monotonic for non-negative values. The average is computed once per call rather than
        /// once per point.
        /// </summary>
        static Func<Point3d, double> closest(Twig<Point3d> twig)
        {
            var average = CyclePoints.Average(twig);
            return (Point3d p) => p.DistanceToSquared(average);
        }
        static Func<Point3d, double> furthest(Twig<Point3d> twig)
        {
            var average = CyclePoints.Average(twig);
            return (Point3d p) => -p.DistanceToSquared(average);
        }
    }
    /// <summary>
    /// Sorts points by the parameter of their closest point on a guide curve, so the output follows
    /// the curve's direction from its start.
    /// </summary>
    [Author("ObleDor"), IoId("00000000-008c-4af8-8ef8-010b6311a901")]
    public sealed class SortAlong : Component
    {
        public SortAlong() : base(new Nomen("Sort Along", "Sort points based on their projection onto a guide curve.", "Vector", "Point", 4)) { }
        public SortAlong(GrasshopperIO.IReader reader) : base(reader) { }
        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddPoint("Points", "Pt", "Points to sort.", Access.Twig).Set(new Point3d(-1.0, 0.0, 0.0), new Point3d(-0.5, 0.5, 0.0), new Point3d(0.2, 0.3, 0.0), new Point3d(1.0, -1.0, 0.0), new Point3d(0.8, 1.0, 0.0));
            inputs.AddCurve("Guide Curve", "Gc", "Guide curve for sort order.").Set(new Line(0.0, -2.0, 0.0, 0.0, 2.0, 0.0));
        }
        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddPoint("Points", "Pt", "Sorted point list.", Access.Twig);
            outputs.AddInteger("Index Map", "Im", "Index map containing the changes applied to the list.", Access.Twig);
        }
        protected override void Process(IDataAccess access)
        {
            access.GetTwig(0, out Twig<Point3d> twig);
            // The curve arrives as an untyped object, and the returned assistant is what resolves
            // closest parameters on it below.
            access.GetItemWithCurveAssistant(1, out object curve, out var curveAssistant);
            if (twig.LeafCount == 0)
            {
                access.SetTwig(0, twig);
                access.SetTwig(1, new int[0] { });
                return;
            }
            if (twig.LeafCount == 1)
            {
                access.SetTwig(0, twig);
                access.SetTwig(1, new int[1]);
                return;
            }
            if (twig.NullCount == twig.LeafCount)
            {
                access.SetTwig(0, twig);
                access.SetTwig(1, 0.ArrayTo(twig.LeafCount));
                return;
            }
            // Null leaves get NaN keys, matching the convention used by SortPoints.CreateKeys.
            var keys = new double[twig.LeafCount];
            for (int i = 0; i < keys.Length; i++)
            {
                if (twig.NullAt(i))
                    keys[i] = double.NaN;
                else
                    keys[i] = curveAssistant.FindClosestParameter(curve, twig.ItemAt(i));
            }
            ArrayEx.SortMap(keys, out var map);
            access.SetTwig(0, twig.Map(map));
            access.SetTwig(1, map.Array);
        }
    }
}
