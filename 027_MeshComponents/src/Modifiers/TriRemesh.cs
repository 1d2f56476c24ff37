/*
 * Remeshes a mesh, surface, Brep or SubD into a triangle mesh whose edges approach a target
 * length, while holding feature curves, feature points and, optionally, sharp creases in place.
 * Process turns the input into a triangulated Rhino mesh and builds the half-edge mesh P. It tags
 * vertices and edges in three integer lists (CreaseE, CreaseV, AnchorV); -1 means untagged, and
 * any other value indexes the feature curve list or the anchor point list. Each pass splits long
 * edges, collapses short ones, flips edges, compacts P together with the tag lists, smooths
 * tangentially from the tenth pass on, and pulls vertices back onto the starting mesh or their
 * crease curves. The tag lists must stay index-aligned with P's vertices and edges through every
 * topology change, so the split, collapse and compact helpers all receive them by ref.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Doc;
using Grasshopper2.Extensions;
using Grasshopper2.Geometry.HalfEdges;
using Grasshopper2.Parallel;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.UI;

using GrasshopperIO;

using Rhino.Collections;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using Rhino.Runtime;

namespace MeshComponents.Modifiers
{
    /// <summary>
    /// Grasshopper component: Process reads six inputs by index and writes three outputs; every
    /// helper below works on the half-edge mesh and the tag lists it builds.
    /// </summary>
    [Author("AlexR")]
    [IoId("00000000-85C4-4977-A585-113495A8BD19")]
    public sealed class TriRemesh : Component
    {
        public TriRemesh()
          : base(new Nomen("Tri Remesh", //Name
                      "Create a triangular mesh with improved triangle quality from an input geometry.",
                      "Mesh",
                      "Topology",
                      1,
                      Rank.Normal
            ))
        { }

        /// <summary>
        /// Constructor used when the component is read back through a GrasshopperIO reader; it only
        /// forwards to the base class.
        /// </summary>
        public TriRemesh(IReader reader)
          : base(reader)
        { }

        /// <summary>
        /// Process reads these inputs by position (0 geometry, 1 sharp, 2 curves, 3 points, 4 edge
        /// length, 5 iterations), so their order must not change.
        /// </summary>
        protected override void AddInputs(InputAdder inputs)
        {
            SurfaceParameter start = inputs.AddSurface("Start Geometry", "Sg",
                "The starting geometry to remesh. Can be a mesh or a surface.", Access.Item, Requirement.MustExist);
            // Default input is a radius-5 sphere with 20 by 10 divisions, so the component gives a
            // result before anything is wired in.
            Mesh default_start = Rhino.Geometry.Mesh.CreateFromSphere(new Sphere(Point3d.Origin, 5), 20, 10);
            start.Set(default_start);
            // Lets the surface parameter carry meshes as well; Process duplicates a mesh directly
            // and converts anything else to a Brep.
            start.AcceptMeshes = true;

            // Defaults to true, which makes Brep input keep non-smooth edges and mesh input keep
            // edges with a dihedral angle above 0.5 rad.
            inputs.AddBoolean("Sharp", "Sh",
                "If true, sharp creases and corners will be preserved.", Access.Item, Requirement.MustExist).Set(new bool[] { true });
            // Twig access with MayBeMissing: Process checks the GetITwig result and keeps an empty
            // curve list when nothing is supplied.
            inputs.AddCurve("Feature Curves", "Cf",
                "Optional curves to preserve as edges.",Access.Twig, Requirement.MayBeMissing);
            inputs.AddPoint("Feature Points", "Pf",
                "Optional points to preserve as vertices.", Access.Twig, Requirement.MayBeMissing);
            // Has no default; Process treats a failed GetItem as "omitted". Example: a
            // bounding-box diagonal of 60 gives a target length of 2.
            inputs.AddNumber("Target Edge Length", "El",
                "Optional target edge length. If omitted, 1/30th of the diagonal of the shape bounding box is used.",
                Access.Item, Requirement.MayBeMissing);
            // The loop in Process runs exactly this many passes, and from the tenth pass on each
            // pass also smooths.
            inputs.AddInteger("Iterations", "It",
                "Maximum number of iterations to run the remeshing process if not converged.",
                Access.Item, Requirement.MustExist).Set(new int[] { 25 });
        }

        /// <summary>
        /// Output indices 0, 1 and 2 match the SetItem and SetTwig calls at the end of Process.
        /// </summary>
        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddMesh("Mesh", "Ms", "Created mesh.", Access.Item);
            // The dual output is computed every time, but it is hidden from viewport display by
            // default.
            outputs.AddMesh("Dual", "Dl", "Created dual mesh.", Access.Item).Display = ObjectDisplay.Hidden;
            outputs.AddLine("Feature Edges", "Fe",
                "Edge lines preserved in the remeshing process.", Access.Twig);
        }

        /// <summary>
        /// Order of work: gather inputs, build a triangulated working mesh, convert it to the
        /// half-edge mesh P, tag features, then run the split/collapse/flip/compact/smooth/pull
        /// passes, and finally build the outputs from P.
        /// </summary>
        protected override void Process(IDataAccess access)
        {
            // The mesh version
            Mesh workingMesh = new Mesh();
            // Feature curves. Values in CreaseE and CreaseV index this list, so the list must only
            // grow or be replaced as a whole before tagging; the mesh crease walk later appends to
            // it.
            List<Curve> Curves = new List<Curve>();
            // Feature points. Values in AnchorV index this list, and IdentifyFeatures and
            // IdentifyMeshCreases append curve ends and chain ends to it.
            List<Point3d> Anchors = new List<Point3d>();
            HalfEdgeMesh P = new HalfEdgeMesh();
            // Distance within which a vertex counts as lying on a feature curve or at an anchor
            // point in IdentifyFeatures.
            double tol = 0.001;
            // Reference surface for ray casts and closest-point pulls. It is set to the starting
            // working mesh below, stays fixed while P is rebuilt, and so keeps vertices on the
            // original shape.
            Mesh targetMesh = null;

            bool sharp;
            access.GetItem(1, out sharp);

            ITwig twI;

            // GetITwig returns false when nothing is connected, which leaves Curves empty.
            if (access.GetITwig(2, out twI))
            {
                // Entries that do not convert to a Rhino curve come back as null and are removed
                // before any curve method is called on them.
                Curves = CurveBroker.ToRhinoCurves(twI.NonNullItems).ToArray().RemoveAll(x => x == null).ToList();
            }

            Twig<Point3d> twA;
            if (access.GetTwig(3, out twA))
            {
                Anchors = twA.NonNullItems.ToList();
            }

            // Records whether a length was supplied, so the bounding-box default below is computed
            // only when it is needed.
            bool hasTargetEdgeLen = access.GetItem(4, out double targetEdgeLen);

            access.GetItem(5, out int maxIterations);

            // Per-vertex crease tag: the index of the feature curve the vertex lies on, or -1.
            List<int> CreaseV = new List<int>();
            // Per-vertex anchor tag: the index into Anchors of the point the vertex is pinned to,
            // or -1. Anchored vertices are never smoothed or pulled.
            List<int> AnchorV = new List<int>();
            // Per-edge crease tag, indexed by edge i, where i covers halfedges 2i and 2i+1.
            List<int> CreaseE = new List<int>();

            // Get Input Mesh/Surface and Mesh it if needed
            access.GetItem(0, out object geometry);

            if (geometry is Mesh mesh)
            {
                // The mesh is copied because ConvertQuadsToTriangles later edits workingMesh in
                // place, which would otherwise change the input mesh.
                workingMesh = mesh.DuplicateMesh();
            }
            else
            {
                // A SubD is turned into a packed Brep first, so that the same Brep meshing and
                // edge extraction apply to it.
                if (geometry is SubD sd)
                {
                    geometry = sd.ToBrep(SubDToBrepOptions.DefaultPacked);
                }
                // A null result means the input could not be read as a surface; the component
                // warns and produces no output.
                Brep brep = SurfaceBroker.ToBrep(geometry);
                if (brep is null)
                {
                    access.AddWarning("Invalid Shape", "The remeshing base shape must be a valid mesh or surface.");
                    return;
                }

                // On the Brep path the target length has to be known before meshing, because it
                // drives the meshing parameters.
                if (!hasTargetEdgeLen)
                {   // Approximate from the bounding box diagonal
                    hasTargetEdgeLen = true;
                    // Example: a Brep whose tight bounding box has a diagonal of 30 gives a target
                    // edge length of 1.
                    targetEdgeLen = brep.GetBoundingBox(true).Diagonal.Length / 30.0;
                }

                // Setting the minimum and maximum edge lengths to the target makes the first mesh
                // already close to the desired density; SimplePlanes off keeps planar faces from
                // being meshed with only a few large triangles.
                MeshingParameters mp = new MeshingParameters()
                {
                    MaximumEdgeLength = targetEdgeLen, MinimumEdgeLength = targetEdgeLen, SimplePlanes = false,
                };
                // Meshing returns one mesh per Brep face; they are appended into a single working
                // mesh.
                Mesh[] meshArray = Rhino.Geometry.Mesh.CreateFromBrep(brep, mp);
                workingMesh = new Mesh();

                foreach (Mesh M in meshArray)
                {
                    workingMesh.Append(M);
                }

                // With Sharp on, every Brep edge that is not a smooth manifold edge within 0.1 rad
                // becomes a feature curve.
                if (sharp)
                {
                    for (int i = 0; i < brep.Edges.Count; i++)
                    {
                        if (!brep.Edges[i].IsSmoothManifoldEdge(0.1))
                        {
                            Curves.Add(brep.Edges[i].EdgeCurve);
                        }
                    }
                }
                else
                {
                    // With Sharp off, only the naked edges of the Brep (outer and inner
                    // boundaries, joined) are kept as features.
                    Curves.AddRange(brep.DuplicateNakedEdgeCurves(true, true));
                }
            }

            // Checked for both paths; meshing a Brep can produce an invalid result, which ends
            // processing with an error.
            if (workingMesh is null || !workingMesh.IsValid)
            {
                access.AddError("Invalid Shape", "The remeshing base shape could not be converted into a valid mesh.");
                return;
            }

            // Only mesh input still lacks a length here, because the Brep path already set
            // hasTargetEdgeLen to true.
            if (!hasTargetEdgeLen)
            {   // Approximate from the bounding box diagonal
                targetEdgeLen = workingMesh.GetBoundingBox(false).Diagonal.Length / 30.0;
            }
            // The remeshing steps assume triangles: face normals use only the first three
            // vertices, and splits and flips are triangle operations.
            workingMesh.Faces.ConvertQuadsToTriangles();

            // targetMesh is still null at this point, so the reference is always the triangulated
            // working mesh.
            if (targetMesh is null)
            {
                targetMesh = workingMesh;
            }

            // P is built only after triangulation. From here on all topology edits happen on P,
            // while targetMesh stays unchanged as the projection reference.
            P = workingMesh.ToHalfEdgeMesh();
            // split polycurves into single-piece curves (in case different isosegments are differentiated smartly)
            List<Curve> FC = new List<Curve>();
            // Each feature curve is broken into segments, and consecutive segments are regrouped
            // into polycurves whenever the tangent turns less than 0.5 rad. Each entry of the new
            // list is then a smooth run whose ends become anchors. Example: a rectangle splits
            // into four lines, and since each corner turns 90°, it gives four separate curves.
            for (int i = 0; i < Curves.Count; i++)
            {
                Curve[] sc = Curves[i].DuplicateSegments();
                // When no segments come back, the curve itself is used as the only piece.
                if (sc.Length == 0)
                {
                    sc = new Curve[] { Curves[i] };
                }
                List<PolyCurve> pcreases = new List<PolyCurve>();
                for (int j = 0; j < sc.Length; j++)
                {
                    if (j == 0)
                    {   // If it's the first curve, always make it its own polycurve
                        PolyCurve pc = new PolyCurve();
                        pc.Append(sc[0]);
                        pcreases.Add(pc);
                    }
                    else
                    {   // If not the first curve, attach when tangent-continuous
                        Vector3d v1 = pcreases[pcreases.Count - 1].TangentAtEnd;
                        Vector3d v2 = sc[j].TangentAtStart;
                        // 0.5 rad is about 28.6°. A smaller turn extends the current polycurve; a
                        // larger one starts a new one.
                        if (Vector3d.VectorAngle(v1, v2) < 0.5)
                        {
                            pcreases[pcreases.Count - 1].Append(sc[j]);
                        }
                        else
                        {
                            PolyCurve pc = new PolyCurve();
                            pc.Append(sc[j]);
                            pcreases.Add(pc);
                        }
                    }
                }
                FC.AddRange(pcreases);
            }
            Curves = FC;
            // Tags vertices and edges that lie on the curves or at the points, and sizes all three
            // tag lists to P.
            IdentifyFeatures(Curves, ref Anchors, ref P, ref CreaseE, ref CreaseV, ref AnchorV, tol);

            // Mesh Creases if applicable
            if (geometry is Mesh)
            {
                // Only mesh input needs its creases detected from dihedral angles; Brep creases
                // were already taken from the Brep edges above.
                IdentifyMeshCreases(P, sharp, 0.5, ref CreaseE, ref CreaseV, ref AnchorV, ref Curves, ref Anchors);
            }

            // Each pass works from an edge length snapshot taken at its start, and Visited locks
            // prevent two edits in the same neighbourhood within one pass.
            for (int loop = 0; loop < maxIterations; loop++)
            {
                // Edge count at the start of the pass. Edges added by splits in this pass are not
                // in the sorted list and wait for the next pass.
                int nE = P.Halfedges.Count / 2;
                double[] Lengths = GetEdgeLengths(P);
                // Vertex locks for this pass. A vertex touched by a split or collapse, and its
                // neighbours, is skipped by later split and collapse attempts in the same pass, so
                // no edit works on a fan that has already changed.
                List<bool> Visited = new List<bool>();
                for (int i = 0; i < P.Vertices.Count; i++)
                {
                    Visited.Add(false);
                }

                // Array.Sort with two arrays reorders PrunedI together with Lengths, so PrunedI[k]
                // is the edge index of the k-th shortest edge.
                int[] PrunedI = new int[nE];
                for (int i = 0; i < nE; i++)
                {
                    PrunedI[i] = i;
                }

                Array.Sort(Lengths, PrunedI);

                // Split!
                for (int i = nE - 1; i >= 1; i--)
                {
                    // Splitting runs from the longest edge down and stops at the first edge no
                    // longer than 4/3 of the target. Example: with a target of 1, edges of 1.5 and
                    // 1.4 are split and the walk stops at 1.3. Index 0 is never reached.
                    if (Lengths[i] <= 1.333333 * targetEdgeLen)
                    {
                        break;
                    }
                    // The edge may already be invalid or locked by an earlier edit in this pass;
                    // TrySplitEdge checks both.
                    TrySplitEdge(PrunedI[i], ref P, ref Visited, ref CreaseE, ref CreaseV, ref AnchorV, Curves, targetMesh, targetEdgeLen);
                }

                // Collapse!
                for (int i = 0; i < nE; i++)
                {
                    // Collapsing runs from the shortest edge up and stops at the first edge of at
                    // least 0.8 times the target. Edges between 0.8 and 4/3 of the target are left
                    // to flipping and smoothing.
                    if (Lengths[i] >= 0.8 * targetEdgeLen)
                    {
                        break;
                    }
                    // Edge indices come from the snapshot taken before the splits; TryCollapseEdge
                    // skips edges whose halfedges are unset or whose ends are locked.
                    TryCollapseEdge(PrunedI[i], ref P, ref Visited, ref CreaseE, ref CreaseV, ref AnchorV, Curves, targetMesh, targetEdgeLen);
                }

                // Flip by Valence
                FlipEdgesByValence(ref P, ref Visited, ref CreaseE, ref CreaseV, ref AnchorV);

                // Handle invalidated vertices
                Compact(ref AnchorV, ref CreaseV, ref CreaseE, ref P);

                // Smooth Step
                if (loop > 8)
                {   // Wait to smooth until some level of convergence
                    // Unnormalised face normals are used so that their lengths carry doubled
                    // triangle areas into the area weighting.
                    Vector3d[] FaceNormals = GetFaceNormals(P, false);
                    // Summing unnormalised face normals weights each face by its area before the
                    // result is unitized.
                    Vector3d[] VertexNormals = GetVertexNormals(P, FaceNormals, true);
                    // Strength 0.8 moves each vertex 80% of the way toward its weighted neighbour
                    // average, before the tangential restriction.
                    Vector3d[] SmoothAmt = AreaSmooth(P, FaceNormals, AnchorV, 0.8);
                    // Removes the normal component, and for crease vertices keeps only motion
                    // along the crease curve, so smoothing slides vertices over the surface rather
                    // than off it.
                    SmoothAmt = MakeTangential(P, SmoothAmt, VertexNormals, AnchorV, CreaseV, CreaseE, Curves);
                    for (int i = 0; i < P.Vertices.Count; i++)
                    {
                        // Anchored vertices are skipped so they keep the exact position they were
                        // matched to.
                        if (AnchorV[i] == -1)
                        {
                            // SmoothAmt holds displacements, not target positions.
                            P.Vertices.MoveVertex(i, SmoothAmt[i]);
                        }
                    }
                }

                // Pull to Surface
                PullToClosest(P, targetMesh, AnchorV, CreaseV, CreaseE, Curves, targetEdgeLen);
            }

            // Create remeshed mesh and return
            List<Point3d> newPoints = P.GetPositions().ToList();
            // The last Compact ran inside the final pass and the later smoothing and pull steps
            // only move vertices, so P has no unset elements here and CreaseE still lines up with
            // edges 0 to Halfedges.Count/2 - 1.
            Mesh newMesh = P.ToRhinoMesh();

            List<Line> featLines = new List<Line>();
            List<int> featIndices = new List<int>();
            // Each tagged edge becomes an output line, and its Rhino topology edge index is found
            // from its two end vertices for unwelding.
            for (int i = 0; i < P.Halfedges.Count / 2; i++)
            {
                if (CreaseE[i] != -1)
                {
                    featLines.Add(new Line(newPoints[P.Halfedges[2 * i].Vertex], newPoints[P.Halfedges[2 * i + 1].Vertex]));
                    featIndices.Add(newMesh.TopologyEdges.GetEdgeIndex(P.Halfedges[2 * i].Vertex, P.Halfedges[2 * i + 1].Vertex));
                }
            }
            // Unwelding along feature edges gives their vertices separate normals on each side, so
            // shading shows a crisp break along the features.
            newMesh.UnweldEdge(featIndices, true);

            // Duplicate Mesh (dual mesh with N-gon faces)
            Mesh duplicateMesh = GetDual(P, CreaseV, CreaseE);
            // Normals are computed only after all dual faces and extra crease-midpoint vertices
            // have been added.
            duplicateMesh.Normals.ComputeNormals();

            // Return
            access.SetItem(0, newMesh);
            // The dual is output even though its parameter is hidden by default.
            access.SetItem(1, duplicateMesh);
            // Feature lines go out as a single twig.
            access.SetTwig(2, Garden.TwigFromList(featLines));
        }

        /// <summary>
        /// Tags P against the feature curves and points. Curve endpoints become anchors, vertices
        /// within tol of a curve get that curve's index, edges joining such vertices along the
        /// curve get the same index, and vertices within tol of an anchor point get its index. When
        /// features overlap, later curves and points overwrite earlier tags. Always returns true.
        /// </summary>
        private bool IdentifyFeatures(List<Curve> Curves, ref List<Point3d> Anchors, ref HalfEdgeMesh P,
            ref List<int> CreaseE, ref List<int> CreaseV, ref List<int> AnchorV, double tol)
        {
            // Anchorize Sharp Ends
            foreach (Curve C in Curves)
            {
                // IsParallelTo returns 1 for same-direction tangents, so a closed curve that
                // passes smoothly through its seam gets no seam anchors. Closed curves with a
                // corner at the seam, and all open curves, anchor both ends.
                if (C.IsClosed && (C.TangentAt(C.Domain[0]).IsParallelTo(C.TangentAt(C.Domain[1])) == 1))
                {  // Closed curve with opposite ends parallel, ignore anchorizing the start/end points
                    continue;
                }
                Anchors.Add(C.PointAtStart);
                Anchors.Add(C.PointAtEnd);
            }

            // A position snapshot taken before any tagging; the tagging loops below only read it.
            Point3d[] vertexPositions = P.GetPositions().ToArray();

            // Initialization
            for (int i = 0; i < P.Halfedges.Count / 2; i++)
            {
                // CreaseE gets one entry per edge, and CreaseV and AnchorV one per vertex, all
                // starting at -1. These sizes must match P before any split, collapse or
                // compaction runs.
                CreaseE.Add(-1);
            }
            for (int i = 0; i < vertexPositions.Length; i++)
            {
                CreaseV.Add(-1);
                AnchorV.Add(-1);
            }

            for (int f = 0; f < Curves.Count; f++)
            {   // Simple projection
                Curve C = Curves[f];

                // Per-curve scratch arrays: whether each vertex lies within tol of curve f, and
                // its parameter on the curve.
                bool[] hasClosePt = new bool[vertexPositions.Length];
                double[] TVals = new double[vertexPositions.Length];
                for (int i = 0; i < vertexPositions.Length; i++)
                {
                    // ClosestPoint with a maximum distance returns false for vertices farther than
                    // tol, so only near vertices are tagged.
                    if (C.ClosestPoint(vertexPositions[i], out TVals[i], tol))
                    {
                        hasClosePt[i] = true;
                        // A vertex near several curves keeps the index of the last curve in the
                        // list.
                        CreaseV[i] = f;
                    }
                }

                for (int i = 0; i < vertexPositions.Length; i++)
                {
                    if (hasClosePt[i])
                    {   // Some conditions for cases where it's not ideal to identify this vertex with the crease curve
                        // A vertex counts as a curve end when its parameter is within tol of
                        // either end of the curve domain.
                        bool isEnd = (Math.Abs(TVals[i] - C.Domain[0]) < tol || Math.Abs(TVals[i] - C.Domain[1]) < tol);
                        // Outgoing halfedges of vertex i. Below, j indexes this array, and indices
                        // stores j rather than the halfedge itself.
                        int[] HEs = P.Vertices.GetHalfedges(i);

                        List<int> indices = new List<int>();
                        List<double> params_ = new List<double>();
                        for (int j = 0; j < HEs.Length; j++)
                        {   // throw all the close vertices along this curve into a list
                            // The vertex at the start of the next halfedge is the far end of
                            // HEs[j], so otherVert is the neighbour across that edge.
                            int otherVert = P.Halfedges[P.Halfedges[HEs[j]].Next].Vertex;
                            if (hasClosePt[otherVert])
                            {
                                indices.Add(j);
                                params_.Add(TVals[otherVert]);
                            }
                        }
                        // Interior points, and any point on a closed curve, tag edges to
                        // neighbours that also lie on the curve.
                        if (!isEnd || (isEnd && C.IsClosed))
                        {
                            // With exactly two such neighbours, they are the previous and next
                            // vertices along the curve, so both edges are tagged.
                            if (indices.Count == 2)
                            {   // Identify connecting edges from the vertex
                                CreaseE[HEs[indices[0]] / 2] = f;
                                CreaseE[HEs[indices[1]] / 2] = f;
                            }
                            else if (indices.Count > 2)
                            {
                                // With more neighbours on the curve, only the nearest neighbour
                                // below in parameter and the nearest above are tagged. Example:
                                // TVals[i]=0.5 with neighbours at 0.4, 0.45 and 0.7 gives
                                // differences 0.1, 0.05 and -0.2, so the edges to 0.45 and 0.7 are
                                // tagged.
                                double max = double.MinValue;
                                double min = double.MaxValue;
                                int jMax = -1;
                                int jMin = -1;

                                for (int j = 0; j < indices.Count; j++)
                                {   // Identify all closest points just before and after this vertex on the curve and crease those edges
                                    double newVal = TVals[i] - params_[j];
                                    if (newVal > 0 && newVal < min)
                                    {
                                        jMin = j; min = newVal;
                                    }
                                    else if (newVal < 0 && newVal > max)
                                    {
                                        jMax = j; max = newVal;
                                    }
                                }
                                if (jMin != -1)
                                {
                                    CreaseE[HEs[indices[jMin]] / 2] = f;
                                }
                                if (jMax != -1)
                                {
                                    CreaseE[HEs[indices[jMax]] / 2] = f;
                                }
                            }
                        }
                        else if (isEnd)
                        {
                            // This branch is reached only for the ends of open curves. A single
                            // neighbour on the curve means its edge is the curve's first or last
                            // span.
                            if (indices.Count == 1)
                            {   // Identify the only connecting edge
                                CreaseE[HEs[indices[0]] / 2] = f;
                            }
                            else if (indices.Count > 1)
                            {   // Identify the closest edge to the curve in parameter space
                                // With several candidates, the neighbour closest in parameter to
                                // the end vertex is taken as the first span of the curve.
                                double[] diffs = new double[indices.Count];
                                int[] diffInd = new int[diffs.Length];
                                for (int j = 0; j < diffs.Length; j++)
                                {
                                    diffInd[j] = j;
                                    if (!C.IsClosed)
                                    {
                                        diffs[j] = Math.Abs(TVals[i] - params_[j]);
                                    }
                                }
                                // Sorting diffs together with diffInd puts the index of the
                                // smallest parameter gap first.
                                Array.Sort(diffs, diffInd);

                                CreaseE[HEs[indices[diffInd[0]]] / 2] = f;
                            }
                        }
                    }
                }
            }
            // Point Attractions
            for (int i = 0; i < vertexPositions.Length; i++)
            {   // Simple distance attraction on near things
                // Every vertex is tested against every anchor. If several anchors are within tol,
                // the last one in the list wins.
                for (int j = 0; j < Anchors.Count; j++)
                {
                    if (vertexPositions[i].DistanceTo(Anchors[j]) < tol)
                    {
                        AnchorV[i] = j;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Finds creases on mesh input. An edge is marked when its dihedral angle exceeds
        /// creaseAngle (with sharp) or when it is a boundary edge (without sharp). Chains of
        /// marked, untagged edges are then walked both ways from a seed edge. Each chain is tagged
        /// with the index its new curve will have in FC, and the walk stops and anchors a vertex
        /// where the chain branches, ends, meets an already tagged edge, or bends by creaseAngle or
        /// more. Always returns true.
        /// </summary>
        private bool IdentifyMeshCreases(HalfEdgeMesh P, bool sharp, double creaseAngle,
            ref List<int> CreaseE, ref List<int> CreaseV, ref List<int> AnchorV, ref List<Curve> FC, ref List<Point3d> FV)
        {
            // Boundary edges carry the value 999 here, so with sharp on they also exceed
            // creaseAngle and are marked.
            double[] DAs = DihedralAngles(P);
            int numSharped = 0;
            int Ecount = P.Halfedges.Count / 2;
            bool[] Mask = new bool[Ecount];

            for (int i = 0; i < Ecount; i++)
            {
                // Example with sharp on and creaseAngle 0.5: a dihedral angle of 0.6 rad is marked
                // and one of 0.3 rad is not. With sharp off, only the boundary value 999
                // qualifies.
                if ((sharp && DAs[i] > creaseAngle) || (!sharp && DAs[i] == 999))
                {
                    Mask[i] = true;
                    numSharped++;
                }
            }

            // Crease collection -- include a method to smoothly craft edges into polylines, and then polylines into isocurves
            if (numSharped != 0)
            {
                for (int i = 0; i < Ecount; i++)
                {
                    // Seeds only from marked edges that no input curve or earlier chain has
                    // claimed.
                    if (Mask[i] && CreaseE[i] == -1)
                    {
                        int HE = 2 * i;
                        int H1 = HE;
                        // The chain's curve will be appended at FC.Count. Both outcomes at the end
                        // of the chain append exactly one entry, so this index stays aligned with
                        // FC.
                        int curve_i = FC.Count;
                        Polyline pl = new Polyline();
                        // The vertex count bounds the walk. A closed loop ends when the walk comes
                        // back to an edge it has already tagged.
                        for (int j = 0; j < P.Vertices.Count; j++)
                        {   // One direction first
                            // currVert is the vertex of H1 and pt2 is the vertex of its pair, so
                            // the chain direction runs from pt2 to pt1.
                            int currVert = P.Halfedges[H1].Vertex;
                            Point3d pt1 = P.Vertices[currVert].ToPoint3d();
                            int H2 = P.Halfedges.GetPairHalfedge(H1);
                            Point3d pt2 = P.Vertices[P.Halfedges[H2].Vertex].ToPoint3d();
                            pl.Add(pt1);
                            CreaseV[currVert] = curve_i;
                            CreaseE[H1 / 2] = curve_i;
                            // Check number of sharp (nonzero) edges and if they're parallel enough to be accepted
                            int[] haves = P.Vertices.GetHalfedges(P.Halfedges[H1].Vertex);
                            int count = 0;
                            int hepi = -1;
                            for (int k = 0; k < haves.Length; k++)
                            {
                                if (haves[k] != H1 && Mask[haves[k] / 2])
                                {
                                    hepi = P.Halfedges.GetPairHalfedge(haves[k]);
                                    count++;
                                }
                            }
                            // A single untagged continuation is followed only if the turn from
                            // (pt1 - pt2) to (pt3 - pt1) is under creaseAngle. Example: a straight
                            // continuation has an angle of 0 and is followed.
                            if (count == 1 && CreaseE[hepi / 2] == -1)
                            {   // If just a single chain, test the angle between the two
                                Point3d pt3 = P.Vertices[P.Halfedges[hepi].Vertex].ToPoint3d();
                                Vector3d tan1 = pt1 - pt2;
                                Vector3d tan2 = pt3 - pt1;
                                if (Vector3d.VectorAngle(tan1, tan2) < creaseAngle)
                                {   // continue
                                    H1 = hepi;
                                    continue;
                                }
                                else
                                {   // Anchorize this vertex as an end
                                    // A bend at or above creaseAngle ends the chain here and pins
                                    // the vertex as a new anchor point.
                                    FV.Add(pt1);
                                    AnchorV[currVert] = FV.Count - 1;
                                    break;
                                }
                            }
                            else
                            {   // Stop
                                // Zero or several other marked edges, or a continuation that is
                                // already tagged, ends the chain and pins its last vertex.
                                FV.Add(pt1);
                                AnchorV[currVert] = FV.Count - 1;
                                break;
                            }
                        }
                        // Walking restarts from the pair halfedge, whose vertex is the other end
                        // of the seed edge. Points are inserted at the front, so the polyline runs
                        // from end to end.
                        H1 = HE + 1;
                        for (int j = 0; j < P.Vertices.Count; j++)
                        {   // Other direction
                            int currVert = P.Halfedges[H1].Vertex;
                            Point3d pt1 = P.Vertices[currVert].ToPoint3d();
                            int H2 = P.Halfedges.GetPairHalfedge(H1);
                            Point3d pt2 = P.Vertices[P.Halfedges[H2].Vertex].ToPoint3d();
                            pl.Insert(0, pt1);
                            CreaseV[currVert] = curve_i;
                            CreaseE[H1 / 2] = curve_i;
                            // Check number of sharped Edges
                            int[] haves = P.Vertices.GetHalfedges(P.Halfedges[H1].Vertex);
                            int count = 0;
                            int hepi = -1;
                            for (int k = 0; k < haves.Length; k++)
                            {
                                if (haves[k] != H1 && Mask[haves[k] / 2])
                                {
                                    hepi = P.Halfedges.GetPairHalfedge(haves[k]);
                                    count++;
                                }
                            }
                            if (count == 1 && CreaseE[hepi / 2] == -1)
                            {   // If just a single chain, test the angle between the two for next move
                                Point3d pt3 = P.Vertices[P.Halfedges[hepi].Vertex].ToPoint3d();
                                Vector3d tan1 = pt1 - pt2;
                                Vector3d tan2 = pt3 - pt1;
                                if (Math.Abs(Vector3d.VectorAngle(tan1, tan2)) < creaseAngle)
                                {   // continue
                                    H1 = hepi;
                                    continue;
                                }
                                else
                                {   // Anchorize this vertex as an end
                                    FV.Add(pt1);
                                    AnchorV[currVert] = FV.Count - 1;
                                    break;
                                }
                            }
                            else
                            {   // Anchorize
                                FV.Add(pt1);
                                AnchorV[currVert] = FV.Count - 1;
                                break;
                            }
                        }
                        // An invalid polyline adds a null entry instead of a curve, which still
                        // keeps later chain indices aligned with FC.
                        if (pl.IsValid)
                        {
                            FC.Add(pl.ToNurbsCurve());
                        }
                        else
                        {
                            FC.Add(null);
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Returns, per edge, the angle between the normals of its two faces: 0 for a flat edge and
        /// up to π for a full fold. Boundary edges get the value 999, which is larger than any real
        /// angle.
        /// </summary>
        private double[] DihedralAngles(HalfEdgeMesh P)
        {
            double[] angles = new double[P.Halfedges.Count / 2];

            Vector3d[] faceNormals = GetFaceNormals(P, false);

            // Each parallel iteration writes only its own slot of angles, so no locking is needed.
            ParallelBudget.For(0, P.Halfedges.Count / 2, CancellationToken.None, i =>
            {
                if (P.Halfedges.IsBoundary(2 * i))
                {
                    angles[i] = 999;
                    return;
                }
                angles[i] = Vector3d.VectorAngle(faceNormals[P.Halfedges[2 * i].Face],
                    faceNormals[P.Halfedges[2 * i + 1].Face]);
            });

            return angles;
        }

        /// <summary>
        /// Cross product of two edge vectors from the first vertex of face f; for a triangle its
        /// length is twice the area. Example: a right triangle with legs of 1 gives a vector of
        /// length 1 for an area of 0.5. f = -1 (no face) gives a zero vector, which adds nothing to
        /// sums.
        /// </summary>
        private static Vector3d GetFaceNormal(HalfEdgeMesh P, int f, bool Unitize)
        {
            if (f == -1)
            {
                return Vector3d.Zero;
            }

            int[] pis = P.Faces.GetFaceVertices(f);
            Vector3d v1 = P.Vertices[pis[1]].ToPoint3d() - P.Vertices[pis[0]].ToPoint3d();
            Vector3d v2 = P.Vertices[pis[2]].ToPoint3d() - P.Vertices[pis[0]].ToPoint3d();
            Vector3d cross = Vector3d.CrossProduct(v1, v2);

            if (Unitize)
            {
                cross.Unitize();
            }

            return cross;
        }

        /// <summary>
        /// One normal per face slot, computed in parallel. Unitize is false wherever the lengths
        /// are needed as doubled areas.
        /// </summary>
        private static Vector3d[] GetFaceNormals(HalfEdgeMesh P, bool Unitize)
        {
            Vector3d[] fNormals = new Vector3d[P.Faces.Count];

            ParallelBudget.For(0, P.Faces.Count, CancellationToken.None, i =>
            {
                fNormals[i] = GetFaceNormal(P, i, Unitize);
            });

            return fNormals;
        }

        /// <summary>
        /// Edge i is measured through its halfedge 2i; the length is the same from either side.
        /// </summary>
        private static double[] GetEdgeLengths(HalfEdgeMesh P)
        {
            int numEdges = (int)(P.Halfedges.Count / 2.0);
            double[] Lengths = new double[numEdges];

            ParallelBudget.For(0, numEdges, CancellationToken.None, i =>
            {
                double el = P.Halfedges.GetLength(2 * i);
                Lengths[i] = el;
            });

            return Lengths;
        }

        /// <summary>
        /// Tries to remove edge i by merging its two endpoints. The point that remains is placed at
        /// the projected midpoint, on the crease curve, or on whichever endpoint must stay fixed.
        /// Collapsing is refused when an endpoint is locked, when both ends are anchored, or when
        /// the crease rules below forbid it. On success the neighbourhood is locked for the rest of
        /// the pass. rayLength caps the projection distance. Returns true only if the library
        /// collapse succeeded.
        /// </summary>
        private bool TryCollapseEdge(int i, ref HalfEdgeMesh P, ref List<bool> Visited, ref List<int> CreaseE, ref List<int> CreaseV,
            ref List<int> AnchorV, List<Curve> FC, Mesh targetMesh, double rayLength)
        {
            bool collapsed = false;

            // Both halfedges must still be set; earlier edits in this pass can leave the edge
            // invalid.
            if (!P.Halfedges[2 * i].IsUnset && !P.Halfedges[2 * i + 1].IsUnset)
            {   // Edge consistency
                int v1 = P.Halfedges[2 * i].Vertex;
                int v2 = P.Halfedges[2 * i + 1].Vertex;
                // Neither endpoint may have been touched by an earlier edit in this pass.
                if (!Visited[v1] && !Visited[v2])
                {
                    // v3 and v4 are the vertices opposite the edge in its two triangles, taken
                    // from the start of each Prev halfedge.
                    int v3 = P.Halfedges[P.Halfedges[2 * i].Prev].Vertex;
                    int v4 = P.Halfedges[P.Halfedges[2 * i + 1].Prev].Vertex;

                    // Different Edge conditions
                    if (AnchorV[v1] == -1 || AnchorV[v2] == -1)
                    {   // Not an anchor -- legal to collapse

                        // With both ends unanchored: two free vertices, or two vertices on the
                        // same curve joined by that curve's edge, merge in the middle. A crease
                        // vertex joined to a free vertex absorbs it. Two different creases, or a
                        // crease vertex joined by an untagged edge, are left alone.
                        int condition = 0;   // 0 = stop | 1 = neutral | 2 = 1 gets anchored | 3 = 2 gets anchored
                        // Set the edge condition based on crease flags
                        if (AnchorV[v1] == -1 && AnchorV[v2] == -1)
                        {
                            if (CreaseV[v1] == -1 && CreaseV[v2] == -1)
                            {   // Both not creases -- collapse at midpoint
                                condition = 1;
                            }
                            else if (CreaseV[v1] == CreaseV[v2] && CreaseE[i] == CreaseV[v1])
                            {   // On the same crease, neutral collapse
                                condition = 1;
                            }
                            else if (CreaseV[v1] != -1 && CreaseV[v2] == -1)
                            {   // Shift onto 1
                                // v1 is on a crease and v2 is free, so the merged vertex must stay
                                // at v1 to keep the crease intact.
                                condition = 2;
                            }
                            else if (CreaseV[v1] == -1 && CreaseV[v2] != -1)
                            {   // Shift onto 2
                                condition = 3;
                            }
                        }
                        else if (AnchorV[v1] != -1 && AnchorV[v2] == -1)
                        {   // Either shift onto 1 or stop, but don't consider splitting/curve-shift cases
                            // v1 is anchored, so the merge can only land on v1. This is allowed
                            // when the edge lies on a crease or when v2 is free; otherwise v2
                            // would be pulled off its own curve.
                            if (CreaseE[i] != -1 || CreaseV[v2] == -1)
                            {
                                condition = 2;
                            }
                        }
                        else if (AnchorV[v2] != -1)
                        {   // Either shift onto 2 or stop, but don't consider splitting/curve-shift cases
                            // Mirror of the case above with v2 anchored.
                            if (CreaseE[i] != -1 || CreaseV[v1] == -1)
                            {
                                condition = 3;
                            }
                        }

                        if (condition != 0)
                        {
                            int vPrime = -1;
                            int HPrime = -1;

                            // Condition 1 is the only case that computes a new position;
                            // conditions 2 and 3 keep an existing endpoint.
                            if (condition == 1)
                            {
                                Point3d newPt = new Point3d();
                                int[] faceNgons = new int[] { -1, -1 };

                                int fea_i = CreaseE[i];

                                // On a free edge the midpoint is projected onto targetMesh along
                                // the sum of the two unit face normals, in both directions, taking
                                // the nearer hit within rayLength. MeshRay returns a negative
                                // value on a miss, and with no usable hit the plain midpoint is
                                // kept. Example: hit1 = 0.2, hit2 = -1 and rayLength 1 moves the
                                // point 0.2 along ray1.
                                if (fea_i == -1)
                                {   // Open case -- ray cast in to a smooth mesh for projection, takes direction union and flips otherwise
                                    newPt = MidPt(P, i);
                                    Vector3d n1 = GetFaceNormal(P, P.Halfedges[2 * i].Face, true);
                                    Vector3d n2 = GetFaceNormal(P, P.Halfedges[2 * i + 1].Face, true);

                                    double maxLen = rayLength;
                                    Ray3d ray1 = new Ray3d(newPt, (n1 + n2));
                                    double hit1 = Intersection.MeshRay(targetMesh, ray1);
                                    Ray3d ray2 = new Ray3d(newPt, -1 * ray1.Direction);
                                    double hit2 = Intersection.MeshRay(targetMesh, ray2);

                                    if (hit1 >= 0 && hit1 < maxLen && (hit1 < hit2 || hit2 < 0))
                                    {
                                        newPt = ray1.PointAt(hit1);
                                    }
                                    else if (hit2 > 0 && hit2 < maxLen && (hit2 < hit1 || hit1 < 0))
                                    {
                                        newPt = ray2.PointAt(hit2);
                                    }
                                }
                                else
                                {
                                    // On a creased edge the new point is the parameter midpoint on
                                    // the crease curve. MidOnLoop takes the short way across the
                                    // seam of a closed curve.
                                    double[] TVals = new double[2];
                                    Curve C = FC[fea_i];
                                    C.ClosestPoint(P.Vertices[v1].ToPoint3d(), out TVals[0]);
                                    C.ClosestPoint(P.Vertices[v2].ToPoint3d(), out TVals[1]);
                                    newPt = C.PointAt(MidOnLoop(C, TVals));

                                    // a1 to a4 are the other four edges of the two triangles. The
                                    // one carrying the same crease marks the vertex pair that
                                    // should form the crease edge after the collapse, and that
                                    // pair is remembered so the tags can be restored.
                                    int a1 = P.Halfedges[2 * i].Next;
                                    int a2 = P.Halfedges[2 * i].Prev;
                                    int a3 = P.Halfedges[2 * i + 1].Next;
                                    int a4 = P.Halfedges[2 * i + 1].Prev;

                                    if (CreaseE[(a1 / 2)] == fea_i)
                                    {
                                        faceNgons[0] = v3; faceNgons[1] = v1;
                                    }
                                    else if (CreaseE[(a2 / 2)] == fea_i)
                                    {
                                        faceNgons[0] = v2; faceNgons[1] = v3;
                                    }
                                    else if (CreaseE[(a3 / 2)] == fea_i)
                                    {
                                        faceNgons[0] = v2; faceNgons[1] = v4;
                                    }
                                    else if (CreaseE[(a4 / 2)] == fea_i)
                                    {
                                        faceNgons[0] = v1; faceNgons[1] = v4;
                                    }
                                }
                                vPrime = P.Halfedges[2 * i].Vertex;

                                // The new position is written to v1 before the collapse, since v1
                                // is the start of the halfedge passed to CollapseEdge.
                                P.Vertices.SetVertex(vPrime, newPt);

                                HPrime = P.Halfedges.CollapseEdge(2 * i);

                                //Check for NGONs!
                                if (faceNgons[0] != -1 && faceNgons[1] != -1)
                                {
                                    // FindHalfedge returns -1 when the remembered pair is no
                                    // longer connected, in which case no tags are rewritten.
                                    int HH = P.Halfedges.FindHalfedge(faceNgons[0], faceNgons[1]);
                                    if (HH != -1)
                                    {
                                        CreaseE[HH / 2] = fea_i;
                                        CreaseV[faceNgons[0]] = fea_i;
                                        CreaseV[faceNgons[1]] = fea_i;
                                    }
                                }
                            }

                            if (condition == 2)
                            {   // Collapse on to 1
                                // E1 and E2 are edges reached by stepping from this edge's
                                // triangles across their neighbouring faces. The collapse goes
                                // ahead only if neither carries the same tag as this edge, so the
                                // merged vertex does not fold onto a crease. (int)(h / 2.0) equals
                                // h / 2 for these non-negative indices.
                                int E1 = (int)(P.Halfedges[P.Halfedges.GetPairHalfedge(P.Halfedges[P.Halfedges[2 * i].Prev].Prev)].Prev / 2.0);
                                int E2 = (int)(P.Halfedges[P.Halfedges.GetPairHalfedge(P.Halfedges[P.Halfedges[2 * i + 1].Next].Next)].Next / 2.0);

                                if (CreaseE[E1] != CreaseE[i] && CreaseE[E2] != CreaseE[i])
                                {   // Ensure we're not about to cross a crease
                                    vPrime = P.Halfedges[2 * i].Vertex;
                                    HPrime = P.Halfedges.CollapseEdge(2 * i);
                                }
                            }

                            if (condition == 3)
                            {   // Collapse on to 2
                                // Condition 3 collapses through the pair halfedge, so the vertex
                                // of halfedge 2i+1 (v2) is the one kept in place.
                                int HH = 2 * i + 1;
                                int E1 = (int)(P.Halfedges[P.Halfedges.GetPairHalfedge(P.Halfedges[P.Halfedges[2 * i].Next].Next)].Next / 2.0);
                                int E2 = (int)(P.Halfedges[P.Halfedges.GetPairHalfedge(P.Halfedges[P.Halfedges[HH].Prev].Prev)].Prev / 2.0);

                                if (CreaseE[E1] != CreaseE[i] && CreaseE[E2] != CreaseE[i])
                                {   // Ensure we're not about to cross a crease
                                    vPrime = P.Halfedges[HH].Vertex;
                                    HPrime = P.Halfedges.CollapseEdge(HH);
                                }
                            }

                            // CollapseEdge returns -1 when the library refuses the collapse; then
                            // nothing is locked and false is returned.
                            if (HPrime != -1)
                            {   // Valid edge collapse
                                collapsed = true;
                                // Visited lock
                                int[] VPs = P.Vertices.GetVertexNeighbours(P.Halfedges[HPrime].Vertex);
                                foreach (int VP in VPs)
                                {
                                    Visited[VP] = true;
                                }
                                VPs = P.Vertices.GetVertexNeighbours(v3);
                                foreach (int VP in VPs)
                                {
                                    Visited[VP] = true;
                                }
                                VPs = P.Vertices.GetVertexNeighbours(v4);
                                foreach (int VP in VPs)
                                {
                                    Visited[VP] = true;
                                }
                            }
                        }
                    }
                }
            }
            return collapsed;
        }

        /// <summary>
        /// Tries to insert a new vertex on edge i, splitting its triangles. The vertex goes at the
        /// projected midpoint for a free edge, or the curve midpoint for a creased edge. Tags are
        /// then appended so the lists grow with P, and the new vertex and its neighbours are locked
        /// for the pass. Returns true only if the library split succeeded.
        /// </summary>
        private bool TrySplitEdge(int i, ref HalfEdgeMesh P, ref List<bool> Visited, ref List<int> CreaseE, ref List<int> CreaseV,
            ref List<int> AnchorV, List<Curve> FC, Mesh targetMesh, double rayLength)
        {
            bool split = false;

            // Only halfedge 2i is checked for validity here.
            if (!P.Halfedges[2 * i].IsUnset)
            {
                int v1 = P.Halfedges[2 * i].Vertex;
                int v2 = P.Halfedges[2 * i + 1].Vertex;
                // A split is skipped if either endpoint was already changed in this pass.
                if (!Visited[v1] && !Visited[v2])
                {
                    Point3d newPt;
                    // Same both-direction ray projection onto targetMesh as in the collapse,
                    // capped at rayLength, with the plain midpoint as fallback.
                    if (CreaseE[i] == -1)
                    {   // No crease -- cast rays and use the hit if available
                        newPt = MidPt(P, i);
                        Vector3d n1 = GetFaceNormal(P, P.Halfedges[2 * i].Face, true);
                        Vector3d n2 = GetFaceNormal(P, P.Halfedges[2 * i + 1].Face, true);

                        double maxLen = rayLength;
                        Ray3d ray1 = new Ray3d(newPt, (n1 + n2));
                        double hit1 = Intersection.MeshRay(targetMesh, ray1);
                        Ray3d ray2 = new Ray3d(newPt, -1 * ray1.Direction);
                        double hit2 = Intersection.MeshRay(targetMesh, ray2);

                        if (hit1 >= 0 && hit1 < maxLen && (hit1 < hit2 || hit2 < 0))
                        {
                            newPt = ray1.PointAt(hit1);
                        }
                        else if (hit2 > 0 && hit2 < maxLen && (hit2 < hit1 || hit1 < 0))
                        {
                            newPt = ray2.PointAt(hit2);
                        }
                    }
                    else
                    {   // crease -- find midpoints on a line instead, partition parameters along curve
                        // For a creased edge the new vertex goes on the crease curve, at the
                        // parameter midpoint of the two endpoints' closest points.
                        double[] TVals = new double[2];
                        Curve C = FC[CreaseE[i]];
                        C.ClosestPoint(P.Vertices[v1].ToPoint3d(), out TVals[0]);
                        C.ClosestPoint(P.Vertices[v2].ToPoint3d(), out TVals[1]);
                        newPt = C.PointAt(MidOnLoop(C, TVals));
                    }

                    // Returns -1 on failure; otherwise it returns a halfedge whose vertex is the
                    // new vertex.
                    int he_ = P.Halfedges.TriangleSplitEdge(2 * i);

                    if (he_ != -1)
                    {   // Valid edge split
                        split = true;
                        int vNew = P.Halfedges[he_].Vertex;

                        // TriangleSplitEdge does not take a position, so the computed point is
                        // written to the new vertex afterwards.
                        P.Vertices.SetVertex(vNew, newPt);
                        // The first appended edge tag copies the split edge's crease. The loop
                        // below pads every other new edge with -1, so CreaseE always has one entry
                        // per edge. Example: splitting an interior edge adds three edges, giving
                        // CreaseE[i], -1, -1.
                        CreaseE.Add(CreaseE[i]);
                        // The new vertex joins the split edge's crease, or stays -1 on a free
                        // edge; CreaseV gets exactly one entry per new vertex.
                        CreaseV.Add(CreaseE[i]);
                        // New vertices are never anchored.
                        AnchorV.Add(-1);

                        int limit = P.Halfedges.Count / 2;
                        while (CreaseE.Count < limit)
                        {
                            CreaseE.Add(-1);
                        }

                        // Extends Visited for the new vertex, marked as locked, before its
                        // neighbours are locked by index.
                        Visited.Add(true);
                        int[] neighbors = P.Vertices.GetVertexNeighbours(vNew);
                        foreach (int n in neighbors)
                        {
                            Visited[n] = true;
                        }
                    }
                }
            }
            return split;
        }

        /// <summary>
        /// Plain midpoint of edge E's two end vertices, before any projection.
        /// </summary>
        private Point3d MidPt(HalfEdgeMesh P, int E)
        {
            Point3d p1 = P.Vertices[P.Halfedges[2 * E].Vertex].ToPoint3d();
            Point3d p2 = P.Vertices[P.Halfedges[2 * E + 1].Vertex].ToPoint3d();

            return 0.5 * (p1 + p2);
        }

        /// <summary>
        /// Midpoint in parameter between two curve parameters. On an open curve it is their
        /// average. On a closed curve it is the midpoint of the shorter of the two arcs, wrapping
        /// past the domain end when needed. Example with domain [0, 10]: T = {2, 9} gives an inner
        /// gap of 7 and an outer gap of 3, so newVal = 9 + 1.5 = 10.5, which wraps to 0.5.
        /// Array.Sort reorders the caller's array.
        /// </summary>
        private static double MidOnLoop(Curve C, double[] T)
        {   // simple midpoint on closed curve algorithm
            if (!C.IsClosed)
            {
                return 0.5 * (T[0] + T[1]);
            }

            Array.Sort(T);
            double middle1 = T[1] - T[0];
            double middle2 = C.Domain[1] - T[1] + (T[0] - C.Domain[0]);
            if (middle1 < middle2)
            {   // Short steps first
                return 0.5 * (T[1] + T[0]);
            }

            double newVal = T[1] + 0.5 * middle2;
            if (newVal < C.Domain[1])
            {
                return newVal;
            }
            return C.Domain[0] + newVal - C.Domain[1];
        }

        /// <summary>
        /// Flips edges whose two neighbouring triangles improve after the flip. Edges with a crease
        /// tag, boundary edges and unset edges are never flipped. Near features the test compares
        /// angles only; elsewhere it combines valence and angles. Edits happen in place as the scan
        /// goes, and later edges see earlier flips. Returns the number of flips.
        /// </summary>
        private int FlipEdgesByValence(ref HalfEdgeMesh P, ref List<bool> Visited, ref List<int> CreaseE, ref List<int> CreaseV, ref List<int> AnchorV)
        {
            int numFlipped = 0;

            for (int i = 0; i < P.Halfedges.Count / 2; i++)
            {
                // Needs a face on both sides; a boundary edge has no quad to flip within.
                if (!P.Halfedges[2 * i].IsUnset && P.Halfedges[2 * i].Face != -1 && P.Halfedges[2 * i + 1].Face != -1)
                {   // EDGE CONSISTENCY
                    if (CreaseE[i] == -1)
                    {   // VALENCE / DELAUNAY TEST
                        int v1 = P.Halfedges[2 * i].Vertex;
                        int v2 = P.Halfedges[2 * i + 1].Vertex;
                        // Next.Next of each halfedge is the third corner of its triangle, so v3
                        // and v4 are the two opposite vertices.
                        int v3 = P.Halfedges[P.Halfedges[P.Halfedges[2 * i].Next].Next].Vertex;
                        int v4 = P.Halfedges[P.Halfedges[P.Halfedges[2 * i + 1].Next].Next].Vertex;

                        // An edge next to a crease edge tagged above zero, or with any anchored
                        // corner, uses only the angle test. This keeps valence moves away from
                        // features.
                        if (CreaseE[(int)(P.Halfedges[2 * i].Next / 2.0)] > 0 ||
                            CreaseE[(int)(P.Halfedges[2 * i].Prev / 2.0)] > 0 ||
                            CreaseE[(int)(P.Halfedges[2 * i + 1].Next / 2.0)] > 0 ||
                            CreaseE[(int)(P.Halfedges[2 * i + 1].Prev / 2.0)] > 0 ||
                            AnchorV[v1] != -1 || AnchorV[v2] != -1 ||
                            AnchorV[v3] != -1 || AnchorV[v4] != -1)
                        {   // Sharp edge -- geometry-based simple deviation term
                            Point3d p1 = P.Vertices[v1].ToPoint3d();
                            Point3d p2 = P.Vertices[v2].ToPoint3d();
                            Point3d p3 = P.Vertices[v3].ToPoint3d();
                            Point3d p4 = P.Vertices[v4].ToPoint3d();

                            // vecine sums the angles at v1 and v2 and vecouti the angles at v4 and
                            // v3, which face the edge. Flipping when the opposite angles are
                            // larger is a Delaunay-style test. Example: opposite angles of 100°
                            // each (200°) against end angles totalling 160° causes a flip.
                            double vecine = Vector3d.VectorAngle(new Vector3d(p3 - p1), new Vector3d(p4 - p1)) +
                                Vector3d.VectorAngle(new Vector3d(p4 - p2), new Vector3d(p3 - p2));
                            double vecouti = Vector3d.VectorAngle(new Vector3d(p1 - p4), new Vector3d(p2 - p4)) +
                                Vector3d.VectorAngle(new Vector3d(p2 - p3), new Vector3d(p1 - p3));

                            if (vecouti > vecine)
                            {
                                P.Halfedges.FlipEdge(2 * i);
                                numFlipped++;
                            }
                        }
                        else
                        {   // Otherwise use valence metric to determine whether to switch or not
                            // Valence here is the number of edges at each vertex.
                            int val1 = P.Vertices.GetValence(v1);
                            int val2 = P.Vertices.GetValence(v2);
                            int val3 = P.Vertices.GetValence(v3);
                            int val4 = P.Vertices.GetValence(v4);

                            // Compensate for boundary verts using the "6-degree ideal" rule
                            if (P.Vertices.NakedEdgeCount(v1) > 0)
                            {
                                // A boundary vertex has an ideal valence of 4, so adding 2 lets
                                // the same ideal of 6 be used for every vertex.
                                val1 += 2;
                            }
                            if (P.Vertices.NakedEdgeCount(v2) > 0)
                            {
                                val2 += 2;
                            }
                            if (P.Vertices.NakedEdgeCount(v3) > 0)
                            {
                                val3 += 2;
                            }
                            if (P.Vertices.NakedEdgeCount(v4) > 0)
                            {
                                val4 += 2;
                            }

                            // A flip removes one edge from v1 and v2 and adds one to v3 and v4,
                            // which is why after compares with 7 and 5. Example: valences 7, 7, 5,
                            // 5 give before = 4 and after = 0, so the flip is favoured.
                            int before = (val1 - 6) * (val1 - 6) + (val2 - 6) * (val2 - 6) + (val3 - 6) * (val3 - 6) + (val4 - 6) * (val4 - 6);
                            int after = (val1 - 7) * (val1 - 7) + (val2 - 7) * (val2 - 7) + (val3 - 5) * (val3 - 5) + (val4 - 5) * (val4 - 5);

                            Point3d p1 = P.Vertices[v1].ToPoint3d();
                            Point3d p2 = P.Vertices[v2].ToPoint3d();
                            Point3d p3 = P.Vertices[v3].ToPoint3d();
                            Point3d p4 = P.Vertices[v4].ToPoint3d();
                            // The four interior angles of the quad formed by the two triangles, at
                            // v1, v2, v4 and v3.
                            double angle1 = Vector3d.VectorAngle(new Vector3d(p3 - p1), new Vector3d(p4 - p1));
                            double angle2 = Vector3d.VectorAngle(new Vector3d(p4 - p2), new Vector3d(p3 - p2));
                            double angle3 = Vector3d.VectorAngle(new Vector3d(p1 - p4), new Vector3d(p2 - p4));
                            double angle4 = Vector3d.VectorAngle(new Vector3d(p2 - p3), new Vector3d(p1 - p3));

                            /* Consider both metrics (the valence-based metric and the point-based metric) from Botsch, M., & Kobbelt, L. (2004).
                             * A remeshing approach to multiresolution modeling. Proceedings of the 2004 Eurographics/ACM SIGGRAPH Symposium on Geometry Processing, 189-196*/
                            if ((angle3 + angle4 - angle1 - angle2) > (0.2 * Math.PI) ||
                                (((before > after && Math.Abs(angle1 - 0.5 * Math.PI) < (0.2 * Math.PI) &&
                                Math.Abs(angle2 - 0.5 * Math.PI) < (0.2 * Math.PI) &&
                                Math.Abs(angle3 - 0.5 * Math.PI) < (0.2 * Math.PI) &&
                                Math.Abs(angle4 - 0.5 * Math.PI) < (0.2 * Math.PI)))))
                            {
                                // The edge flips when the angles facing it exceed the angles at
                                // its ends by more than 0.2π (36°). It also flips when valence
                                // improves and every corner of the quad is within 36° of a right
                                // angle, so valence alone never flips a badly shaped quad.
                                P.Halfedges.FlipEdge(2 * i);
                                numFlipped++;
                            }
                        }
                    }
                }
            }
            return numFlipped;
        }

        /// <summary>
        /// The tag lists are filtered while P still marks deleted elements as unset, so this must
        /// run before P.Compact removes those flags. Afterwards the lists hold exactly one entry
        /// per remaining vertex or edge.
        /// </summary>
        private bool Compact(ref List<int> AnchorV, ref List<int> CreaseV, ref List<int> CreaseE, ref HalfEdgeMesh P)
        {
            AnchorV = CompactByVertex(P, AnchorV);
            CreaseV = CompactByVertex(P, CreaseV);
            CreaseE = CompactByEdge(P, CreaseE);
            P.Compact();
            return true;
        }

        /// <summary>
        /// Keeps the entries of vertices that are still set, in their existing order. L must have
        /// at least P.Vertices.Count entries.
        /// </summary>
        private List<int> CompactByVertex(HalfEdgeMesh P, List<int> L)
        {
            List<int> before = new List<int>();
            for (int i = 0; i < P.Vertices.Count; i++)
            {
                if (!P.Vertices[i].IsUnset)
                {
                    before.Add(L[i]);
                }
            }
            return before;
        }

        /// <summary>
        /// Keeps the entries of edges whose halfedge 2i is still set, in their existing order.
        /// </summary>
        private List<int> CompactByEdge(HalfEdgeMesh P, List<int> L1)
        {
            List<int> before = new List<int>();
            int numEdges = P.Halfedges.Count / 2;

            for (int i = 0; i < numEdges; i++)
            {
                if (!P.Halfedges[2 * i].IsUnset)
                {
                    before.Add(L1[i]);
                }
            }

            return before;
        }

        /// <summary>
        /// Sums the normals of all faces around each vertex, skipping -1 entries that mark boundary
        /// gaps. Unnormalised inputs make the sum area-weighted before the optional unitize.
        /// </summary>
        private static Vector3d[] GetVertexNormals(HalfEdgeMesh P, Vector3d[] faceNormals, bool Unitize)
        {
            Vector3d[] vNormals = new Vector3d[P.Vertices.Count];

            ParallelBudget.For(0, P.Vertices.Count, CancellationToken.None, i =>
            {
                Vector3d outcome = new Vector3d();

                int[] Faces = P.Vertices.GetVertexFaces(i);
                for (int j = 0; j < Faces.Length; j++)
                {
                    if (Faces[j] >= 0)
                    {
                        outcome += faceNormals[Faces[j]];
                    }
                }

                if (Unitize)
                {
                    outcome.Unitize();
                }

                vNormals[i] = outcome;
            });

            return vNormals;
        }

        /// <summary>
        /// Returns, per vertex, a displacement toward a weighted average of its neighbours, scaled
        /// by Strength. Each neighbour weighs the square root of its vertex area; anchored
        /// neighbours are scaled by 6/valence and boundary neighbours by 1.33. Example: neighbours
        /// with areas 4 and 16 weigh 2 and 4, so the target is (2a + 4b) / 6. A vertex with no
        /// neighbours keeps a zero displacement.
        /// </summary>
        private static Vector3d[] AreaSmooth(HalfEdgeMesh P, Vector3d[] faceNormals, List<int> AnchorV, double Strength)
        {   // Area-weighted smoothing
            int N = P.Vertices.Count;
            Vector3d[] smooth = new Vector3d[N];

            double[] fAreas = GetFaceAreasDoubled(faceNormals);
            double[] vAreas = GetVertexAreas(P, fAreas);

            ParallelBudget.For(0, N, CancellationToken.None, i =>
            {
                int[] n1 = P.Vertices.GetVertexNeighbours(i);
                Point3d me = P.Vertices[i].ToPoint3d();
                Point3d Av = new Point3d();
                double denom = 0;
                for (int j = 0; j < n1.Length; j++)
                {
                    double a1 = vAreas[n1[j]];
                    // The square root keeps weights in proportion to edge length rather than area,
                    // so a few large faces do not dominate the average.
                    a1 = Math.Sqrt(a1);
                    if (AnchorV[n1[j]] != -1)
                    {   // Upweight anchors
                        // Example: an anchored neighbour of valence 3 has its weight doubled,
                        // pulling nearby vertices toward fixed points.
                        a1 *= 6.0 / P.Vertices.GetValence(n1[j]);
                    }
                    if (P.Vertices.IsBoundary(n1[j]))
                    {   // Upweight naked edges
                        a1 *= 1.33;
                    }
                    denom += a1;
                    Av += P.Vertices[n1[j]].ToPoint3d() * a1;
                }
                double denM = 0;
                if (denom > 0)
                {
                    denM = 1.0 / denom;
                    // Difference between the weighted average and the current position, scaled by
                    // Strength, so 1.0 would move the vertex all the way.
                    smooth[i] = (Av * denM - me) * Strength;
                }
            });

            return smooth;
        }

        /// <summary>
        /// With unnormalised triangle normals, each length is twice the face area; the factor of
        /// two cancels in the weighted averages.
        /// </summary>
        private static double[] GetFaceAreasDoubled(Vector3d[] faceNormals)
        {
            double[] fAreas = new double[faceNormals.Length];

            ParallelBudget.For(0, faceNormals.Length, CancellationToken.None, i =>
            {
                fAreas[i] = faceNormals[i].Length;
            });

            return fAreas;
        }

        /// <summary>
        /// Per vertex, the sum of the doubled areas of its faces, skipping -1 entries for boundary
        /// gaps.
        /// </summary>
        private static double[] GetVertexAreas(HalfEdgeMesh P, double[] faceAreas)
        {
            double[] vertAreas = new double[P.Vertices.Count];

            ParallelBudget.For(0, P.Vertices.Count, CancellationToken.None, i =>
            {
                double outcome = 0;

                int[] faces = P.Vertices.GetVertexFaces(i);

                for (int j = 0; j < faces.Length; j++)
                {
                    if (faces[j] >= 0)
                    {
                        outcome += faceAreas[faces[j]];
                    }
                }

                vertAreas[i] = outcome;
            });

            return vertAreas;
        }

        /// <summary>
        /// Edits Smooth in place and returns the same array. Anchored vertices are left as they
        /// are. A crease vertex first keeps only the part of its displacement along the crease
        /// tangent, and then every free vertex loses the component along its vertex normal.
        /// </summary>
        private static Vector3d[] MakeTangential(HalfEdgeMesh P, Vector3d[] Smooth, Vector3d[] Normals, List<int> AnchorV,
            List<int> CreaseV, List<int> CreaseE, List<Curve> FC)
        {
            ParallelBudget.For(0, P.Vertices.Count, CancellationToken.None, i =>
            {
                if (AnchorV[i] == -1)
                {   // Not attached to an anchor, tangential-ize it
                    if (CreaseV[i] != -1)
                    {   // It's a crease, make it tangential with the crease
                        Curve C = FC[CreaseV[i]];
                        C.ClosestPoint(P.Vertices[i].ToPoint3d(), out double t);
                        Vector3d T = C.TangentAt(t);
                        // TangentAt returns a unit vector, and Vector3d * Vector3d is a dot
                        // product, so this is the projection onto the tangent. Example: T =
                        // (1,0,0) and Smooth = (0.3, 0.2, 0) gives (0.3, 0, 0).
                        Smooth[i] = T * (T * Smooth[i]);
                    }

                    // Make it tangent to the vertex normal
                    Vector3d N = Normals[i];
                    double parComp = Smooth[i] * N;

                    // Removes the projection onto the unit vertex normal, leaving only motion in
                    // the tangent plane.
                    Smooth[i] = (Smooth[i] - 1.0 * (N * parComp));
                }
            });

            return Smooth;
        }

        /// <summary>
        /// Moves every non-anchored vertex back toward the reference. A free vertex goes to the
        /// closest point within 0.3·maxDist, or else to the nearer ray hit along its normal within
        /// 0.75·maxDist. Otherwise it steps toward a blend of 70% neighbour average and 30% closest
        /// point, by at most 2·maxDist. A crease vertex goes to its curve's closest point within
        /// 0.125·maxDist, else to the curve midpoint of its two crease neighbours, else to the
        /// unbounded closest point. All positions are written back to P only after the parallel
        /// loop.
        /// </summary>
        private bool PullToClosest(HalfEdgeMesh P, Mesh M, List<int> Anchors, List<int> CreaseV, List<int> CreaseE,
            List<Curve> FC, double maxDist)
        {
            Point3d[] pts = P.GetPositions().ToArray();
            // newPts refers to the same array as pts. Each parallel iteration writes only its own
            // index and reads neighbour positions from P, which does not change until the loop is
            // done, so anchored vertices simply keep their current point.
            Point3d[] newPts = pts;

            double rayLength = maxDist;

            // PARALLELIZE THIS LIKE A BOSS
            ParallelBudget.For(0, pts.Length, CancellationToken.None, i =>
            {
                if (Anchors[i] == -1)
                {
                    if (CreaseV[i] == -1)
                    {   // Not a crease

                        // Mesh.ClosestPoint with a maximum distance returns -1 when no face lies
                        // within it, which moves on to ray casting.
                        Point3d newpt = new Point3d();
                        // Try Direct Closest Point First
                        if (M.ClosestPoint(pts[i], out newpt, 0.3 * rayLength) != -1)
                        {
                            newPts[i] = newpt;
                            return;
                        }

                        // Do Ray Projections
                        Ray3d ray1 = new Ray3d(pts[i], Normal(P, i));
                        // MeshRay returns a negative value on a miss, which the tests below treat
                        // as no hit.
                        double hit1 = Intersection.MeshRay(M, ray1);
                        Ray3d ray2 = new Ray3d(pts[i], -1 * ray1.Direction);
                        double hit2 = Intersection.MeshRay(M, ray2);

                        if (hit1 > 0 && hit1 < 0.75 * rayLength)
                        {
                            if (hit1 < hit2)
                            {
                                newPts[i] = ray1.PointAt(hit1);
                                return;
                            }
                        }
                        if (hit2 > 0 && hit2 < 0.75 * rayLength)
                        {
                            if (hit2 < hit1)
                            {
                                newPts[i] = ray2.PointAt(hit2);
                                return;
                            }
                        }

                        // Just push more along the closest point vector
                        int[] neighbors = P.Vertices.GetVertexNeighbours(i);
                        // Last resort for vertices far from the surface: a capped step toward a
                        // mix of the neighbour centroid and the closest point on the mesh.
                        Point3d avgNeighbor = new Point3d();
                        for (int j = 0; j < neighbors.Length; j++)
                        {
                            avgNeighbor += P.Vertices[neighbors[j]].ToPoint3d();
                        }
                        Vector3d outcome = 0.7 * (avgNeighbor * (1.0 / neighbors.Length)) +
                            0.3 * M.ClosestPoint(pts[i]) - newPts[i];
                        // Step length is capped at 2·maxDist and the direction is unitized.
                        // Example: a 5-unit offset with maxDist 1 moves the vertex 2 units.
                        double adjust = Math.Min(outcome.Length, 2 * maxDist);
                        outcome.Unitize();
                        newPts[i] = newPts[i] + outcome * adjust;
                        return;
                    }
                    else
                    {   // On a crease
                        Curve C = FC[CreaseV[i]];

                        double t = 0;
                        // A tight radius of 0.125·maxDist, so a crease vertex snaps to its curve
                        // only when already close to it.
                        if (C.ClosestPoint(pts[i], out t, 0.125 * rayLength))
                        {
                            newPts[i] = C.PointAt(t);
                            return;
                        }
                        else
                        {   // Attempt to avoid edge intersections by anchoring to valid endpoints
                            // Looks for the two neighbours joined to this vertex by edges tagged
                            // with the same curve; placing the vertex between them keeps crease
                            // spacing even and avoids crossing edges.
                            int[] haves = P.Vertices.GetHalfedges(i);
                            List<Point3d> ends = new List<Point3d>();
                            for (int j = 0; j < haves.Length; j++)
                            {
                                int ind = haves[j] / 2;
                                if (CreaseE[ind] == CreaseV[i])
                                {   // On the curve
                                    ends.Add(P.Vertices[P.Halfedges[P.Halfedges[haves[j]].Next].Vertex].ToPoint3d());
                                    if (ends.Count == 2)
                                    {
                                        break;
                                    }
                                }
                            }
                            if (ends.Count == 2)
                            {
                                double[] ds = new double[2];
                                C.ClosestPoint(ends[0], out ds[0]);
                                C.ClosestPoint(ends[1], out ds[1]);

                                newPts[i] = C.PointAt(MidOnLoop(C, ds));
                                return;
                            }
                        }
                        // Fall back on just along-curve closest point
                        double tau;
                        // Used when the vertex does not have exactly two crease neighbours.
                        C.ClosestPoint(pts[i], out tau);
                        newPts[i] = C.PointAt(tau);
                        return;
                    }
                }
            });

            // Update Mesh
            for (int i = 0; i < pts.Length; i++)
            {
                // Every vertex is rewritten, including anchored ones, which get their unchanged
                // positions back.
                P.Vertices.SetVertex(i, newPts[i]);
            }

            return true;
        }

        /// <summary>
        /// Unit vertex normal from the cross products of consecutive neighbour edge vectors,
        /// skipping a pair when the matching halfedge has no face. The halfedge list and the
        /// neighbour list are paired index by index, so both must follow the same order around the
        /// vertex.
        /// </summary>
        private Vector3d Normal(HalfEdgeMesh P, int V)
        {   // Find mesh normals directly for vertex
            Point3d vert = P.Vertices[V].ToPoint3d();
            Vector3d outcome = new Vector3d();

            int[] haves = P.Vertices.GetHalfedges(V);
            int[] neighbors = P.Vertices.GetVertexNeighbours(V);
            Vector3d[] edges = new Vector3d[neighbors.Length];
            int vCount = P.Vertices.GetValence(V);

            for (int i = 0; i < vCount; i++)
            {
                edges[i] = P.Vertices[neighbors[i]].ToPoint3d() - vert;
            }
            for (int i = 0; i < vCount; i++)
            {
                if (P.Halfedges[haves[(i + 1) % vCount]].Face != -1)
                {
                    outcome += Vector3d.CrossProduct(edges[(i + 1) % vCount], edges[i]);
                }
            }

            outcome.Unitize();

            return outcome;
        }

        /// <summary>
        /// Builds a polygonal dual. Vertices 0 to n-1 copy P's vertices, vertex n+f is the centroid
        /// of face f, and crease or boundary vertices may add edge-midpoint vertices after those.
        /// Around each primal vertex the fan of triangles (centroid, vertex, next centroid) is
        /// grouped into one ngon. Free vertices are moved halfway toward the mean of their
        /// centroids, while crease vertices keep their exact positions.
        /// </summary>
        private Mesh GetDual(HalfEdgeMesh P, List<int> CreaseV, List<int> CreaseE)
        {
            Mesh dual = new Mesh();
            double[] fAreas = GetFaceAreasDoubled(GetFaceNormals(P, false));
            double[] vAreas = GetVertexAreas(P, fAreas);
            Point3d[] fCentroids = new Point3d[P.Faces.Count];
            for (int i = 0; i < P.Faces.Count; i++)
            {   // Calculate face centers with an area-weighted sum
                int[] vList = P.Faces.GetFaceVertices(i);
                Point3d Av = new Point3d();
                double denom = 0;
                // Faces are triangles, so exactly three corners are weighted, each by the square
                // root of its vertex area.
                for (int j = 0; j < 3; j++)
                {
                    double a1 = vAreas[vList[j]];
                    a1 = Math.Sqrt(a1);
                    denom += a1;
                    Av += P.Vertices[vList[j]].ToPoint3d() * a1;
                }
                Av /= denom;
                fCentroids[i] = Av;
            }
            dual.Vertices.AddVertices(P.GetPositions());
            dual.Vertices.AddVertices(fCentroids);

            // ind is both P's vertex count and the offset at which face centroids start in the
            // dual's vertex list.
            int ind = P.Vertices.Count;
            for (int i = 0; i < ind; i++)
            {
                List<int> indices = new List<int>();
                List<int> bIndices = new List<int>();
                if (CreaseV[i] == -1)
                {   // Simply use faces
                    Point3d Av = new Point3d();
                    int[] vList = P.Vertices.GetVertexFaces(i);
                    for (int j = 0; j < vList.Length; j++)
                    {
                        // -1 marks a boundary gap in the face ring, which adds no triangle.
                        if (vList[j] != -1)
                        {
                            indices.Add(ind + vList[j]);
                            dual.Faces.AddFace(ind + vList[j], i, ind + vList[(j + 1) % vList.Length]);
                            bIndices.Add(dual.Faces.Count - 1);
                            Av += fCentroids[vList[j]];
                        }
                    }
                    // The ngon lists its boundary vertices (the centroids) and the triangles that
                    // fill it; a null result adds no ngon and leaves the triangles in place.
                    MeshNgon mn = MeshNgon.Create(indices, bIndices);
                    if (mn != null)
                    {
                        dual.Ngons.AddNgon(mn);
                    }
                    Av /= vList.Length;
                    // Moves the dual's copy of vertex i halfway toward the average of its face
                    // centroids, which smooths dual polygons without moving the primal output.
                    dual.Vertices.SetVertex(i, 0.5 * (Av + dual.Vertices[i]));
                }
                else
                {   // Either connect edges or match up faces or chain alternatingly
                    // Halfedges and faces around vertex i are paired by index j, so both lists
                    // must follow the same order.
                    int[] haves = P.Vertices.GetHalfedges(i);
                    int[] vList = P.Vertices.GetVertexFaces(i);
                    for (int j = 0; j < haves.Length; j++)
                    {
                        // An untagged edge with a face adds a plain fan triangle, the same as for
                        // a free vertex.
                        if (CreaseE[haves[j] / 2] == -1 && vList[j] != -1)
                        {   // Use FACE -> VERTEX -> FACE chain midpoint method
                            indices.Add(ind + vList[j]);
                            dual.Faces.AddFace(ind + vList[j], i, ind + vList[(j + 1) % vList.Length]);
                            bIndices.Add(dual.Faces.Count - 1);
                        }
                        else if (vList[j] == -1)
                        {   // Use CREASE MIDPT -> FACE -> VERTEX -> FACE chain midpoint method
                            // At a boundary gap, midpoints of the previous edge and the current
                            // edge are added as new dual vertices. Two triangles then close the
                            // fan against the open side.
                            dual.Vertices.Add(MidPt(P, haves[(j - 1 + vList.Length) % vList.Length] / 2));
                            indices.Add(ind + vList[(j - 1 + vList.Length) % vList.Length]);
                            indices.Add(dual.Vertices.Count - 1);
                            dual.Faces.AddFace(ind + vList[(j - 1 + vList.Length) % vList.Length], i, dual.Vertices.Count - 1);
                            bIndices.Add(dual.Faces.Count - 1);
                            dual.Vertices.Add(MidPt(P, haves[j] / 2));
                            indices.Add(i);
                            indices.Add(dual.Vertices.Count - 1);
                            dual.Faces.AddFace(dual.Vertices.Count - 1, i, ind + vList[(j + 1) % vList.Length]);
                            bIndices.Add(dual.Faces.Count - 1);
                        }
                        else if (vList[(j + 1) % vList.Length] != -1)
                        {   // Use CREASE MIDPT -> FACE -> VERTEX or VERTEX -> CREASE MIDPT -> FACE chain midpoint method
                            // A creased edge with faces on both sides gets its midpoint as a new
                            // dual vertex, and the fan is split into two triangles meeting there,
                            // so the dual polygon has a corner on the crease.
                            dual.Vertices.Add(MidPt(P, haves[j] / 2));
                            indices.Add(ind + vList[j]);
                            indices.Add(dual.Vertices.Count - 1);
                            dual.Faces.AddFace(dual.Vertices.Count - 1, i, ind + vList[(j + 1) % vList.Length]);
                            bIndices.Add(dual.Faces.Count - 1);
                            dual.Faces.AddFace(ind + vList[j], i, dual.Vertices.Count - 1);
                            bIndices.Add(dual.Faces.Count - 1);
                        }
                    }
                    // The polygon around a crease vertex is registered the same way as for a free
                    // vertex.
                    MeshNgon mn = MeshNgon.Create(indices, bIndices);
                    if (mn != null)
                    {
                        dual.Ngons.AddNgon(mn);
                    }
                }
            }
            return dual;
        }
    }
}
