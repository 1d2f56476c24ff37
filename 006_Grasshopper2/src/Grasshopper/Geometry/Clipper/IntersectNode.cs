/*
 * Records a point shared by two edges, plus a comparer that orders these records by Y.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Geometry.Clipper;

namespace Grasshopper.Geometry.Clipper
{
    public class IntersectNode
    {
        public Edge _edge1;
        public Edge _edge2;
        public IntegerCoordinate _point;
    }

    public class MyIntersectNodeSort : IComparer<IntersectNode>
    {
        public int Compare(IntersectNode node1, IntersectNode node2)
        {
            // Sorts larger Y first: node1.Y 5 and node2.Y 3 give -2, so node1 comes first.
            return (node2._point.Y - node1._point.Y).CompareTo(0);
        }
    }
}
