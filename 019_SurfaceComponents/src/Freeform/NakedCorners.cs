using System;
using System.Collections.Generic;
using Grasshopper2;
using Rhino;
using Rhino.Geometry;

namespace SurfaceComponents.Freeform;

/// <summary>
/// Picks four corner points on the naked boundary of a mesh, preferring points where the
/// boundary turns sharply and keeping the corners apart from one another.
/// </summary>
internal static class NakedCorners
{
    /// <summary>Reach of the scoring window on either side of a point, as a fraction of the perimeter.</summary>
    private const double WindowFraction = 0.04;
    /// <summary>Width of the suppression around chosen corners, as a fraction of the perimeter.</summary>
    private const double SuppressFraction = 0.05;
    /// <summary>A weighted score must exceed this for a point to be taken on its score rather
    /// than on its distance from the corners already chosen.</summary>
    private const double CornerLimit = 0.1;

    /// <summary>
    /// Finds four corners on the single naked boundary loop of a mesh. Corners supplied on input
    /// are pinned to their nearest boundary point and the missing ones are filled in. Returns
    /// false when the mesh has no suitable boundary or the pinned corners conflict.
    /// </summary>
    public static bool PlaceCorners
      ( Mesh mesh
      , ref Point3d? a
      , ref Point3d? b
      , ref Point3d? c
      , ref Point3d? d )
    {
        // Null from the loop builder covers an invalid mesh, no naked edges, a naked vertex of
        // degree other than two, or more than one boundary loop.
        var naked = CreateLoop( mesh );
        if ( naked is null ) { return false; }
        int n = naked.Count;

        // The closed polyline around the boundary, used to find the boundary point nearest each anchor.
        var rail = new Polyline( naked.Points );
        // Repeating the first point closes the rail, so a closest parameter near the end rounds to
        // n and the modulo folds it back to point 0.
        rail.Add( naked.Points[ 0 ] );

        // The anchor copies are read while the ref parameters are only written on success, so a
        // failed call leaves a to d unchanged.
        var anchors = new Point3d?[]{ a, b, c, d };
        var anchor_ix = new int?[ 4 ];
        for ( int i = 0; i < 4; i++ )
        {
            if ( anchors[ i ] is not null )
            {
                // On the closed rail each integer parameter is a boundary point, so rounding picks
                // the nearest point index; a parameter of 7.6 on a loop of 20 gives point 8.
                int ix = (int) Math.Round( rail.ClosestParameter( anchors[ i ].Value ) ) % n;
                // Two anchors on the same boundary point cannot be placed.
                if ( Array.IndexOf( anchor_ix, ix ) >= 0 ) { return false; }
                anchor_ix[ i ] = ix;
            }
        }

        // The names and indices of the chosen corners match the slot order a, b, c, d, so anchors
        // come back in the slots they were given.
        var chosen6 = FillCorners( naked.Segments, Score( naked ), anchor_ix );
        if ( chosen6 is null ) { return false; }

        a = naked.Points[ chosen6[ 0 ] ];
        b = naked.Points[ chosen6[ 1 ] ];
        c = naked.Points[ chosen6[ 2 ] ];
        d = naked.Points[ chosen6[ 3 ] ];
        return true;
    }

    /// <summary>
    /// Fills the unpinned corner slots, trying both directions around the loop and keeping the
    /// direction whose chosen corners score higher in total.
    /// </summary>
    internal static int[] FillCorners( double[] segments, double[] scores, int?[] anchors )
    {
        int n_anchors = 0;
        foreach ( var a in anchors )
        {
            if ( a is not null ) n_anchors += 1;
        }
        if ( n_anchors == 4 )
        {
            // With all four pinned there is nothing to choose, and no direction or slot-order
            // check is made.
            return new int[]{ anchors[0].Value, anchors[1].Value, anchors[2].Value, anchors[3].Value };
        }

        // The two directions can disagree on which points each anchor owns, so both are tried and
        // either may fail on its own.
        int[] forward = FillCorners( segments, scores, anchors, 1, out double forward_total );
        int[] backward = FillCorners( segments, scores, anchors, -1, out double backward_total );

        if ( forward is null ) return backward;
        if ( backward is null ) return forward;
        // On a tie the forward result is kept.
        return ( backward_total > forward_total ) ? backward : forward;
    }

    /// <summary>
    /// One direction around the loop. Each anchor owns the points that follow it up to the next
    /// anchor, and must supply the corners of the empty slots between them. Corners are taken
    /// one at a time: the highest weighted score above the limit wins, otherwise the point
    /// farthest from every corner chosen so far.
    /// </summary>
    private static int[] FillCorners( double[] segments, double[] scores, int?[] anchors, int step, out double total )
    {
        int[] corners = new int[ 4 ];
        total = 0.0;

        var ctx = new LoopWalk();
        ctx.step = step;
        ctx.n = segments.Length;
        ctx.arc = new double[ ctx.n ];
        for ( int i = 1; i < ctx.n; i++ )
        {
            // arc[i] is the arclength from point 0 to point i along the loop; segments of 1, 2, 3
            // give arc 0, 1, 3 and a length of 6.
            ctx.arc[i] = ctx.arc[ i - 1 ] + segments[ i - 1 ];
        }
        ctx.length = ctx.arc[ ctx.n - 1 ] + segments[ ctx.n - 1 ];
        // The negated test also rejects a NaN length, not only a zero one from coincident points.
        if ( !( ctx.length > 0.0 ) ) return null;

        // Which anchor each point follows, and how many corners each anchor must supply.
        int[] owner = new int[ ctx.n ];
        int[] quota = new int[ 4 ];
        for ( int i = 0; i < ctx.n; i++ ) { owner[i] = -1; }

        int first = Array.FindIndex( anchors, x => x is not null );
        if ( first < 0 )
        {
            // With no anchors every point belongs to slot 0, which must supply all four corners.
            for ( int i = 0; i < ctx.n; i++ ) { owner[i] = 0; }
            quota[ 0 ] = 4;
        }
        else
        {
            // In sweep order from the first anchor the anchors must appear in slot order.
            double previous = -1.0;
            for ( int k = 0; k < 4; k++ )
            {
                int i = ( first + k ) % 4;
                if ( anchors[ i ] is null ) continue;
                double at = ctx.StepsBetween( anchors[ first ].Value, anchors[ i ].Value );
                // Strictly increasing offsets mean the anchors meet the walk in the same cyclic
                // order as their slots; out of order or coincident anchors fail this direction.
                if ( at <= previous ) return null;
                previous = at;
            }
            for ( int corner = 0; corner < 4; corner++ )
            {
                if ( anchors[ corner ] is null ) continue;
                int next = ( corner + 1 ) % 4;
                // The loop always ends because at least this anchor itself is pinned; with one
                // anchor next comes back to it and the quota is three.
                while ( anchors[ next ] is null ) { next = ( next + 1 ) % 4; }
                // The quota is the number of empty slots between this anchor and the next pinned
                // one; an anchor at slot 1 followed by one at slot 3 owns one slot.
                quota[ corner ] = ( next - corner + 3 ) % 4;
                int n = 0;
                for ( int i = ( anchors[ corner ].Value + ctx.step + ctx.n ) % ctx.n;
                      i != anchors[ next ].Value;
                      i = ( i + ctx.step + ctx.n ) % ctx.n )
                {
                    owner[ i ] = corner;
                    n += 1;
                }
                // Each corner must be a distinct point strictly between two anchors, so a gap with
                // fewer points than its quota cannot be filled.
                if ( n < quota[ corner ] ) return null;   // too few points for that slot's corners
            }
        }

        var chosen = new List<int>( 4 );
        for ( int i = 0; i < 4; i++ )
        {
            if ( anchors[ i ] is not null ) chosen.Add( anchors[ i ].Value );
        }
        ctx.chosen = chosen;

        // Scores are damped near corners already chosen by a gaussian falloff in arclength.
        double cutoff = SuppressFraction * ctx.length;
        // Exp of dist squared times this slope is exp(-d²/2c²), a gaussian of width c; weight is
        // multiplied by one minus it, so a point on a chosen corner weighs zero and one at
        // distance c keeps about 39 percent.
        double slope = ( cutoff > 0.0 ) ? - 0.5 / ( cutoff * cutoff ) : 0.0;
        var corner_list = new List<int>[ 4 ];
        for ( int i = 0; i < 4; i++ ) { corner_list[ i ] = new List<int>( quota[ i ] ); }

        int total_count = quota[0] + quota[1] + quota[2] + quota[3];
        for ( int n = total_count; n > 0; n-- )
        {
            int take = -1;
            // Starting the best weight at the limit means a point is taken on score only when its
            // damped weight exceeds 0.1.
            double greatest = CornerLimit;
            int farthest = -1;
            // Negative infinity as the start lets the first free point become the farthest even
            // when no corner is chosen yet and every distance is infinite.
            double far_dist = double.NegativeInfinity;

            for ( int i = 0; i < ctx.n; i++ )
            {
                int slot = owner[ i ];
                // Points owned by no anchor, and slots whose quota is already met, are not
                // candidates.
                if ( slot < 0 || corner_list[ slot ].Count >= quota[ slot ] ) continue;
                if ( chosen.Contains( i ) ) continue;

                double dist = ctx.NearestChosen( i );
                double weight = Math.Max( scores[ i ], 0.0 );
                if ( !double.IsPositiveInfinity( dist ) )
                    weight *= 1.0 - Math.Exp( dist * dist * slope );

                if ( weight > greatest ) { take = i; greatest = weight; }
                if ( dist > far_dist ) { farthest = i; far_dist = dist; }
            }

            int taken = ( take >= 0 ) ? take : farthest;
            // No candidate at all means there are fewer free points than corners still needed.
            if ( taken < 0 ) return null;

            chosen.Add( taken );
            corner_list[ owner[taken] ].Add( taken );
            // The undamped score is summed so both directions are compared on the same measure.
            total += Math.Max( scores[ taken ], 0.0 );
        }

        if ( first < 0 )
        {
            // Unpinned, the corners are returned in sweep order from the first one taken.
            int start = corner_list[0][0];
            corner_list[0].Sort( (x, y) => ctx.StepsBetween( start, x ).CompareTo( ctx.StepsBetween( start, y ) ) );
            for ( int i = 0; i < 4; i++ ) { corners[ i ] = corner_list[0][i]; }
            return corners;
        }

        // Anchors keep their slot: each anchor followed by its own corners, in sweep order.
        for ( int corner = 0; corner < 4; corner++ )
        {
            if ( anchors[ corner ] is null ) continue;

            corners[ corner ] = anchors[ corner ].Value;
            int origin = anchors[ corner ].Value;
            corner_list[ corner ].Sort( (x, y) => ctx.StepsBetween( origin, x ).CompareTo( ctx.StepsBetween( origin, y ) ) );
            for ( int i = 0; i < corner_list[ corner ].Count; i++ )
            {
                // Owned corners fill the slots after the anchor, wrapping past slot 3, which is
                // why an anchor's quota was counted to the next pinned slot.
                corners[ ( corner + 1 + i ) % 4 ] = corner_list[ corner ][i];
            }
        }
        return corners;
    }

    /// <summary>One signed turning angle per point of the loop, measured between segment-weighted
    /// directions towards the points within a window on either side; the sign follows the
    /// boundary pseudo-normal. A zero marks a point where no angle could be measured.</summary>
    private static double[] Score( NakedLoop loop )
    {
        int n = loop.Count;
        var points = loop.Points;
        var segment = loop.Segments;
        // The window is capped at half the perimeter so the backward and forward walks do not
        // overlap.
        double reach = Maths.Min( WindowFraction * loop.Length, 0.5 * loop.Length );

        Vector3d Direction( int i, int step )
        {
            var sum = Vector3d.Zero;
            double walked = 0.0;
            for ( int k = 1; k < n; k++ )
            {
                int j = ( ( i + k * step ) % n + n ) % n;
                // Walking forward the segment into j is the one ending at j; walking backward it
                // is the one starting at j.
                double seg = ( step > 0 ) ? segment[ ( j + n - 1 ) % n ] : segment[ j ];
                walked += seg;
                // The first neighbour is always included, so a point still gets a direction when
                // one segment is longer than the window.
                if ( walked > reach && k > 1 ) break;
                // Weighting each offset by its segment length keeps dense runs of short segments
                // from dominating the direction.
                sum += seg * ( points[j] - points[i] );
            }
            return sum;
        }

        var angle = new double[ n ];
        for ( int i = 0; i < n; i++ )
        {
            var back = Direction( i, -1 );
            var forward = Direction( i, 1 );
            double turn = Vector3d.VectorAngle( back, forward );
            // A zero vector on either side makes the angle invalid, and the point keeps a score of
            // zero.
            if ( !RhinoMath.IsValidDouble( turn ) ) continue;

            // A straight boundary gives a turn of pi and so an angle of zero; a right-angle corner
            // scores pi over two.
            angle[ i ] = Math.PI - turn;
            // The sign depends on the turn direction relative to the pseudo-normal, so convex and
            // concave corners score with opposite signs, and only positive scores weigh in when
            // corners are picked.
            if ( Vector3d.CrossProduct( back, forward ) * loop.Normals[ i ] > 0 )
                angle[ i ] = -angle[ i ];
        }
        return angle;
    }

    /// <summary>
    /// The single naked boundary loop of a mesh, oriented with its faces, with a pseudo-normal
    /// per point and the length of each segment. Null when the naked edges do not form exactly
    /// one closed loop.
    /// </summary>
    private static NakedLoop CreateLoop( Mesh mesh )
    {
        int[] boundary = BoundaryLoop( mesh );
        if ( boundary is null ) return null;

        var topo = mesh.TopologyVertices;
        int n = boundary.Length;

        // Orient the loop to follow the winding of the face along its first edge.
        int first_edge = mesh.TopologyEdges.GetEdgeIndex( boundary[ 0 ], boundary[ 1 ] );
        // A naked edge has exactly one connected face, so index 0 is the only face.
        int face_ix = mesh.TopologyEdges.GetConnectedFaces( first_edge )[ 0 ];
        var face = mesh.Faces[ face_ix ];
        int sides = face.IsQuad ? 4 : 3;
        bool reversed = false;
        for ( int i = 0; i < sides; i++ )
        {
            if (   topo.TopologyVertexIndex( face[ i ] ) == boundary[ 1 ]
                && topo.TopologyVertexIndex( face[ ( i + 1 ) % sides ] ) == boundary[ 0 ] )
            {
                // If that face runs the edge from the second boundary point to the first, the loop
                // runs against the face winding and is reversed.
                reversed = true;
            }
        }
        if ( reversed ) Array.Reverse( boundary );

        var ix_of = new Dictionary<int, int>( n );
        for ( int i = 0; i < n; i++ ) { ix_of[ boundary[ i ] ] = i; }

        // Pseudo-normal per boundary point, summed over the faces that use it.
        var fun = new Vector3d[ n ];
        for ( int f = 0; f < mesh.Faces.Count; f++ )
        {
            var face_2 = mesh.Faces[ f ];
            int count = face_2.IsQuad ? 4 : 3;
            for ( int i = 0; i < count; i++ )
            {
                // Only mesh vertices that map onto a boundary topology vertex contribute, and
                // several mesh vertices can share one.
                if ( !ix_of.TryGetValue( topo.TopologyVertexIndex( face_2[ i ] ), out int k ) ) continue;
                var p = mesh.Vertices.Point3dAt( face_2[ i ] );
                var p0 = mesh.Vertices.Point3dAt( face_2[ ( i + count - 1 ) % count ] );
                var p1 = mesh.Vertices.Point3dAt( face_2[ ( i + 1 ) % count ] );
                // The cross product of the neighbouring edges weights each face by its size.
                fun[ k ] += Vector3d.CrossProduct( p1 - p, p0 - p );
            }
        }

        var pts = new Point3d[ n ];
        var segs = new double[ n ];
        double length = 0.0;
        for ( int i = 0; i < n; i++ ) { pts[ i ] = (Point3d) topo[ boundary[ i ] ]; }
        for ( int i = 0; i < n; i++ )
        {
            segs[ i ] = pts[ i ].DistanceTo( pts[ ( i + 1 ) % n ] );
            length += segs[ i ];
        }

        return new NakedLoop
        {
            Topology = boundary,
            Points = pts,
            Normals = fun,
            Segments = segs,
            Length = length,
        };
    }

    private static int[] BoundaryLoop( Mesh mesh )
    {
        // A null mesh is handled here, so callers need not check it.
        if ( mesh is null || !mesh.IsValid ) return null;

        var edges = mesh.TopologyEdges;
        var neighbours = new Dictionary<int, List<int>>();

        void Link( int from, int to )
        {
            if ( !neighbours.TryGetValue( from, out var list ) )
                neighbours[from] = list = new List<int>( 2 );
            list.Add( to );
        }

        for ( int i = 0; i < edges.Count; i++ )
        {
            // Only naked edges, those used by exactly one face, join the boundary graph.
            if ( edges.GetConnectedFaces( i ).Length != 1 ) continue;

            var pair = edges.GetTopologyVertices( i );
            Link( pair.I, pair.J );
            Link( pair.J, pair.I );
        }

        // Fewer than three naked vertices cannot form a loop.
        if ( neighbours.Count < 3 ) return null;

        // A single perimeter has degree two at every node.
        foreach ( var list in neighbours.Values )
        {
            if ( list.Count != 2 ) return null;
        }

        var loop = new List<int>( neighbours.Count );
        int start = 0;
        // Any naked vertex can start the walk, since every one lies on the single loop if the loop
        // is valid.
        foreach ( int k in neighbours.Keys ) { start = k; break; }
        int arrived = -1;
        int at = start;
        do
        {
            loop.Add( at );
            var list = neighbours[ at ];
            // Taking the neighbour the walk did not come from moves on along the loop; at the
            // start arrived is -1, so the first neighbour is taken.
            int next = ( list[0] == arrived ) ? list[1] : list[0];
            arrived = at;
            at = next;
        } while ( at != start && loop.Count <= neighbours.Count );   // the count cap stops a walk that never returns

        // Only a complete traversal of every node is accepted; several separate loops are rejected.
        if ( at != start || loop.Count != neighbours.Count ) return null;

        return loop.ToArray();
    }

    /// <summary>
    /// A closed naked boundary of a mesh, in order, with a normal per point and per-segment lengths.
    /// </summary>
    private sealed class NakedLoop
    {
        /// <summary>Topology vertex indices into the mesh, in boundary order.</summary>
        public int[] Topology;
        public Point3d[] Points;
        /// <summary>One pseudo-normal per point of the loop.</summary>
        public Vector3d[] Normals;
        /// <summary>Length of the segment joining point i to point i + 1.</summary>
        public double[] Segments;
        public double Length;

        public int Count => Topology.Length;
    }

    /// <summary>State for filling corners in one direction around the loop.</summary>
    private sealed class LoopWalk
    {
        /// <summary>Arclength from the first point round to each point.</summary>
        public double[] arc;
        public double length;
        /// <summary>+1 measuring spans forward along the loop, -1 around backwards.</summary>
        public int step;
        /// <summary>Number of points in the loop.</summary>
        public int n;
        /// <summary>Indices of corners placed so far, anchors included.</summary>
        public List<int> chosen;

        /// <summary>Arclength between two points, the shorter of the two ways round.</summary>
        public double ArcBetween( int i, int j )
        {
            var a = Math.Abs( arc[ i ] - arc[ j ] );
            return Math.Min( a, length - a );
        }

        /// <summary>Number of steps from i to j travelling in this direction round the loop.</summary>
        public int StepsBetween( int i, int j ) => ( ( j - i ) * step % n + n ) % n;

        /// <summary>Arclength to the nearest corner already chosen.</summary>
        public double NearestChosen( int i )
        {
            var nearest = double.PositiveInfinity;
            foreach ( int c in chosen ) nearest = Math.Min( nearest, ArcBetween( i, c ) );
            return nearest;
        }
    }
}
