/*
 * Thins a point cloud by repeatedly keeping one remaining point and removing every remaining point
 * within a field-driven radius of it, until none are left. Points go into a spatial tree keyed by
 * the private Point struct, which remembers each point's leaf index in the input twig. A random
 * generator picks each next point from whatever is left, unless a seed point fixes the first pick.
 * The kept points and their leaf indices are output in the order they were picked.
 */
using System;
using System.Collections.Generic;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Doc;
using Grasshopper2.Extensions;
using Grasshopper2.Geometry.SpatialTree;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types.Fields;
using Grasshopper2.Types.Random;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;

namespace VectorComponents
{
    [IoId("00000000-4b9b-4321-a8de-5e436fc953d5")]
    [Author("JohnD")]
    public sealed class DecimatePoints : Component
    {
        public DecimatePoints( )
          : base( new Nomen( "Decimate Points", "Remove points from a cloud based on proximity.", "Vector", "Point", 10, Rank.Normal ) )
        {
        }

        public DecimatePoints(GrasshopperIO.IReader reader)
          : base( reader )
        {
        }

        protected override void AddInputs(InputAdder inputs)
        {
            // The default cloud is 1000 Van der Corput samples, stretched to a 10 by 20 rectangle
            // in XY.
            Maths.PseudoRandom.VanDerCorputUnitSquare(1000, out double[] u, out double[] v);
            Rhino.Geometry.Point3d[] pts = new Rhino.Geometry.Point3d[u.Length];
            for ( int i = 0; i < u.Length; ++i )
                pts[i] = new Rhino.Geometry.Point3d( u[i] * 10.0, v[i] * 20.0, 0.0 );
            inputs.AddPoint("Points", "Pt", "Point cloud to decimate.", Access.Twig, Requirement.MustExist)
                .Set(pts);
            inputs.AddField("Radius", "Rd", "Crater radius around each remaining point.", new UiNumber(2, 2.0m, 0.1m, 100.0m));
            inputs.AddPoint("Seed", "Sd", "Optional seed point.", Access.Item, Requirement.MayBeMissing);
            inputs.AddNumber("Bias",
                             "Bs",
                             "Picking bias. -1.0 = closest, 0.0 = random, +1.0 = furthest. (this parameter is currently ignored)",
                             new UiNumber(3, 0.0m, -1.0m, 1.0m));
            inputs.AddRandom( );

            inputs[0].Display = ObjectDisplay.Hidden;
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddPoint("Points", "Pt", "Remaining points.", Access.Twig);
            outputs.AddInteger("Indices", "Ix", "Indices of all remaining points.", Access.Twig);
        }

        protected override void Process(IDataAccess access)
        {
            access.GetTwig( 0, out Twig<Point3d> pointTwig );
            var indices = pointTwig.NonNullIndices( );
            // With fewer than two non-null points nothing can be removed, so the input twig and
            // its non-null indices are passed straight through.
            if ( indices.Length < 2 ) {
                access.SetTwig( 0, pointTwig );
                access.SetTwig( 1, indices );
            }
            else {
                access.GetItem( 1, out Field field );
                access.GetItem( 4, out RandomEngine rndEngine );

                // Each tree item stores its position and its leaf index, so items can still be
                // traced to the input after the tree is modified.
                SpatialTree<Point> tree = new SpatialTree<Point>( Point.Map );
                foreach ( int index in indices )
                    tree.Add( new Point( pointTwig.ItemAt( index ), index ) );

                System.Random rnd = rndEngine.CreateInstance( );
                int currIndex = rnd.Next( tree.Count );
                // A supplied seed replaces the random first pick with the tree item nearest to it.
                // The -1 only marks the query point as not belonging to the cloud.
                if ( access.GetItem( 2, out Point3d seed ) )
                    currIndex = tree.NearestItem( new Point( seed, -1 ) );

                List<Point> points = new List<Point>( pointTwig.ItemCount );
                while ( true ) {
                    Point curr = tree[currIndex];
                    points.Add( curr );
                    double radius = field.ScalarAt( curr.P );
                    // A NaN or negative radius keeps the current point but removes only that
                    // point, so its neighbours stay available for later picks.
                    if ( double.IsNaN( radius ) || radius < 0.0 ) {
                        tree.RemoveAt( currIndex );
                        if ( tree.Count == 0 )
                            break;
                        currIndex = rnd.Next( tree.Count );
                    }
                    else {
                        // The radius is raised to at least 1e-8 so the sphere always contains the
                        // current point at distance 0. Each pass therefore removes at least one
                        // item and the loop ends.
                        int[] iResult = tree.FindInSphere( new SphericalBall( new Locus( curr.P.X, curr.P.Y, curr.P.Z ), Math.Max( radius, 1e-8 ) ) );
                        // Sorted ascending and removed from the highest index down, so that taking
                        // out one entry cannot disturb a lower index still waiting to be removed.
                        Array.Sort( iResult );
                        for ( int i = iResult.Length - 1; i >= 0; --i ) {
                            tree.RemoveAt( iResult[i] );
                        }

                        if ( tree.Count == 0 )
                            break;

                        currIndex = rnd.Next( tree.Count );
                    }
                }

                // Pear lookup by stored leaf index carries each kept point's original metadata
                // into the output.
                Twig<Point3d> ptRes = Garden.TwigFromPears<Point3d>(points.ConvertAll<Pear<Point3d>>(pt => pointTwig[pt.I]));
                Twig<int> ixRes = Garden.TwigFromValues<int>(points.ConvertAll<int>(pt => pt.I).ToArray( ));

                access.SetTwig( 0, ptRes );
                access.SetTwig( 1, ixRes );
            }
        }

        private struct Point
        {
            public readonly Point3d P;
            public readonly int I;

            public Point(Point3d p, int i)
            {
                this.P = p;
                this.I = i;
            }

            public static void Map(Point p, out double x, out double y, out double z)
            {
                Point3d pt = p.P;
                x = pt.X;
                y = pt.Y;
                z = pt.Z;
            }
        }
    }
}
