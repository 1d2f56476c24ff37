/*
 * Traces contour lines of a field's scalar value over a surface, brep, SubD or mesh. The input is
 * turned into a mesh (a copy for meshes, a fresh meshing otherwise) and triangulated. The field is
 * then sampled once per topology vertex. For each requested iso value, every topology edge whose
 * two end values fall on different sides of the value is marked. The crossing point on that edge
 * is refined by a bracketing root search, and each triangle touching such an edge contributes a
 * segment between its two crossings. Segments per value are joined into polylines, and all values'
 * polylines are returned together. Vertex sampling, iso values and crossing refinement run through
 * ParallelBudget.For.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using GrasshopperIO;
using Grasshopper2;
using Grasshopper2.  Doc;
using Grasshopper2.Components;
using Grasshopper2.  Parameters;
using Grasshopper2.Parallel;
using  Grasshopper2.Data;
using  Grasshopper2.Extensions;
using Grasshopper2.Parameters.Standard;    
using Grasshopper2.Types;
using Grasshopper2.   Types.Fields;
using Grasshopper2.Types.Fields.Standard;
using Grasshopper2.UI;
using Rhino;
using    Rhino.Geometry;
using Rhino.Geometry.Collections;
using Rhino.Geometry.Intersect;
using Mesh = Rhino.Geometry.Mesh;
using Polyline = Rhino.Geometry.Polyline;
using Surface = Rhino.Geometry.Surface;

namespace VectorComponents.Fields
{
    [IoId("00000000-96C5-4276-9588-498791DB0B2A")]
    [Author("SamK")]
    public sealed class FieldIsoCurveOnMesh : Component, IPinCushion
    {
        public
                FieldIsoCurveOnMesh() : base(new Nomen("Field Iso On Shape", "Display field magnitude isocurves on a surface or mesh.", "Vector", "Field", 20, Rank.Important)) { }

        public FieldIsoCurveOnMesh(IReader reader) : base(reader) { }

        protected override void AddInputs(InputAdder          inputs)
        {
            inputs.AddField ("Field"       ,  "Fl", "Field to contour.", Access.Item, Requirement.MustExist ).Set(new Field[] { new SimplexScalarField(
                Plane.WorldXY, 1, -1.0, 1.0, 1.0, 5.0,
                1.0) });
            var surface = inputs.AddSurface("Surface", "Sf", "Surface or mesh to contour on.", Access.Item, Requirement.MustExist );
            surface.Set(Mesh.CreateQuadSphere(new Sphere(Point3d.Origin, 10), 5));
            surface.AcceptMeshes = true;
            inputs.AddNumber (  "Iso Values"    ,  "Vl", "Value thresholds for field isocurves.", Access.Twig, Requirement.MustExist).Set(-0.6, -0.3, 0.0, 0.3, 0.6);
        }
        protected override void AddOutputs( OutputAdder        outputs) { outputs.AddCurve("Isocurves", "Ic", "Isocurves on the Mesh.", Access.Twig); }

        /// <summary>
        /// Exposing the absolute tolerance pin lets GetTolerance supply the value used to drop tiny
        /// segments and to join them into polylines.
        /// </summary>
        IEnumerable<Guid> IPinCushion.SupportedPins { get { yield return AbsoluteTolerancePin.Id; } }

        protected override void Process(IDataAccess access)
        {
            access.GetItem(0, out Field field);
            access.GetItem(1, out object geometry);
            access.GetTwig(2, out Twig<double> isovals);
            access.GetTolerance(out double tol);

            var mesh = geometry as Mesh;
            // A mesh input is copied because IsoCurvesOnMesh converts quads to triangles in place,
            // which would otherwise alter the caller's mesh.
            if (mesh != null) mesh = mesh.DuplicateMesh();
            else
            {
                // Any other input is meshed according to its kind. An unmatched kind, or meshing
                // that yields nothing, leaves mesh null and ends in the error below.
                switch (SurfaceBroker.CastOrConvert(geometry, out Surface surface, out Brep brep, out SubD subd))
                {
                    case SurfaceLikeType.Surf:
                    {
                        var parameters = MeshingParameters.QualityRenderMesh;
                        // Edges are capped at 1% of the bounding box diagonal so the contours
                        // follow curvature. A diagonal of 50 gives edges no longer than 0.5.
                        parameters.MaximumEdgeLength = 0.01 * surface.GetBoundingBox(false).Diagonal.Length;
                        mesh = GeometryExtensionMethods.ToMeshSafe(surface, parameters);
                        break;
                    }
                    case SurfaceLikeType.Brep:
                    {
                        var parameters = MeshingParameters.QualityRenderMesh;
                        parameters.MaximumEdgeLength = 0.01 * brep.GetBoundingBox(false).Diagonal.Length;
                        var meshes = GeometryExtensionMethods.ToMeshSafe(brep, parameters);
                        if (meshes.IsNullOrEmpty()) break;
                        // The first brep mesh is duplicated before the remaining meshes are
                        // appended, so the array element itself is not modified.
                        mesh = meshes[0].DuplicateMesh();
                        for (int k = 1; k < meshes.Length; k++)
                            mesh.Append(meshes[k]);
                        break;
                    }
                    case SurfaceLikeType.SubD:
                        mesh = Mesh.CreateFromSubD(subd);
                        break;
                }
            }
            if (mesh == null) { access.AddError("Invalid Surface", "Only surfaces which can be meshed are accepted as inputs."); return; }

            // Null iso values are dropped. With sharp false, every crossed triangle contributes
            // one straight segment.
            var results = IsoCurvesOnMesh(mesh, field, isovals.NonNullItems.ToArray(), false, tol, access.Solution.Token);
            access.SetTwig(0, Garden.ITwigFromList(results));
        }

        private static List<Polyline> IsoCurvesOnMesh(Mesh mesh,
            Field ff, double[] isovals,
            bool sharp,
            double tolerance, CancellationToken token)
        {
            // All later face logic reads only corners A, B and C, so every face must be a
            // triangle.
            mesh.Faces.ConvertQuadsToTriangles();
                // These cap each RootFind call at 10 iterations, or at a bracket narrower than
                // 0.05 of the edge's parameter range.
                int maxSteps = 10;
                var accuracy = 0.05;

                #region vertex values

                // Values are stored per topology vertex, so coincident mesh vertices share one
                // sample and neighbouring faces get identical crossings.
                var nVV     = mesh.TopologyVertices.Count;
                var vertPts = new Point3d[nVV];
                var values  = new double[nVV];
                ParallelBudget.For(0, nVV, token, tf);
                void tf(int i)
                {
                    // Each index is written by exactly one iteration. The position comes from the
                    // first mesh vertex behind that topology vertex.
                    vertPts[i] = mesh.Vertices.Point3dAt(mesh.TopologyVertices.MeshVertexIndices(i)[0]);
                    values[i] = ff.ScalarAt(vertPts[i]);   //field values where supporting points lie on polygon boundaries
                }
            #endregion

                var edgeTop = mesh.TopologyEdges;
                // Edge endpoints are looked up once here and then reused by every iso value.
                var endPair = new IndexPair[edgeTop.Count];

                for (int e = 0; e < edgeTop.Count; e++) 
                    endPair[e] = edgeTop.GetTopologyVertices(e);
                
                //The isocurves in display
                var contours = new List<Line>[isovals.Length];
                // There is one slot per iso value, so each parallel task writes only its own
                // index.
                var contourPolys = new Polyline[isovals.Length][];

                #region main loop
                // 1. ISO value: go through every isovalue and store it in the outer loop.
                ParallelBudget.For(0, isovals.Length, token, tg);
                void tg(int i)
                {
                    double iso = isovals[i];
                    //this stores adjacent pairs of edges and their intersection point we are trying to solve for the isocurve
                    var edgeCrossings = new Dictionary<int, Point3d>(); 

                    //get edges that straddle the isovalue and store their related vertex

                    //this stores a related triangle from our found edge and its intersection point
                    var crossingFaces = new HashSet<int>();
                    // An edge straddles when exactly one end is below iso. A value equal to iso
                    // counts as not below, so for iso 0.3 an edge with ends 0.3 and 0.5 is not
                    // crossed.
                    for (int e = 0; e < edgeTop.Count; e++)
                    {
                        //negative or positive?
                        bool negA = values[endPair[e].I] < iso, negB = values[endPair[e].J] < iso;
                        //if straddling the contour line
                        if (negA != negB)
                        {
                            // Point3d.Unset is only a placeholder key, filled in below. Every face
                            // on the edge becomes a candidate for a segment.
                            edgeCrossings[e] = Point3d.Unset; 
                            foreach (int face in edgeTop.GetConnectedFaces(e)) crossingFaces.Add(face);
                        }
                    }

                    //at the crossing points, find the real distances across the edges to isovalue
                    //For each intersection edge it for the real isovalue and update the dictionary
                    var keys = edgeCrossings.Keys.ToArray();
                    // The keys are copied to an array first, so the parallel loop only replaces
                    // values of entries that already exist.
                    ParallelBudget.For(0, keys.Length, token, (int j) =>
                    {
                        int indexA = endPair[keys[j]].I, indexB = endPair[keys[j]].J;
                        // The search runs between the edge's two vertex positions, starting from
                        // their already sampled values.
                        Point3d rootSolve = RootFind(ff, vertPts[indexA], vertPts[indexB], values[indexA], values[indexB], maxSteps, accuracy, iso);
                        edgeCrossings[keys[j]] = rootSolve;
                    });

                //Now use the perimeter edge points to make some mini-contour-lines!
                //these are the actual contourLines that are returned by the component
                var myContourLines = new List<Line>();
                    // Each candidate triangle has a straddling edge, and a triangle cannot have
                    // exactly one. So one vertex sits alone on its side, and its two edges hold
                    // the crossings.
                    foreach (int f in crossingFaces)
                    {
                        token.ThrowIfCancellationRequested();

                        var facePt = mesh.Faces[f];
                        int vertexA = mesh.TopologyVertices.TopologyVertexIndex(facePt.A);
                        int vertexB = mesh.TopologyVertices.TopologyVertexIndex(facePt.B);
                        int vertexC = mesh.TopologyVertices.TopologyVertexIndex(facePt.C);
                        bool negA = values[vertexA] < iso;
                        bool negB = values[vertexB] < iso;
                        bool negC = values[vertexC] < iso;

                        // since a face has three edges, sort out which vertex is by itself one one side of the contour line (iso)
                        int orphan  = -1;
                        int parentA = -1;
                        int parentB = -1;
                        bool reverseNeighbors = false;
                        // The six branches cover each corner being alone below iso or alone above
                        // it. reverseNeighbors marks the alone-above cases.
                        if (negA  && !negB && !negC)
                        {
                            orphan  = vertexA;
                            parentA = vertexB;
                            parentB = vertexC;
                        }
                        else if (!negA && negB  && negC)
                        {
                            orphan  = vertexA;
                            parentA = vertexB;
                            parentB = vertexC;
                            reverseNeighbors = true;
                        }
                        else if (negB  && !negA && !negC)
                        {
                            orphan = vertexB;
                            parentA = vertexC;
                            parentB = vertexA;
                        }
                        else if (!negB && negA  && negC)
                        {
                            orphan = vertexB;
                            parentA = vertexC;
                            parentB = vertexA;
                            reverseNeighbors = true;
                        }
                        else if (negC  && !negA && !negB)
                        {
                            orphan = vertexC;
                            parentA = vertexA;
                            parentB = vertexB;
                        }
                        else if (!negC && negA  && negB)
                        {
                            orphan = vertexC;
                            parentA = vertexA;
                            parentB = vertexB;
                            reverseNeighbors = true;
                        }
                        //find the neighboring edge indices
                        int index1 = mesh.TopologyEdges.GetEdgeIndex(orphan, parentA);
                        // index1 and index2 are the lone vertex's two edges. Both straddle, so
                        // both are keys in edgeCrossings.
                        int index2 = mesh.TopologyEdges.GetEdgeIndex(orphan, parentB);

                        //If we want a sharp corner at each contour-triangle, we must drag the ends toward the orphan
                        //dragging by half way is the simplist method
                        if (sharp)
                        {
                            //is the control-point actually the contourline value? if so, just do a sharp thing.
                            var ctrPt = 0.5 * (edgeCrossings[index1] + edgeCrossings[index2]);
                            // The sharp variant first tests the field at the midpoint of the two
                            // crossings. If it is within accuracy of iso, the straight segment
                            // below is kept instead.
                            var ptVal = ff.ScalarAt(ctrPt);
                            if (Math.Abs(ptVal - iso) >= accuracy)
                            {
                                //flip based on the direction
                                Point3d dragEdgeA = Point3d.Unset, dragEdgeB = Point3d.Unset;
                                double dragValA, dragValB;
                                bool skipDrag;
                                if (ptVal < iso)
                                {

                                    dragEdgeA = 0.5 * (edgeCrossings[index1] + vertPts[reverseNeighbors ? parentB : parentA]);
                                    dragEdgeB = 0.5 * (edgeCrossings[index2] + vertPts[reverseNeighbors ? parentA : parentB]);
                                    dragValA  = ff.ScalarAt(dragEdgeA);
                                    dragValB  = ff.ScalarAt(dragEdgeB);
                                    skipDrag = !reverseNeighbors && (dragValA < iso || dragValB < iso);
                                }
                                else
                                {
                                    dragEdgeA = 0.5 * (edgeCrossings[index1] + vertPts[reverseNeighbors ? orphan : parentA]);
                                    dragEdgeB = 0.5 * (edgeCrossings[index2] + vertPts[reverseNeighbors ? orphan : parentA]);
                                    dragValA = ff.ScalarAt(dragEdgeA);
                                    dragValB = ff.ScalarAt(dragEdgeB);
                                    skipDrag = reverseNeighbors || (dragValA <= iso && dragValB <= iso);
                                }
                                
                                if (!skipDrag)
                                {
                                    //make 2 contour lines with an iteration of the field
                                    var edgeP1 = RootFind(ff, ctrPt, dragEdgeA, ptVal, dragValA, maxSteps, accuracy, iso);
                                    var edgeP2 = RootFind(ff, ctrPt, dragEdgeB, ptVal, dragValB, maxSteps, accuracy, iso);
                                    var line1 = new Line(edgeCrossings[index1], edgeP1);
                                    var line2 = new Line(edgeCrossings[index2], edgeP2);

                                    //pass if we can find an intersection point (it fails for near-planar surfaces)
                                    if (Intersection.LineLine(line1, line2, out double t1, out double t2))
                                    {
                                        //see if the lines are close enough to intersect
                                        Point3d newPt = line1.PointAt(t1);
                                        var edgePtA = new Line(edgeCrossings[index1], newPt);
                                        var edgePtB = new Line(newPt, edgeCrossings[index2]);
                                        if (edgePtA.IsValid && edgePtB.IsValid)
                                        {
                                            myContourLines.Add(edgePtA);
                                            myContourLines.Add(edgePtB);
                                            continue;
                                        }
                                    }
                                }
                            }
                        }

                        //encountering non-sharp contourlines, or to prevent sharp contours from failure
                        //Make a contour line from the two intersection points on the isocontour line
                        var connected = new Line(edgeCrossings[index1], edgeCrossings[index2]);
                        // Segments that are invalid or no longer than tolerance are dropped, such
                        // as two crossings that meet at nearly the same point.
                        if (connected.IsValid && connected.Length > tolerance)
                            myContourLines.Add(connected);

                    }

                    contours[i] = myContourLines;

                    if (myContourLines.Count > 0)
                    {
                        Polyline[] resultPoly;

                        // Segments whose ends meet within tolerance are chained. If joining yields
                        // nothing, the slot stays null and that value contributes no curves.
                        resultPoly = Polyline.CreateByJoiningLines(myContourLines, tolerance, false);
                        if (resultPoly != null && resultPoly.Length != 0)
                            contourPolys[i] = resultPoly;
                    }
                }
                #endregion
            //process
            var returner = new List<Polyline>();
            // Polylines are gathered in iso-value order. The method returns null rather than an
            // empty list when no value produced curves.
            for (int i = 0; i < contourPolys.Length; i++)
                if (!contourPolys[i].IsNullOrEmpty()) returner.AddRange(contourPolys[i]);
            if (returner.Count > 0) return returner;
            else return null;
        }

        /// <summary>
        /// Finds where the field equals offset on the segment from pA to pB by false position. Both
        /// end values must already be known. If they lie on the same side, the search still runs
        /// and returns its last estimate.
        /// </summary>
        private static Point3d RootFind(Field field,
            Point3d pA, Point3d pB,
            double fa, double fb, int maxSteps, double accuracy, double offset)
        {
            //find the isocontour line measurements on each side using the euler regula falsi scheme
            fa -= offset;
            // Shifting both values by offset turns the target into a zero crossing.
            fb -= offset;
            double s = 0.0, e = 1.0;
            double t, v;
            Point3d pt = Point3d.Origin;

            Vector3d move;
            //in case of a weird left or right search...
            if (fb < fa)
            {
                // The ends are swapped so pA holds the lower value. For a straddling pair, that
                // puts pA below zero and pB above.
                pt = pA;
                v = fa;
                pA = pB;
                fa = fb;

                pB = pt;
                fb = v;
            }

            // start and move stay fixed. s and e are parameters on this original segment, and they
            // bracket the root.
            Point3d start = pA;
            move = pB - pA;

            int step = 0;
            double slop = 1.0;
            bool flipping = false;

            while (step < maxSteps && slop > accuracy)
            {
                step++;

                // The estimate interpolates linearly between the bracket values. With fa -1, fb 3,
                // s 0 and e 1, t is 0.25.
                t = s + ((e - s) * (fa / (fa - fb)));
                pt = start + (t * move);
                v = (field.ScalarAt(pt) - offset);

                // A negative sample replaces the lower end, and any other sample replaces the
                // upper end, so the bracket keeps straddling zero.
                if (v < 0.0)
                {
                    //here we check if we are getting a false-position on one side, and cut the intensity down to beat the asymptote
                    if (flipping) fb *= 0.5;
                    // flipping toggles on every step, so every second step halves the value held
                    // at the opposite end. This pulls the next estimate toward an end that keeps
                    // being retained.
                    flipping = !flipping;

                    fa = v;
                    pA = pt;
                    s = t;
                }
                else
                {
                    if (flipping) fa *= 0.5;
                    flipping = !flipping;

                    fb = v;
                    pB = pt;
                    e = t;
                }
                // The loop ends once the bracket is no wider than accuracy, or when maxSteps is
                // used up.
                slop = Math.Abs(s - e);
            }
            // The result is the last evaluated point, not the bracket midpoint.
            return pt;
        }


    }
}
