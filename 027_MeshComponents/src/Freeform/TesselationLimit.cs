/*
 * Holds one tesselation constraint as an ordered run of either points or vertex indices, tagged as
 * an outer boundary, an inner hole or a set of hard edges. TryConvert parses a keyed tuple into
 * one and rejects malformed input with a message in its out parameter. ConvertToIndexLimit turns a
 * point-based limit into an index-based one by matching its points against a shared vertex list
 * and spatial tree, adding unmatched points to both. ToIndexPairArray then turns consecutive
 * indices into segments, and throws unless the limit holds indices.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper2.Data;
using Grasshopper2.Extensions;
using Rhino;
using Rhino.Geometry;
using Grasshopper2.Types;
using Grasshopper2.Geometry.SpatialTree;

namespace MeshComponents.Freeform
{
    /// <summary>
    /// Type for tesselation constraints that cannot be expressed as Rhino's IndexPair.
    /// </summary>
    internal sealed class TesselationLimit
    {
        /// <summary>
        /// Invalid points are dropped first. Inner and Outer limits are then closed by appending
        /// the first point unless the last point already lies within 1e-12 of it, so [A,B,C]
        /// becomes [A,B,C,A]. Indices stays null.
        /// </summary>
        public TesselationLimit(LimitType type, Point3d[] points)
        {
            Type = type;
            Points = points ?? throw new ArgumentNullException(nameof(points));
            Points = Points.RemoveAll(p => !p.IsValid);

            if ((type == LimitType.Inner || type == LimitType.Outer) && Points[0].DistanceTo(Points.Last()) > 1e-12)
                Points = Points.Append(Points[0]);
        }

        /// <summary>
        /// Negative indices are dropped, which also removes the gap markers left by TryConvert.
        /// Inner and Outer runs are closed by repeating the first index, so [4,7,9] becomes
        /// [4,7,9,4]. Points stays null.
        /// </summary>
        public TesselationLimit(LimitType type, int[] indices)
        {
            Type = type;
            Indices = indices ?? throw new ArgumentNullException(nameof(indices));
            Indices = Indices.RemoveAll(i => i < 0);

            if ((type == LimitType.Inner || type == LimitType.Outer) && Indices[0] != Indices.Last())
                Indices = Indices.Append(Indices[0]);
        }

        /// <summary>
        /// Returns null with a null failure for a null or empty tuple, so callers can tell absent
        /// input from bad input. A key matching "Type" in any case sets the kind, keys that parse
        /// as integers give positions, and any other key is skipped.
        /// </summary>
        public static TesselationLimit TryConvert(NTuple tuple, out string failure)
        {
            const string typeWord = "Type";

            failure = null;
            if (tuple is null)
                return null;

            if (tuple.Count == 0)
                return null;

            var constructor = new Dictionary<int, int>();
            var points = new Dictionary<int, Point3d>();
            var maxIndex = -1;
            var type = -1;

            foreach ((var key, var pear) in tuple.Elements)
            {
                if (string.Equals(key, typeWord, StringComparison.OrdinalIgnoreCase))
                {
                    if (pear is null || pear.Type != typeof(string))
                    {
                        failure = "The 'Type' element in a tesselation constraint must have a text value.";
                        return null;
                    }

                    if (type != -1)
                    {
                        failure = "Only one 'Type' element may appear in a tesselation constraint.";
                        return null;
                    }

                    // The text is upper-cased, trimmed and stripped of all spaces, so " Hard Edge
                    // " matches HARDEDGE and gives Edges.
                    switch (pear.Item.ToString().ToUpperInvariant().Trim().Replace(" ", ""))
                    {
                        case "OUTER":
                        case "BOUNDARY": type = (int)LimitType.Outer; break;

                        case "INNER":
                        case "HOLE": type = (int)LimitType.Inner; break;

                        case "EDGES":
                        case "HARDEDGE":
                        case "EDGE":
                        case "HARDEDGES": type = (int)LimitType.Edges; break;

                        default:
                            failure = "The 'Type' element in a constraint tuple must be either 'outer', 'inner' or 'edge'.";
                            return null;
                    }
                }

                // A "Type" key does not parse as an integer, so it never reaches this branch.
                if (int.TryParse(key, out int index))
                {
                    if (index < 0)
                    {
                        failure = "An element in a constraint tuple may not have a negative index.";
                        return null;
                    }

                    // Both dictionaries are checked, so an index cannot appear once as a number
                    // and again as a point.
                    if (constructor.ContainsKey(index) || points.ContainsKey(index))
                    {
                        failure = "An index may only occur once in a constraint tuple.";
                        return null;
                    }

                    // Doubles are rounded to the nearest integer, so 2.6 gives index 3.
                    // Two-dimensional points are lifted with To3d.
                    if (pear.Item is int i)
                        constructor.Add(index, i);
                    else if (pear.Item is double d)
                        constructor.Add(index, (int)Math.Round(d));
                    else if (pear.Item is Point2d p2)
                        points.Add(index, p2.To3d());
                    else if (pear.Item is Point3d p3)
                        points.Add(index, p3);
                    else
                    {
                        failure = "Indexed elements in tesselation constraints must either be integers or points.";
                        return null;
                    }
                    
                    maxIndex = Math.Max(maxIndex, index);
                }
            }

            if (constructor.Count > 0 && points.Count > 0)
            {
                failure = "A tesselation constraint may not contain both indices and points.";
                return null;
            }

            if (type < 0)
            {
                failure = "A tesselation constraint must include a 'type' element.";
                return null;
            }

            if (constructor.Count > 0)
            {
                // The array spans up to the highest key, so gaps in the keys stay -1 and are
                // dropped by the constructor, e.g. keys 0 and 2 leave slot 1 at -1.
                var indices = Enumerable.Repeat(-1, maxIndex + 1).ToArray();
                foreach (var pair in constructor)
                    indices[pair.Key] = pair.Value;
                return new TesselationLimit((LimitType)type, indices);
            } else if (points.Count > 0)
            {
                // Gaps stay as unset points, which are invalid and therefore dropped by the
                // constructor.
                var realPoints = Enumerable.Repeat(Point3d.Unset, maxIndex + 1).ToArray();
                foreach (var pair in points)
                    realPoints[pair.Key] = pair.Value;
                return new TesselationLimit((LimitType)type, realPoints);
            }

            failure = "A tesselation constraint must contain at least some indices or points.";
            return null;

        }

        public LimitType Type { get; }
        /// <summary>
        /// Exactly one of Indices and Points is set, depending on which constructor built the
        /// limit.
        /// </summary>
        public int[] Indices { get; }
        public Point3d[] Points { get; }

        /// <summary>
        /// Returns this unchanged when the limit already holds indices. Each point is projected and
        /// looked up in the tree within 1e-6. A hit reuses that index. A miss appends the point to
        /// both list and tree and takes the tree's count before the add as its index, so list and
        /// tree must stay the same length and order for the indices to refer to list entries.
        /// </summary>
        public TesselationLimit ConvertToIndexLimit(List<Point3d> list, SpatialTree<Point2d> tree, Func<Point3d, Point2d> project)
        {
            if (Indices != null)
                return this;

            var indices = new int[Points.Length];
            for (int i = 0; i < Points.Length; ++i)
            {
                var pt3d = Points[i];
                var pt2d = project(pt3d);

                var index = tree.NearestItem(project(Points[i]), minSearchRadius:0.0, maxSearchRadius:1e-6);
                if (index < 0)
                {
                    indices[i] = tree.Count;
                    list.Add(pt3d);
                    tree.Add(pt2d);
                } else
                    indices[i] = index;
            }

            return new TesselationLimit(Type, indices);
        }

        /// <summary>
        /// Turns n indices into n-1 segments between neighbours. The closed run [0,1,2,0] yields
        /// (0,1),(1,2),(2,0), while an Edges run [3,4,5] yields (3,4),(4,5).
        /// </summary>
        public IndexPair[] ToIndexPairArray()
        {
            if (Indices != null)
            {
                var pairs = new IndexPair[Indices.Length - 1];
                for (int i = 0; i < Indices.Length - 1; ++i)
                    pairs[i] = new IndexPair(Indices[i], Indices[i + 1]);
                return pairs;
            }

            throw new InvalidOperationException($"The {nameof(TesselationLimit)}.{nameof(ToIndexPairArray)}() method may only called on index constraints.");
        }
    }

}
