/*
 * Groups points that roughly form columns on a grid. Each non-null point is projected onto the
 * plane's X parameter and the points are sorted by it. They are then chained into columns, where a
 * point joins the current column when it lies within fuzz of the previous point's X. Each column
 * is sorted by the plane's Y parameter and emitted as its own twig. The column's X spread is
 * written as a one-value twig in the parallel width tree.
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
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace VectorComponents.Points
{
    [Author("ObleDor"), IoId("00000000-ac8a-4af9-9555-4ca20c66af00")]
    public sealed class SortFuzzyPoints : Component
    {
        public SortFuzzyPoints() : base(new Nomen("Sort Fuzzy Points", "Sort points assumed to roughly lie on an orthogonal grid.", "Vector", "Point", 4)) { }
        public SortFuzzyPoints(GrasshopperIO.IReader reader)  : base(reader) { }
        protected override void AddInputs(InputAdder inputs)
        {
            var input = inputs.AddPoint("Points", "Pt", "Pointlist to sort.", Access.Twig).Set(new Point3d(0.0, 0.0, 0.0), new Point3d(1.0, 0.1, 0.1), new Point3d(1.1, 1.0, 0.2), new Point3d(0.5, 1.2, 0.1), new Point3d(0.1, 1.0, 1.0));
            var plane = inputs.AddPlane("Plane", "Pl", "Sorting coordinate system.").Set(Plane.WorldXY);
            var fuzz = inputs.AddNumber("Fuzz", "Fz", "Fuzzyness in the plane X direction. Points whose x-coordinates differ less than the fuzz are considered part of a single column.", new Grasshopper2.UI.UiNumber(2, 0.5m, 0, 10));
        }
        protected override void AddOutputs(OutputAdder outputs)
        {
            var points = outputs.AddPoint("Points", "Pt", "Tree with sorted point columns.", Access.Tree);
            var output = outputs.AddNumber("Width", "Wd", "Difference in x-coordinate between the left-most and right-most point in each sorted column.", Access.Tree);
        }
        protected override void Process(IDataAccess access)
        {
            access.GetTwig(0, out Twig<Point3d> twig);
            access.GetItem(1, out Plane plane);
            access.GetItem(2, out double fuzz);
            // Null points are dropped here, so they appear in no column. An empty or all-null
            // input returns before any output is set.
            var pears = twig.NonNullPears.ToArray();
            if (pears.Length == 0)
                return;
            //Sort items from left to right
            double planeX(Pear<Point3d> p) { plane.ClosestParameter(p.Item, out double x, out double _); return x; }
            var items = pears.Convert(planeX); 
            // Array.Sort sorts the keys and reorders pears in step with them, so pears[i] keeps
            // matching items[i].
            Array.Sort(items, pears);
            var pointTwigs = new List<Twig<Point3d>>();
            var widthTwigs = new List<Twig<double>>();
            // The first sorted point seeds the first column, and x0/x1 track that column's
            // smallest and largest X so far.
            var list = new List<Pear<Point3d>>() { pears[0] };
            double x0 = items[0];
            double x1 = x0;
            // Sorts the pending column by plane Y, appends it with its width x1 - x0, then empties
            // the list. The Count check makes a call on an empty list a no-op.
            void flushColumn()
            {
                if (list.Count == 0)
                    return;
                list.Sort((Pear<Point3d> a, Pear<Point3d> b) =>
                {
                    plane.ClosestParameter(a.Item, out double _, out double sa);
                    plane.ClosestParameter(b.Item, out double _, out double sb);
                    return sa.CompareTo(sb);
                });
                pointTwigs.Add(Garden.TwigFromPears(list));
                widthTwigs.Add(Garden.TwigFromOneValue(Pear<double>.Create(x1 - x0)));
                list.Clear();
            }
            for (int i = 1; i < pears.Length; i++)
            {
                double v = items[i];
                // The gap is measured from x1, the last accepted point, not from x0, so a chain
                // can grow wider than fuzz. Example with fuzz 0.5 and X values 0, 0.3, 0.6, 1.5:
                // 0.3 and 0.6 join the first column, giving width 0.6, while 1.5 > 1.1 starts a
                // new column.
                if (v > x1 + fuzz)
                {
                    flushColumn();
                    x0 = v;
                    x1 = x0;
                }
                else
                {
                    x1 = v;
                }
                list.Add(pears[i]);
            }
            // The last column is never closed inside the loop, so it is flushed here. A lone
            // trailing point gets width 0.
            flushColumn();
            access.SetTree(0, Garden.TreeFromTwigs(pointTwigs));
            access.SetTree(1, Garden.TreeFromTwigs(widthTwigs));
        }
    }
}
