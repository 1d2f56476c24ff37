/*
 * Finds up to a given number of cloud points nearest to a search point, keeping only those whose
 * distance lies between an optional minimum and maximum radius, and outputs the points, their leaf
 * indices and their distances. Process reads and normalises the inputs first, then chooses a
 * search path by cloud size. Clouds under 256 items get a linear scan. Larger clouds query a
 * spatial tree from GetCachedTree, which reuses trees across calls as long as the same twig
 * instance comes back. Every output item carries the metadata of the source leaf it came from.
 */
using System;
using System.Collections.Generic;
using Grasshopper2;
using Grasshopper2.Collections;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Doc;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.Geometry.SpatialTree;
using Grasshopper2.Parameters;
using Grasshopper2.Types.Fields;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;

namespace VectorComponents
{
    [IoId("00000000-9e04-45d2-837d-e74c5520f5af")]
    [Author("JohnD")]
    public sealed class ClosestPoints : ModularComponent
    {
        /// <summary>
        /// GetCachedTree holds this lock for the whole lookup-or-build, so scans and insertions on
        /// _cache never interleave.
        /// </summary>
        private readonly object _lock = new object( );
        /// <summary>
        /// Parallel arrays: A holds a cloud twig and B, at the same position, the tree built from
        /// that twig's non-null items. Entries are matched by reference, not by content.
        /// </summary>
        private readonly DualArray<Twig<Point3d>, SpatialTree<Point3d>> _cache = new DualArray<Twig<Point3d>, SpatialTree<Point3d>>( );

        public ClosestPoints( )
          : base( new Nomen( "Closest Points", "Find the group of closest points within a search radius.", "Vector", "Point", 40, Rank.Normal ) )
        {
        }

        public ClosestPoints(GrasshopperIO.IReader reader)
          : base( reader )
        {
        }

        protected override void AddInputs(ModularInputAdder inputs)
        {
            // The default cloud is 100 Fibonacci samples of the unit square, scaled by 10 and
            // shifted by 1. So u = 0.5 becomes x = 6, and the cloud fills the square from 1 to 11
            // in XY.
            Maths.PseudoRandom.FibonacciUnitSquare( 100, out double[] u, out double[] v );
            Rhino.Geometry.Point3d[] examples = new Rhino.Geometry.Point3d[u.Length];
            for ( int i = 0; i < u.Length; ++i )
                examples[i] = new Rhino.Geometry.Point3d( 1.0 + u[i] * 10.0, 1.0 + v[i] * 10.0, 0.0 );

            inputs.RegularAdder.AddPoint("Point", "Pt", "Starting point for nearest point search.", Access.Item, Requirement.MustExist)
                .Set(new[] { Point3d.Origin });
            inputs.RegularAdder.AddPoint("Cloud", "Cl", "Point cloud to search.", Access.Twig, Requirement.MustExist)
                .Set(examples);
            inputs.RegularAdder.AddInteger("Group", "Gr", "Maximum size of local group.", Access.Item, Requirement.MustExist)
                .Set(new[] { 1 });
            inputs.AddHiddenField("Minimum Radius",
                                  "R-",
                                  "Optional minimum radius. Points closer than this value will be omitted from the local group.",
                                  "Radius",
                                  OpenColor.Yellow4,
                                  Access.Item,
                                  Requirement.MayBeMissing);
            inputs.AddHiddenField("Maximum Radius",
                                  "R+",
                                  "Optional maximum radius. Points further than this value will be omitted from the local group.",
                                  "Radius",
                                  OpenColor.Yellow6,
                                  Access.Item,
                                  Requirement.MayBeMissing);
            // Indices 3 and 4 are the two hidden fields, counted in the order they were added
            // above, so reordering the adds would move these icons.
            inputs[3].CustomValues.Set("__icon", "MinimumRadius");
            inputs[4].CustomValues.Set("__icon", "MaximumRadius");
        }

        protected override void AddOutputs(ModularOutputAdder outputs)
        {
            outputs.RegularAdder.AddPoint("Points", "Pt", "All the points in the local group.", Access.Twig);
            outputs.RegularAdder.AddInteger("Indices", "Ix", "Indices of points in the local group.", Access.Twig);
            outputs.RegularAdder.Add(CreateDistancesParameter());
        }

        private static Grasshopper2.Parameters.Standard.NumberParameter CreateDistancesParameter()
        {
            return new Grasshopper2.Parameters.Standard.NumberParameter(
              new Nomen("Distances", "Distance from the search point to each point in the local group.", null, null, 0, Rank.Normal), Access.Twig
            ) { UserName = "Dx" };
        }

        public override void VariableParameterMaintenance()
        {
            base.VariableParameterMaintenance();

            // Puts the Distances parameter back at position 2 whenever only two outputs exist, so
            // the third SetTwig in Process always has a target.
            if (Parameters.OutputCount == 2)
                Parameters.AddOutput(CreateDistancesParameter(), 2);
        }

        protected override void Process(IDataAccess access)
        {
            access.GetItem( 0, out Point3d search_pt );
            access.GetTwig( 1, out Twig<Point3d> pt_twig );
            access.GetItem( 2, out int group_count );
            // After rectification a group size of 0 returns here with no output set, so an empty
            // group gives no data rather than empty twigs.
            access.RectifyNonNegative( ref group_count, "group size" );
            if ( group_count == 0 )
                return;

            access.GetItem( 3, out Field minRadiusField );
            access.GetItem( 4, out Field maxRadiusField );

            // Without fields the band is [0, +∞), which accepts every point. When a field is
            // given, it is sampled at the search point, so one radius applies to the whole query.
            double minRadius = 0;
            double maxRadius = double.PositiveInfinity;
            if ( minRadiusField != null )
                minRadius = minRadiusField.ScalarAt( search_pt );
            if ( maxRadiusField != null )
                maxRadius = maxRadiusField.ScalarAt( search_pt );
            access.RectifyNonNegative( ref minRadius, "minimum search radius" );
            access.RectifyNonNegative( ref maxRadius, "maximum search radius" );
            // Orders the pair so minRadius ≤ maxRadius, e.g. 5 and 2 become 2 and 5, instead of
            // leaving an empty band.
            Maths.Sort( ref minRadius, ref maxRadius );

            if ( pt_twig.ItemCount == 0 )
                return;

            Pear<Point3d>[] ptRes = null;
            Pear<int>[] ixRes = null;
            Pear<double>[] disRes = null;

            // The cut-off is 256 items. Below it the search walks the leaves directly. At or above
            // it the search goes through a cached tree.
            if ( pt_twig.ItemCount < 256 )
            {
                // Small clouds: single-pass farthest-tracking select of the
                // kept candidates. Skips the per-call spatial tree build that
                // dominates at this size, and distances come for free from
                // the cull predicate.
                Maths.MinimumSearchMultiple<int> search = new Maths.MinimumSearchMultiple<int>( group_count, maxRadius );
                // Walks every leaf and skips nulls, so i is already a leaf index and needs no
                // remapping later.
                for ( int i = 0; i < pt_twig.LeafCount; ++i )
                {
                    if ( pt_twig.NullAt( i ) )
                        continue;

                    Point3d pt = pt_twig.ItemAt( i );
                    double dis = pt.DistanceTo( search_pt );
                    // Both radius bounds are inclusive here, so a point at exactly minRadius or
                    // maxRadius is still offered to the search.
                    if ( dis >= minRadius && dis <= maxRadius )
                        search.Consider( dis, i );
                }

                ptRes = new Pear<Point3d>[search.Count];
                ixRes = new Pear<int>[search.Count];
                disRes = new Pear<double>[search.Count];
                for ( int i = 0; i < search.Count; ++i )
                {
                    // Each entry pairs the distance computed above with the leaf index passed to
                    // Consider.
                    var (dis, pi) = search[i];
                    ptRes[i] = pt_twig[pi];
                    ixRes[i] = Garden.Pear( pi, pt_twig.MetaAt( pi ) );
                    disRes[i] = Garden.Pear( dis, pt_twig.MetaAt( pi ) );
                }
            }
            else
            {
                SpatialTree<Point3d> tree = GetCachedTree(pt_twig);
                int[] ix = tree.NearestItems(new Locus(search_pt), group_count, minRadius, maxRadius);

                // The tree was built from the non-null items only, so its indices count non-null
                // items. They are converted to leaf indices only when nulls exist, because without
                // nulls the two numberings coincide.
                if ( pt_twig.NullCount > 0 )
                    for ( int i = 0; i < ix.Length; ++i )
                        ix[i] = pt_twig.GetNonNullIndex( ix[i] );

                ptRes = new Pear<Point3d>[ix.Length];
                ixRes = new Pear<int>[ix.Length];
                disRes = new Pear<double>[ix.Length];
                for ( int i = 0; i < ix.Length; ++i )
                {
                    int index = ix[i];
                    ptRes[i] = pt_twig[index];
                    ixRes[i] = Garden.Pear( index, pt_twig.MetaAt( index ) );
                    // This path gets no distances from the tree query, so each one is computed
                    // again from the search point.
                    disRes[i] = Garden.Pear( search_pt.DistanceTo( pt_twig.ItemAt( index ) ), pt_twig.MetaAt( index ) );
                }
            }

            access.SetTwig( 0, Garden.TwigFromPears( ptRes ) );
            access.SetTwig( 1, Garden.TwigFromPears( ixRes ) );
            access.SetTwig( 2, Garden.TwigFromPears( disRes ) );
        }

        private SpatialTree<Point3d> GetCachedTree(Twig<Point3d> twig)
        {
            lock (_lock)
            {
                for ( int i = 0; i < _cache.Count; ++i )
                    if ( ReferenceEquals( _cache.A[i], twig ) )
                        return _cache.B[i];

                // A miss builds a new tree from the non-null items. When more than 64 entries are
                // held, the whole cache is emptied before the new entry is added.
                SpatialTree<Point3d> tree = CommonTrees.Point3Tree( twig.NonNullItems );
                if ( _cache.Count > 64 )
                    _cache.Clear( );
                _cache.Add( twig, tree );
                return tree;
            }
        }
    }
}
