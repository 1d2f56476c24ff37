namespace Grasshopper.Geometry.Clipper
{
    /// <summary>
    /// All fields are public and mutable. A single edge is threaded through several linked lists at
    /// once via its Next/Prev pairs. Only a zero Y delta makes it horizontal.
    /// </summary>
    public class Edge
    {
        public IntegerCoordinate _bottom;
        public IntegerCoordinate _current; // current (updated for every new scanbeam)
        public IntegerCoordinate _top;
        public IntegerCoordinate _delta;
        public double _dx;
        public PolyType _type;
        public EdgeSide _side; // side only refers to current side of solution poly
        public int _windingDelta; //1 or -1 depending on winding direction
        public int _windingCount;
        public int _windingCountOpposite; //winding count of the opposite polytype
        public int OutIdx;
        public Edge _next;
        public Edge _prev;
        public Edge NextInLML;
        public Edge NextInAEL;
        public Edge PrevInAEL;
        public Edge NextInSEL;
        public Edge PrevInSEL;

        public bool IsHorizontal { get { return _delta.Y == 0; } }
    }
}
