using System.Collections.Generic;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Doc;
using Grasshopper2.Geometry.SpatialTree;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;

namespace VectorComponents
{
    [IoId("00000000-7239-45f1-908b-4605e3529f10")]
    [Author("JaneS")]
    public sealed class PointGroupByChain : Component
    {
        public PointGroupByChain( )
            : base( new Nomen( "Group By Chain", "Cluster nearby points into groups by chaining each point to its close neighbours.", "Vector", "Point", 40, Rank.Normal ) )
        {
        }

        public PointGroupByChain(GrasshopperIO.IReader reader)
            : base( reader )
        {
        }

        protected override void AddInputs(InputAdder inputs)
        {
            Point3d[] pts = VectorComponents.Distribution.PopulateRectangle.WhiteNoise( 200, new Interval( -5, 5 ), new Interval( -5, 5 ) );
            inputs.AddPoint("Points", "Pt", "Points to group.", Access.Twig, Requirement.MustExist)
                .Set(pts);
            inputs.AddNumber("Distance", "Dt", "Maximum hop distance between points in the same group.", Access.Item, Requirement.MustExist)
                .Set(new[] { 0.75 });
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddPoint("Points", "Pt", "Points in each group, one branch per group.", Access.Tree);
            outputs.AddInteger("Indices", "Ix", "Indices of points in each group (relative to the input cloud), one branch per group.", Access.Tree);
        }

        protected override void Process(IDataAccess access)
        {
            access.GetTwig( 0, out Twig<Point3d> pointTwig );
            access.GetItem( 1, out double distance );
            access.RectifyNonNegative( ref distance, "distance threshold" );

            if ( pointTwig.ItemCount == 0 )
                return;
            // A zero distance, including one rectified from a negative value, returns without
            // grouping or output.
            if ( distance <= 0 )
                return;

            SpatialTree<TaggedPoint> remaining = new SpatialTree<TaggedPoint>( TaggedPoint.Map );
            for ( int i = 0; i < pointTwig.LeafCount; ++i ) {
                if ( pointTwig.NullAt( i ) )
                    continue;
                remaining.Add( new TaggedPoint( pointTwig.ItemAt( i ), i ) );
            }

            if ( remaining.Count == 0 )
                return;

            var groups = new List<List<int>>( );
            var newFrontier = new List<TaggedPoint>( );
            var frontier = new List<TaggedPoint>( );

            while ( remaining.Count > 0 ) {
                var current = new List<int>( );
                // The seed is taken from the end of the tree. A new group starts only when the
                // previous frontier has run dry.
                int seedIdx = remaining.Count - 1;
                TaggedPoint seed = remaining[seedIdx];
                remaining.RemoveAt( seedIdx );
                current.Add( seed.I );

                frontier.Clear( );
                frontier.Add( seed );

                // Chaining is transitive. With points at x = 0, 0.5 and 1.0 and distance 0.75, all
                // three form one group even though the outer two are 1.0 apart.
                while ( frontier.Count > 0 && remaining.Count > 0 ) {
                    newFrontier.Clear( );
                    for ( int f = 0; f < frontier.Count; ++f ) {
                        TaggedPoint fp = frontier[f];
                        int[] iResult = remaining.FindInSphere( new SphericalBall( new Locus( fp.P.X, fp.P.Y, fp.P.Z ), distance ) );
                        if ( iResult.Length == 0 )
                            continue;
                        System.Array.Sort( iResult );
                        // Removing from the highest sorted index down keeps the lower indices in
                        // iResult valid for the items they refer to.
                        for ( int i = iResult.Length - 1; i >= 0; --i ) {
                            TaggedPoint added = remaining[iResult[i]];
                            remaining.RemoveAt( iResult[i] );
                            current.Add( added.I );
                            newFrontier.Add( added );
                        }
                        // Once the tree is empty, no later frontier point can find anything, so
                        // the scan stops early.
                        if ( remaining.Count == 0 )
                            break;
                    }
                    // Swaps the buffers so the points just found become the frontier, and the old
                    // frontier list is reused, cleared, on the next ring.
                    List<TaggedPoint> swap = newFrontier;
                    newFrontier = frontier;
                    frontier = swap;
                }

                groups.Add( current );
            }

            // Groups are emitted in the order they were formed, and each group lists leaf indices
            // in discovery order.
            PointGroupOutput.Emit( access, pointTwig, groups, 0, 1 );
        }
    }
}
