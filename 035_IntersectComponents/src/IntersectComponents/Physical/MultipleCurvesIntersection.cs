/*
 * Finds where curves in one input list cross each other, testing each curve only against the
 * curves after it, so each pair is tested once. CastCurve turns every item into one typed shape
 * and turns triangles, rectangles and polylines into polyline curves. Each pair is put into the
 * order that Dispatch accepts, and Dispatch picks the typed Intersect overload for that pair.
 * Process collects the hits for each base curve into one twig per output: points, both curve
 * indices and a locus on each curve. Each of the five outputs gets a tree built from these twigs.
 */
using Eto.Forms;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types.Shapes;
using Grasshopper2.UI;
using System;
using System.Collections.Generic;
using System.Linq;


namespace IntersectComponents.Physical {

    [GrasshopperIO.IoId("00000000-aedb-464a-9732-b942a3e3051c")]
    [Grasshopper2.Author("EvvaLia")]
    public sealed class MultipleCurvesIntersection :

      Grasshopper2.Components.Component,

      IPinCushion {

        /// <summary>
        /// Creates a new component with its name, description and the two grouping labels, plus the
        /// 1 and Rank.Obscure values passed to Nomen.
        /// </summary>
        public MultipleCurvesIntersection() : base(
          new Nomen( "Multiple Curves",
                     "Find the intersections between multiple curves.",
                     "Intersect", "Intersection", 1, Rank.Obscure )
          ) { }

        /// <summary>
        /// Rebuilds the component from stored data through the base reader constructor.
        /// </summary>
        public MultipleCurvesIntersection( GrasshopperIO.IReader reader ) : base( reader ) { }
        
        protected override void AddInputs( Grasshopper2.Components.InputAdder inputs ) {
            
            // Twig access hands Process the whole list of curves at once, which it needs to pair
            // every curve with every later one.
            var curves = inputs.AddCurve( 
              "Curves", 
              "Cr", 
              "Curves to intersect with each other.", 
              Grasshopper2.Parameters.Access.Twig,
              Grasshopper2.Parameters.Requirement.MustExist
              );

            // These defaults intersect: the diagonal line y = x meets the radius 2 circle at about
            // (±1.41, ±1.41) and the rectangle edges y = ±0.5 at (±0.5, ±0.5). The circle meets
            // those edges near x = -1.94, inside the rectangle's x range of -3 to 1.
            var line = new Rhino.Geometry.Line( -3, -3, 0, 3, 3, 0 );
            var circle = new Rhino.Geometry.Circle( Rhino.Geometry.Plane.WorldXY, 2 ); 
            var rectangle = new Rhino.Geometry.Rectangle3d( 
              Rhino.Geometry.Plane.WorldXY, 
              new Rhino.Geometry.Interval( -3, 1 ), 
              new Rhino.Geometry.Interval( -0.5,0.5 ) );
            curves.Set( new object[]{ line, circle, rectangle } );
            
        }

        protected override void AddOutputs( Grasshopper2.Components.OutputAdder outputs ) {

            // All five outputs are trees whose twigs line up item by item, so entry k of each
            // describes the same intersection.
            var point = outputs.AddPoint(
              "Point",
              "Pt",
              "Intersection points of each curve with all subsequent curves.",
              Grasshopper2.Parameters.Access.Tree
              );

            var curveIndexA = outputs.AddInteger(
              "First Index",
              "I1",
              "Curve index of first curve for every intersection.",
              Grasshopper2.Parameters.Access.Tree
              );

            var curveIndexB = outputs.AddInteger(
              "Second Index",
              "I2",
              "Curve index of second curve for every intersection.",
              Grasshopper2.Parameters.Access.Tree
              );

            var localA = outputs.AddCurveLocus(
              "First Locus",
              "L1",
              "Locus on first curve for every intersection.",
              Grasshopper2.Parameters.Access.Tree
              );

            var localB = outputs.AddCurveLocus(
              "Second Locus",
              "L2",
              "Locus on second curve for every intersection.",
              Grasshopper2.Parameters.Access.Tree
              );

        }

        /// <summary>
        /// The only pin id declared here is the absolute tolerance pin, which matches the tolerance
        /// that Process reads with GetTolerance.
        /// </summary>
        IEnumerable<Guid> IPinCushion.SupportedPins {
            get { yield return AbsoluteTolerancePin.Id; }
        }

        #region required methods for IO and evaluation

        /// <summary>
        /// Wraps CurveBroker.CastOrConvert. Only the out value matching the returned type is
        /// meaningful. Triangles, rectangles and polylines come back as CurveType.Curve with crv
        /// set to a new PolylineCurve, which is why Dispatch has no cases for those three types. A
        /// result of CurveType.None tells the caller to skip the item.
        /// </summary>
        CurveType CastCurve( object data, 
          out Rhino.Geometry.Line lin,
          out Triangle tri,
          out Rhino.Geometry.Rectangle3d rec,
          out Rhino.Geometry.Polyline pln,
          out Rhino.Geometry.Circle cir,
          out Rhino.Geometry.Arc arc, 
          out Rhino.Geometry.Curve crv ) {

          // Same as CurveBroker.CastOrConvert(), but it auto-promotes triangles, rectangles and polylines to polyline curves
          var t = CurveBroker.CastOrConvert( data, out lin, out tri, out rec, out pln, out cir, out arc, out crv );
            
            if ( t == CurveType.Triangle ) {
                t = CurveType.Curve;
                crv = new Rhino.Geometry.PolylineCurve( tri.ToPolyline() );
            }

            if ( t == CurveType.Rectangle ) {
                t = CurveType.Curve;
                crv = new Rhino.Geometry.PolylineCurve( rec.ToPolyline() );
            }

            if ( t == CurveType.Polyline ) {
                t = CurveType.Curve;
                crv = new Rhino.Geometry.PolylineCurve( pln );
            }

            return t;

        }

        /// <summary>
        /// Produces one twig per processed base curve. For example, the three default curves give
        /// pairs (0,1), (0,2) and (1,2), and so two twigs: curve 0 with its hits on curves 1 and 2,
        /// and curve 1 with its hits on curve 2.
        /// </summary>
        protected override void Process( Grasshopper2.Components.IDataAccess access ) {

            access.GetITwig( 0, out var curves );
            access.GetTolerance( out double tolerance );
            access.RectifyNonNegative( ref tolerance, "tolerance" );

            // Parallel lists that each gain one twig per processed base curve i, in the same
            // order. Their positions therefore agree across all five outputs.
            var pointTwigs = new List<Twig<Rhino.Geometry.Point3d>>();
            var indexATwigs = new List<Twig<int>>();
            var indexBTwigs = new List<Twig<int>>();
            var localTwigsA = new List<Twig<CurveLocus>>();
            var localTwigsB = new List<Twig<CurveLocus>>();

            // The last curve has no later curve to pair with, so the outer loop stops one short.
            // With zero or one curves the loop does not run and all outputs are empty trees.
            for ( int i = 0; i < curves.LeafCount - 1; i++ ) {
                if ( curves.NullAt( i ) ) continue;

                var typeA = CastCurve( curves.ItemAt(i), 
                  out var linA, out var triA, out var recA, 
                  out var plnA, out var cirA, out var arcA, out var crvA );

                if ( typeA == CurveType.None ) continue; // base curve is invalid, skip
                
                // Each entry holds the hit, the index j of the other curve, and whether the pair
                // was swapped before Dispatch.
                var intersections = new List<(IntersectionResult, int, bool)>( );

                // Starting at i + 1 avoids testing a curve against itself and avoids reporting the
                // pair (j, i) again after (i, j).
                for ( int j = i + 1; j < curves.LeafCount; j++ ) {
                    if ( curves.NullAt( j ) ) continue;

                    var typeB = CastCurve( curves.ItemAt(j), 
                      out var linB, out var triB, out var recB, 
                      out var plnB, out var cirB, out var arcB, out var crvB);

                    if ( typeB == CurveType.None ) continue; // cutter curve is invalid, skip

                    // Dispatch covers each mixed pair in only one order, for example Line with
                    // Circle but not Circle with Line. A pair whose first type compares greater
                    // than the second is swapped before the call, and swapOrder records that.
                    var swapOrder = false;
                    if ( typeA > typeB ) {
                        Swap( ref typeA, ref typeB );
                        Swap( ref linA, ref linB );
                        Swap( ref triA, ref triA );
                        Swap( ref recA, ref recA );
                        Swap( ref plnA, ref plnB );
                        Swap( ref cirA, ref cirB );
                        Swap( ref arcA, ref arcB );
                        Swap( ref crvA, ref crvB );
                        swapOrder = true;
                    }

                    // Only the values that belong to typeA and typeB are read. The other typed
                    // arguments are ignored.
                    var intersect = Dispatch( typeA, typeB, 
                      linA, linB, 
                      triA, triB, recA, recB, 
                      plnA, plnB, cirA, cirB, arcA, arcB, 
                      crvA, crvB, 
                      tolerance);

                    // A null result means Dispatch had no case for this pair of types. An empty
                    // list means the curves were tested and do not meet.
                    if ( intersect != null ) {
                        // Puts the A and B values back into their order from before the swap.
                        if ( swapOrder ) {
                            Swap( ref typeA, ref typeB );
                            Swap( ref linA, ref linB );
                            Swap( ref triA, ref triA );
                            Swap( ref recA, ref recA );
                            Swap( ref plnA, ref plnB );
                            Swap( ref cirA, ref cirB );
                            Swap( ref arcA, ref arcB );
                            Swap( ref crvA, ref crvB );
                        }
                        foreach ( var h in intersect ) intersections.Add( ( h, j, swapOrder ) );
                    }
                }

                // Convert intersections of cutter 'i' to twigs
                pointTwigs.Add( Garden.TwigFromList( intersections.Select( h => h.Item1.Location ) ) );
                // Every entry in this twig names base curve i as the first curve.
                indexATwigs.Add( Garden.TwigFromList( intersections.Select( _ => i ) ) );
                indexBTwigs.Add( Garden.TwigFromList( intersections.Select( h => h.Item2 ) ) );
                // When swapOrder is set, curve i was passed second, so its locus is in LocusB. For
                // example, if curve i was a circle and curve j a line, Intersect(line, circle) ran
                // and LocusA belongs to the line, so the first-locus output takes LocusB.
                localTwigsA.Add( Garden.TwigFromList(
                  intersections.Select( h => h.Item3 ? h.Item1.LocusB : h.Item1.LocusA ) ) );
                localTwigsB.Add( Garden.TwigFromList(
                  intersections.Select( h => h.Item3 ? h.Item1.LocusA : h.Item1.LocusB ) ) );
            }

            // Package up output trees
            access.SetTree( 0, Garden.TreeFromTwigs<Rhino.Geometry.Point3d>( pointTwigs ) );
            access.SetTree( 1, Garden.TreeFromTwigs<int>( indexATwigs ) );
            access.SetTree( 2, Garden.TreeFromTwigs<int>( indexBTwigs ) );
            access.SetTree( 3, Garden.TreeFromTwigs<CurveLocus>( localTwigsA ) );
            access.SetTree( 4, Garden.TreeFromTwigs<CurveLocus>( localTwigsB ) );
        }

        #endregion

        #region auxiliary methods for the Process() method

        /// <summary>
        /// Immutable record of one hit: the point, plus its position on the first and on the second
        /// curve as passed to Intersect.
        /// </summary>
        readonly struct IntersectionResult {

            public Rhino.Geometry.Point3d Location { get; }

            public CurveLocus LocusA { get; }
            
            public CurveLocus LocusB { get; }

            public IntersectionResult(Rhino.Geometry.Point3d location, CurveLocus locusA, CurveLocus locusB) {
                Location = location;
                LocusA = locusA;
                LocusB = locusB;
            }
        }

        /// <summary>
        /// Selects the Intersect overload from the two type tags. Each curve arrives in every typed
        /// form, but only the parameter matching its tag is used. The cases are laid out for pairs
        /// ordered Line, Circle, Arc, Curve, with the lower kind first. Any other combination,
        /// including CurveType.None, returns null.
        /// </summary>
        static List<IntersectionResult> Dispatch ( 
          CurveType t1, CurveType t2, 
          Rhino.Geometry.Line lin1, Rhino.Geometry.Line lin2,
          Triangle tri1, Triangle tri2,
          Rhino.Geometry.Rectangle3d rec1, Rhino.Geometry.Rectangle3d rec2,
          Rhino.Geometry.Polyline pln1, Rhino.Geometry.Polyline pln2,
          Rhino.Geometry.Circle cir1, Rhino.Geometry.Circle cir2,
          Rhino.Geometry.Arc arc1, Rhino.Geometry.Arc arc2, 
          Rhino.Geometry.Curve crv1, Rhino.Geometry.Curve crv2,
          double tolerance ) {
            
            switch ( t1 ) {
                case CurveType.Line: 
                    switch ( t2 ) {
                        case CurveType.Line:      return Intersect( lin1, lin2, tolerance );
                        case CurveType.Circle:    return Intersect( lin1, cir2, tolerance );
                        case CurveType.Arc:       return Intersect( lin1, arc2, tolerance );
                        case CurveType.Curve:     return Intersect( lin1, crv2, tolerance );
                        default:                  return null;
                    }
                case CurveType.Circle:
                    switch ( t2 ) {
                        case CurveType.Circle:    return Intersect( cir1, cir2, tolerance );
                        case CurveType.Arc:       return Intersect( cir1, arc2, tolerance );
                        case CurveType.Curve:     return Intersect( cir1, crv2, tolerance );
                        default:                  return null;
                    }
                case CurveType.Arc:
                    switch ( t2 ) {
                        case CurveType.Arc:       return Intersect( arc1, arc2, tolerance );
                        case CurveType.Curve:     return Intersect( arc1, crv2, tolerance );
                        default:                  return null;
                    }
                case CurveType.Curve:
                    if ( t2 == CurveType.Curve ) return Intersect( crv1, crv2, tolerance );
                    return null;
                default:
                    return null;
            }

        }

        /// <summary>
        /// Exchanges two values in place. Process uses it to swap and then restore the typed A and
        /// B variables around a Dispatch call.
        /// </summary>
        static void Swap<T> ( ref T a, ref T b ) { var tem = a; a = b; b = tem; }

        //  ------ explicit intersection functions ------

        static List<IntersectionResult> Intersect( Rhino.Geometry.Line a, Rhino.Geometry.Line b, double tolerance ) {
            // In the tuples returned by CurveCurveIntersection.Intersect, Item1 and Item2 become
            // loci on a and b and Item3 is the point. The same mapping holds in every overload
            // below.
            var results = new List<IntersectionResult>( );
            foreach ( var x in CurveCurveIntersection.Intersect( a, b, tolerance ) ) {
                results.Add( new IntersectionResult( x.Item3, CurveLocus.FromParameter( x.Item1 ), CurveLocus.FromParameter( x.Item2 ) ) );
            }
            return results;
        }

        /// <summary>
        /// Line against circle is handled directly. A circle is closed, so no range filter on the
        /// hits is needed.
        /// </summary>
        static List<IntersectionResult> Intersect( Rhino.Geometry.Line a, Rhino.Geometry.Circle b, double tolerance ) {
            var results = new List<IntersectionResult>( );
            foreach ( var x in CurveCurveIntersection.Intersect( a, b, tolerance ) ) {
                results.Add( new IntersectionResult( x.Item3, CurveLocus.FromParameter( x.Item1 ), CurveLocus.FromParameter( x.Item2 ) ) );
            }
            return results;
        }

        /// <summary>
        /// The arc is intersected as a full Rhino curve. IsOnArc is then applied to the hit
        /// parameter on b, and only hits that pass become results.
        /// </summary>
        static List<IntersectionResult> Intersect( Rhino.Geometry.Line a, Rhino.Geometry.Arc b, double tolerance ) {
            var crv = CurveBroker.ToRhinoCurve( b );
            var results = new List<IntersectionResult>( );
            foreach ( var x in CurveCurveIntersection.Intersect( a, crv, tolerance ) ) {
                if ( CurveCurveIntersection.IsOnArc( b, x.Item2 ) ) {
                    results.Add( new IntersectionResult( x.Item3, CurveLocus.FromParameter( x.Item1 ), CurveLocus.FromParameter( x.Item2 ) ) );
                }
            }
            return results;
        }

        /// <summary>
        /// A line against a general curve maps every hit straight into a result, with no filtering.
        /// </summary>
        static List<IntersectionResult> Intersect( Rhino.Geometry.Line a, Rhino.Geometry.Curve b, double tolerance ) {
            var results = new List<IntersectionResult>( );
            foreach ( var x in CurveCurveIntersection.Intersect( a, b, tolerance ) ) {
                results.Add( new IntersectionResult( x.Item3, CurveLocus.FromParameter( x.Item1 ), CurveLocus.FromParameter( x.Item2 ) ) );
            }
            return results;
        }

        /// <summary>
        /// Two circles are intersected directly, and each hit is kept.
        /// </summary>
        static List<IntersectionResult> Intersect( Rhino.Geometry.Circle a, Rhino.Geometry.Circle b, double tolerance ) {
            var results = new List<IntersectionResult>( );
            foreach ( var x in CurveCurveIntersection.Intersect( a, b, tolerance ) ) {
                results.Add( new IntersectionResult( x.Item3, CurveLocus.FromParameter( x.Item1 ), CurveLocus.FromParameter( x.Item2 ) ) );
            }
            return results;
        }

        /// <summary>
        /// Both shapes are converted to Rhino curves before intersecting. Only the arc side is
        /// checked with IsOnArc, because the circle has no span limits.
        /// </summary>
        static List<IntersectionResult> Intersect( Rhino.Geometry.Circle a, Rhino.Geometry.Arc b, double tolerance ) {
            var crvA = CurveBroker.ToRhinoCurve( a );
            var crvB = CurveBroker.ToRhinoCurve( b );
            var results = new List<IntersectionResult>( );
            foreach ( var x in CurveCurveIntersection.Intersect( crvA, crvB, tolerance ) ) {
                if ( CurveCurveIntersection.IsOnArc( b, x.Item2 ) ) {
                    results.Add( new IntersectionResult( x.Item3, CurveLocus.FromParameter( x.Item1 ), CurveLocus.FromParameter( x.Item2 ) ) );
                }
            }
            return results;
        }

        /// <summary>
        /// Both the circle and the general curve go through CurveBroker.ToRhinoCurve before the
        /// curve-to-curve intersection, and every hit is kept.
        /// </summary>
        static List<IntersectionResult> Intersect( Rhino.Geometry.Circle a, Rhino.Geometry.Curve b, double tolerance ) {
            var crvA = CurveBroker.ToRhinoCurve( a );
            var crvB = CurveBroker.ToRhinoCurve( b );
            var results = new List<IntersectionResult>( );
            foreach ( var x in CurveCurveIntersection.Intersect( crvA, crvB, tolerance ) ) {
                results.Add( new IntersectionResult( x.Item3, CurveLocus.FromParameter( x.Item1 ), CurveLocus.FromParameter( x.Item2 ) ) );
            }
            return results;
        }

        /// <summary>
        /// Both arcs are intersected directly. A hit is kept only if IsOnArc passes for its
        /// parameter on a and its parameter on b.
        /// </summary>
        static List<IntersectionResult> Intersect( Rhino.Geometry.Arc a, Rhino.Geometry.Arc b, double tolerance ) {
            var results = new List<IntersectionResult>( );
            foreach ( var x in CurveCurveIntersection.Intersect( a, b, tolerance ) ) {
                if ( CurveCurveIntersection.IsOnArc( a, x.Item1 ) && CurveCurveIntersection.IsOnArc( b, x.Item2 ) ) {
                    results.Add( new IntersectionResult( x.Item3, CurveLocus.FromParameter( x.Item1 ), CurveLocus.FromParameter( x.Item2 ) ) );
                }
            }
            return results;
        }

        /// <summary>
        /// The arc is converted to a Rhino curve, and IsOnArc is checked only against its own
        /// parameter (Item1). Hits on the general curve b are not filtered.
        /// </summary>
        static List<IntersectionResult> Intersect( Rhino.Geometry.Arc a, Rhino.Geometry.Curve b, double tolerance ) {
            var crvA = CurveBroker.ToRhinoCurve( a );
            var results = new List<IntersectionResult>( );
            foreach ( var x in CurveCurveIntersection.Intersect( crvA, b, tolerance ) ) {
                if ( CurveCurveIntersection.IsOnArc( a, x.Item1 ) ) {
                    results.Add( new IntersectionResult( x.Item3, CurveLocus.FromParameter( x.Item1 ), CurveLocus.FromParameter( x.Item2 ) ) );
                }
            }
            return results;
        }

        /// <summary>
        /// The most general case: both inputs are Rhino curves, including the polyline curves made
        /// by CastCurve, and each hit is kept.
        /// </summary>
        static List<IntersectionResult> Intersect( Rhino.Geometry.Curve a, Rhino.Geometry.Curve b, double tolerance ) {
            var results = new List<IntersectionResult>( );
            foreach ( var x in CurveCurveIntersection.Intersect( a, b, tolerance ) ) {
                results.Add( new IntersectionResult( x.Item3, CurveLocus.FromParameter( x.Item1 ), CurveLocus.FromParameter( x.Item2 ) ) );
            }
            return results;
        }

        #endregion

    }

}
