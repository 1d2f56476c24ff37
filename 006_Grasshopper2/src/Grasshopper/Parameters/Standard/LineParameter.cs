/*
 * Provides a tree-access line parameter whose lines can be picked interactively, previewed as
 * curves and dragged in the viewport. HitShape chooses a hit strategy from the ray's pick mode.
 * All three strategies share FindBestHit and differ only in the tag and shapes they attach. The
 * tag travels with the hit into DragShape: 0 moves the start point, 1 moves the end point and null
 * moves the whole line. Each drag replaces PersistentData with a copy that holds the moved line.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using GrasshopperIO;
using Grasshopper.Data;
using Grasshopper.Data.Meta;
using Grasshopper.Diagnostics;
using Grasshopper.Extensions;
using Grasshopper.Parameters.Pickers;
using Grasshopper.Preview;
using Grasshopper.UI;
using Grasshopper.UI.Canvas;
using Grasshopper.UI.Icon;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;

namespace Grasshopper.Parameters.Standard
{
    [IoId("00000000-237B-43B1-8F6E-728F76A883A7")]
    public class LineParameter : BakeAwareParameter<Line>, IDragAware
    {
        public LineParameter()
          : base(new Nomen("Line", "Line. A linear curve between two end points in three-dimensional space. Depending on context, lines can be treated as finite or infinite entities.", "Params", "Geometric", 2, Rank.Vital), Grasshopper.Parameters.Access.Tree)
        {
        }

        public LineParameter(Nomen nomen, Access access = Grasshopper.Parameters.Access.Tree)
          : base(nomen, access)
        {
        }

        public LineParameter(string name, string userName, string info, Access access = Grasshopper.Parameters.Access.Tree)
          : base(name, userName, info, access)
        {
        }

        public LineParameter(IReader reader)
          : base(reader)
        {
        }

        /// <summary>
        /// A successful pick yields a single pear without metadata; any other result, such as a
        /// cancelled pick, returns null.
        /// </summary>
        protected override IPear PickOneItem()
        {
            Line line;
            var result = StandardPickers.GetLine(out line, "Start of line", "End of line", "Middle of line");
            if (result == Result.Success)
                return Garden.Pear(line, null);
            return (IPear)null;
        }

        /// <summary>
        /// Successful picks become a tree built from the line list with null metadata and flags;
        /// any other result returns null.
        /// </summary>
        protected override ITree PickManyItems()
        {
            Line[] lines;
            var result = StandardPickers.GetLines(out lines);
            if (result == Result.Success)
                return Garden.TreeFromList(lines, (IEnumerable<MetaData>)null, (IEnumerable<bool>)null);
            return (ITree)null;
        }

        /// <summary>
        /// Picks a chain of consecutive lines; like PickManyItems, it returns null unless the
        /// picker reports success.
        /// </summary>
        protected override ITree PickRelatedItems()
        {
            Line[] lines;
            var result = StandardPickers.GetConsecutiveLines(out lines, "Start of {0} line", "End of {0} line");
            if (result == Result.Success)
                return Garden.TreeFromList(lines, (IEnumerable<MetaData>)null, (IEnumerable<bool>)null);
            return (ITree)null;
        }

        protected override Nomen PickRelatedItemsNomen
        {
            get
            {
                return new Nomen("Set Consecutive", "Replace all persistent data with collections of consecutive lines.");
            }
        }

        protected override IIcon IconInternal
        {
            get
            {
                return StandardIcons.Parameters.Line();
            }
        }

        public override bool PreviewCapable
        {
            get
            {
                return true;
            }
        }

        protected override void CreatePreviewFromTree(Tree<Line> tree, PreviewBag bag, CancellationToken token)
        {
            bag.AddCurves(tree.AllPears);
        }

        bool IDragAware.HitShape(DragRay ray, out DragHit hit)
        {
            hit = null;
            var tree = PersistentData;
            // Only lines held in PersistentData can be hit, and an empty or missing tree reports
            // no hit at once.
            if (tree == null || tree.ItemCount == 0)
            {
                return false;
            }

            // A pick mode not listed here leaves hit null, so the method reports no hit.
            switch (ray.PickMode)
            {
                case DragPickingMode.SubObject:
                    hit = FindBestHitSubObject(ray, tree);
                    break;
                case DragPickingMode.OneObject:
                    hit = FindBestHitOneObject(ray, tree);
                    break;
                case DragPickingMode.AllObjects:
                    hit = FindBestHitAllObjects(ray, tree);
                    break;
            }

            return hit != null;
        }

        /// <summary>
        /// FindBestHit returns exactly 0.0 or 1.0 for endpoint hits and clips interior hits into
        /// 0.00001..0.99999, so these exact comparisons reliably separate the three cases. The tag
        /// 0, 1 or null then tells DragShape which part to move.
        /// </summary>
        private DragHit FindBestHitSubObject(DragRay ray, Tree<Line> tree)
        {
            if (FindBestHit(ray, tree, out var site, out var line, out var param))
            {
                if (param.Equals(0.0))
                {
                    var hit = ray.CreateHitAt(this, line.PointAt(param), site, 0);
                    hit.AddShapes(line.From);
                    return hit;
                }

                if (param.Equals(1.0))
                {
                    var hit = ray.CreateHitAt(this, line.PointAt(param), site, 1);
                    hit.AddShapes(line.To);
                    return hit;
                }

                {
                    var hit = ray.CreateHitAt(this, line.PointAt(param), site, null);
                    hit.AddShapes(line);
                    return hit;
                }
            }

            return null;
        }

        /// <summary>
        /// Ignores whether an endpoint was hit: the tag is always null and the whole line is the
        /// shape, so a drag translates the line.
        /// </summary>
        private DragHit FindBestHitOneObject(DragRay ray, Tree<Line> tree)
        {
            if (FindBestHit(ray, tree, out var site, out var line, out var param))
            {
                var hit = ray.CreateHitAt(this, line.PointAt(param), site, null);
                hit.AddShapes(line);
                return hit;
            }

            return null;
        }

        /// <summary>
        /// The hit point and site come from the best line, but every non-null line in the tree is
        /// added as a shape. Because the tag is null, DragShape moves the line at the hit site.
        /// </summary>
        private DragHit FindBestHitAllObjects(DragRay ray, Tree<Line> tree)
        {
            if (FindBestHit(ray, tree, out var site, out var line, out var param))
            {
                var hit = ray.CreateHitAt(this, line.PointAt(param), site, null);
                foreach (var x in tree.NonNullItems)
                {
                    hit.AddShapes(x);
                }

                return hit;
            }

            return null;
        }

        /// <summary>
        /// Scans every non-empty leaf of PersistentData and keeps the last leaf that qualifies, not
        /// the nearest, so overlapping lines resolve to the later leaf. Endpoints win over the
        /// curve body only when the ray is near one endpoint and not the other. With PointRadius 5,
        /// pixel distances of 3 to From and 40 to To give param 0. A tiny line with both ends at 3
        /// pixels falls through to the CurveRadius test.
        /// </summary>
        private bool FindBestHit(DragRay ray, Tree<Line> tree, out Site bestSite, out Line bestLine, out double bestParam)
        {
            bestSite = null;
            bestLine = Line.Unset;
            bestParam = double.NaN;

            foreach (var leaf in PersistentData.EnumerateLeaves())
            {
                if (!leaf.Pear.IsEmpty)
                {
                    var line = leaf.Pear.Item;
                    // LineLine yields the closest-point parameters on the ray line and on this
                    // line; clipping bParam to 0..1 keeps the candidate point on the segment.
                    if (Intersection.LineLine(ray.Ray, line, out var aParam, out var bParam))
                    {
                        bParam = bParam.Clip(0.0, 1.0);
                        // Rejects points behind the ray origin or at or beyond its
                        // MaximumParameter.
                        if (aParam >= 0.0 && aParam < ray.MaximumParameter)
                        {
                            var planePoint = line.PointAt(bParam);
                            var rayPoint = ray.Ray.PointAt(aParam);
                            var rayFrom = ray.PixelDistance(rayPoint, line.From);
                            var rayTo = ray.PixelDistance(rayPoint, line.To);
                            var rayPlane = ray.PixelDistance(rayPoint, planePoint);

                            if (rayFrom <= ray.PointRadius && rayTo > ray.PointRadius)
                            {
                                bestSite = leaf.Site;
                                bestLine = line;
                                bestParam = 0.0;
                            }
                            else if (rayTo <= ray.PointRadius && rayFrom > ray.PointRadius)
                            {
                                bestSite = leaf.Site;
                                bestLine = line;
                                bestParam = 1.0;
                            }
                            else if (rayPlane <= ray.CurveRadius)
                            {
                                bestSite = leaf.Site;
                                bestLine = line;
                                // Interior hits are kept strictly inside the segment so they are
                                // never mistaken for the exact 0.0 and 1.0 endpoint markers.
                                bestParam = bParam.Clip(0.00001, 0.99999);
                            }
                        }
                    }
                }
            }

            return bestSite != null;
        }

        /// <summary>
        /// Line is a struct, so the edited copy must be written back. The pear is read from
        /// hit.Tree, but the result replaces the pear at the same site of PersistentData through
        /// WithItem and WithSite, so the two trees must correspond. Tags other than null, 0 or 1
        /// leave the data unchanged and return false.
        /// </summary>
        bool IDragAware.DragShape(Vector3d motion, DragHit hit)
        {
            try
            {
                var pear = (Pear<Line>)hit.Tree.Pears[hit.Site];
                var line = pear.Item;

                if (hit.Tag is null)
                {
                    line.From += motion;
                    line.To += motion;
                }
                else if (hit.Tag is int index)
                {
                    if (index == 0)
                    {
                        line.From += motion;
                    }
                    else if (index == 1)
                    {
                        line.To += motion;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }

                PersistentData = PersistentData.WithSite(hit.Site, pear.WithItem(line));
                return true;
            }
            catch (Exception e)
            {
                // Any failure, such as a pear that is not a Pear<Line>, is logged with the method
                // name and reported as an unsuccessful drag.
                Logger.Add(e, nameof(LineParameter) + "." + nameof(IDragAware.DragShape) + "()");
                return false;
            }
        }
    }
}
