/*
 * Supplies Grasshopper's type services for Graph values. It defers equality, ordering,
 * transformation and bounds to the Graph and its node collection. Geometry queries treat the graph
 * as its nodes and edge lines: bounds come from node positions, and length is summed over edge
 * lines. Closest and furthest point lookups, and control-point editing, are not offered.
 */
using System;
using Grasshopper.Data;
using Grasshopper.Extensions;
using Grasshopper.Preview;
using Grasshopper.Types.Assistant;
using Grasshopper.Types.Graphs;
using GrasshopperIO;
using Prose;
using Rhino.Geometry;

namespace Grasshopper.Types.Assistants
{
    public sealed class GraphTypeAssistant : TypeAssistant<Graph>
    {
        #region constructors

        public GraphTypeAssistant() : base("Graph") { }

        #endregion

        #region equality

        public override bool Same(Graph a, Graph b)
        {
            if (ReferenceEquals(a, b)) return true;
            if (a is null || b is null) return false;
            // Non-null graphs are compared with Graph.Equals.
            return a.Equals(b);
        }

        #endregion

        #region sorting

        public override int Sort(Graph a, Graph b)
        {
            if (ReferenceEquals(a, b)) return 0;
            // Null sorts before any graph.
            if (a is null) return -1;
            if (b is null) return 1;
            return a.CompareTo(b);
        }

        #endregion

        #region formatting

        public override Text Text(Graph instance)
        {
            // The text lists the node and edge counts plus the corners of the node bounding box.
            BoundingBox box = BoundingBox(instance);
            return Prose.Text.Create("graph nodes:", instance.Nodes.Count, " edges:", instance.Edges.Count,
                " min:", box.Min, " max:", box.Max);
        }

        #endregion

        #region core

        public override Graph Copy(Graph instance)
        {
            return instance;
        }

        #endregion

        #region preview

        public override void Draw(Pear<Graph> pear, PreviewBag bag)
        {
            // The whole pear is handed to the preview bag as a graph.
            bag.AddGraph(pear);
        }

        #endregion

        #region description

        public override string DescribePrimary(Pear<Graph> pear)
        {
            return pear.Item.ToString();
        }

        #endregion

        #region analysis

        public override BoundingBox BoundingBox(Graph instance)
        {
            return instance.Nodes.Bounds;
        }

        public override BoundingBox TransformBox(Graph instance, Transform transformation)
        {
            // Node points are transformed first and boxed afterwards, so the box fits the moved
            // nodes rather than being a transformed copy of the old box.
            return new BoundingBox(transformation.TransformList(instance.Nodes.ToPointArray()));
        }

        public override bool Length(Graph instance, out double length)
        {
            length = 0.0;
            // Sums the length of each edge line built from the node positions. A graph with no
            // edges gives 0.
            foreach ((Line segment, _) in instance.Edges.EdgeLines(instance.Nodes))
                length += segment.Length;
            return true;
        }

        public override bool ClosestPoint(Graph instance, Point3d locus, out Point3d site)
        {
            // Always reports failure, with Point3d.Unset as the site.
            site = Point3d.Unset;
            return false;
        }

        public override bool FurthestPoint(Graph instance, Point3d locus, out Point3d site)
        {
            site = Point3d.Unset;
            return false;
        }

        public override ControlPoint[] ControlPointsExtract(Graph instance)
        {
            // A graph has no control points, so the assignment below returns the graph unchanged.
            return new ControlPoint[0];
        }

        public override object ControlPointsAssign(Graph instance, ControlPoint[] points)
        {
            return instance;
        }

        public override object Transform(Graph instance, Transform matrix)
        {
            return instance.Transform(matrix);
        }

        public override object Deform(Graph instance, SpaceMorph morph)
        {
            // Space morphs are passed to the overload of Graph.Transform that takes a morph.
            return instance.Transform(morph);
        }

        #endregion
    }
}
