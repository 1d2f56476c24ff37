using System.Collections.Generic;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Doc;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Geometry.SpatialTree;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;

namespace VectorComponents
{
    [IoId("00000000-b8e2-4d39-9c2a-1f7d4a6e3c52")]
    [Author("JaneS")]
    public sealed class PointGroupByDensity : ModularComponent
    {
        public PointGroupByDensity( )
            : base( new Nomen( "Group By Density", "Cluster densely-packed points into groups, leaving sparse outliers out as noise.", "Vector", "Point", 40, Rank.Normal ) )
        {
        }

        public PointGroupByDensity(GrasshopperIO.IReader reader)
            : base( reader )
        {
        }

        protected override void AddInputs(ModularInputAdder inputs)
        {
            Point3d[] pts = VectorComponents.Distribution.PopulateRectangle.WhiteNoise( 200, new Interval( -5, 5 ), new Interval( -5, 5 ) );
            inputs.RegularAdder.AddPoint("Points", "Pt", "Points to group.", Access.Twig, Requirement.MustExist)
                .Set(pts);
            inputs.RegularAdder.AddNumber("Distance", "Dt", "Neighbourhood radius used to count how many points sit close to each candidate.", Access.Item, Requirement.MustExist)
                .Set(new[] { 0.75 });
            inputs.RegularAdder.AddInteger(
                "Minimum Points",
                "Mp",
                "Minimum number of points (including the point itself) inside the neighbourhood radius for a point to anchor a group. Points with fewer neighbours are dropped as noise.",
                Access.Item,
                Requirement.MustExist)
                .Set(new[] { 4 });
        }

        protected override void AddOutputs(ModularOutputAdder outputs)
        {
            outputs.RegularAdder.AddPoint("Points", "Pt", "Points in each group, one branch per group.", Access.Tree);
            outputs.RegularAdder.AddInteger("Indices", "Ix", "Indices of points in each group (relative to the input cloud), one branch per group.", Access.Tree);
            outputs.AddPoint(
                "Outliers Points",
                "Op",
                "Points classified as noise — those without enough neighbours to anchor or join a group.",
                "Outliers",
                OpenColor.Red5,
                Access.Twig);
            outputs.AddInteger(
                "Outliers Indices",
                "Oi",
                "Indices of the noise points relative to the input cloud.",
                "Outliers",
                OpenColor.Orange5,
                Access.Twig);
            outputs[2].CustomValues.Set("__icon", "OutlierPoint");
            outputs[3].CustomValues.Set("__icon", "OutlierIndex");
        }

        protected override void Process(IDataAccess access)
        {
            access.GetTwig( 0, out Twig<Point3d> pointTwig );
            access.GetItem( 1, out double distance );
            access.GetItem( 2, out int minPoints );
            access.RectifyNonNegative( ref distance, "neighbourhood radius" );
            access.RectifyNonNegative( ref minPoints, "minimum points" );

            if ( pointTwig.ItemCount == 0 )
                return;
            if ( distance <= 0 )
                return;
            // A rectified 0 becomes 1, which makes every point a core, so no point ends up as
            // noise.
            if ( minPoints < 1 )
                minPoints = 1;

            SpatialTree<TaggedPoint> tree = new SpatialTree<TaggedPoint>( TaggedPoint.Map );
            for ( int i = 0; i < pointTwig.LeafCount; ++i ) {
                if ( pointTwig.NullAt( i ) )
                    continue;
                tree.Add( new TaggedPoint( pointTwig.ItemAt( i ), i ) );
            }

            int n = tree.Count;
            if ( n == 0 )
                return;

            int[] label = new int[n]; // 0 = unvisited | -1 = noise | >0 = group index (1-based)
            var groups = new List<List<int>>( );
            var queue = new System.Collections.Generic.Queue<int>( );

            for ( int i = 0; i < n; ++i ) {
                if ( label[i] != 0 )
                    continue;

                Point3d pti = tree[i].P;
                // The sphere is centred on the point itself, so the point is always among its own
                // neighbours and counts toward minPoints.
                int[] neighbours = tree.FindInSphere( new SphericalBall( new Locus( pti.X, pti.Y, pti.Z ), distance ) );
                // Noise here is provisional. The point can still be taken into a later group if it
                // lies within range of a core point.
                if ( neighbours.Length < minPoints ) {
                    label[i] = -1;
                    continue;
                }

                // Group numbers start at 1 so that 0 can mean unvisited and -1 noise in the label
                // array.
                int groupIdx = groups.Count + 1;
                var current = new List<int>( );
                groups.Add( current );

                label[i] = groupIdx;
                current.Add( tree[i].I );

                queue.Clear( );
                // Seeds the queue with the core's neighbours. The queue may receive the same index
                // more than once, and the label checks below discard repeats.
                for ( int k = 0; k < neighbours.Length; ++k ) {
                    int j = neighbours[k];
                    if ( j == i )
                        continue;
                    queue.Enqueue( j );
                }

                // With minPoints 4, a dequeued point that has only 2 others in range (3 counting
                // itself) still joins the group but adds no neighbours to the queue.
                while ( queue.Count > 0 ) {
                    int j = queue.Dequeue( );
                    if ( label[j] == -1 ) {
                        // previously flagged as noise but reachable from a core point — promote to border
                        label[j] = groupIdx;
                        current.Add( tree[j].I );
                        continue;
                    }
                    // A point already labelled with a group, this one or an earlier one, is never
                    // moved.
                    if ( label[j] != 0 )
                        continue;

                    label[j] = groupIdx;
                    current.Add( tree[j].I );

                    Point3d ptj = tree[j].P;
                    int[] neighboursJ = tree.FindInSphere( new SphericalBall( new Locus( ptj.X, ptj.Y, ptj.Z ), distance ) );
                    // Only core points extend the search. A border point stays in the group but
                    // its own neighbours are not queued.
                    if ( neighboursJ.Length < minPoints )
                        continue;

                    for ( int k = 0; k < neighboursJ.Length; ++k ) {
                        int m = neighboursJ[k];
                        // Neighbours already in a group are not queued again. Noise-labelled ones
                        // are, so they can be promoted to border points.
                        if ( label[m] == 0 || label[m] == -1 )
                            queue.Enqueue( m );
                    }
                }
            }

            PointGroupOutput.Emit( access, pointTwig, groups, 0, 1 );

            // Only points still labelled -1 after every group has been grown are reported as
            // outliers, in tree order, on outputs 2 and 3.
            var noiseIndices = new List<int>( );
            for ( int i = 0; i < n; ++i ) {
                if ( label[i] == -1 )
                    noiseIndices.Add( tree[i].I );
            }
            PointGroupOutput.EmitFlat( access, pointTwig, noiseIndices, 2, 3 );
        }
    }
}
