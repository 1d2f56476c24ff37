/*
 * Colours a shape by how it cools from inside. Process meshes the input, builds a VoxelSpace from
 * that mesh at a chosen voxel unit and solves heat dispersion. It then maps a per-vertex gradient
 * value onto the Gradient input to produce a vertex-coloured surface mesh. Optional planes are cut
 * through the mesh by SectionCut, tessellated into flat meshes and coloured by the voxel
 * temperature at each vertex. The mesh and solved voxel space sit in a one-entry VoxelCache keyed
 * by shape instance, unit and limit, so later solves with matching inputs skip meshing and solving
 * and only recolour.
 */
using Rhino;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;

using GrasshopperIO;

using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Display;
using Grasshopper2.Doc;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Types.Assistant;
using Grasshopper2.Types.Colour;
using Grasshopper2.Types.Functions;
using Grasshopper2.Types.Shapes;
using Grasshopper2.UI;

using System;
using System.Collections.Generic;
using System.Linq;
using IoAttribute = GrasshopperIO.IoIdAttribute;

namespace DisplayComponents.Analysis
{
    /// <summary>
    /// Simulates the volumetric cooling of a surface or a mesh.
    /// </summary>
    [IoAttribute("00000000-8928-459b-8e36-4435b8a4be37")]
    [Author("ObleDor")]
    public sealed class VolumeCooling : Component
    {
        /// <summary>
        /// Most recent mesh and solved voxel space; replaced whenever Retrieve reports a miss.
        /// </summary>
        VoxelCache _cache;

        /// <summary>
        /// Create new component instance.
        /// </summary>
        public VolumeCooling() : base(new Nomen(
            name: "Volumetric Cooling",
            info: "Simulate the volumetric cooling of a surface or a mesh.",
            chapter: "Display", section: "Analysis",
            slot: 3, rank: Rank.Normal))
        { }

        /// <summary>
        /// Create new component instance when de-serialising.
        /// </summary>
        /// <param name="reader">Interface holding serialised data.</param>
        public VolumeCooling(IReader reader) : base(reader)
        { }

        //---------------------------------------------------------------------
        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddGeneric(
                "Shape", "Sh", "Surface or mesh to analyse.",
                Access.Item);

            inputs.AddNumber(
                "Unit", "Un", "Optional voxel accuracy. Smaller values drastically increase computation time.",
                Access.Item, Requirement.MayBeMissing);

            inputs.AddGradient("Gradient", "Gr", "Normalised temperature gradient.")
                .Set(StandardGradients.Thermal);

            inputs.AddFunction(
                "Function", "Fn", "Optional function for post-processing subsurface temperature gradient values.",
                Access.Item, Requirement.MayBeMissing);

            // Twig access gives a flat list of planes; null entries become null outputs below.
            inputs.AddPlane(
                "Sections", "Sc", "Optional planar sections through the shape.",
                Access.Twig, Requirement.MayBeMissing);

            // Hide geometric input.
            inputs[0].Display = ObjectDisplay.Hidden;
        }

        //---------------------------------------------------------------------
        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddMesh("Surface", "Sf", "Cooling gradient on shape surface.");
            outputs.AddMesh("Sections", "Sc", "Sections with normalised temperature distributions.", Access.Twig);
        }

        //---------------------------------------------------------------------
        protected override void Process(IDataAccess access)
        {
            access.GetItem(0, out object shape);
            // Without a supplied unit, the unit is derived from the shape's bounding box, so the
            // type assistant checks run only on this path; with a supplied unit, an unusable shape
            // is caught later when meshing returns null.
            if (!access.GetItem(1, out double unit))
            {
                var ta = TypeAssistantServer.FindByValue(shape);
                if (ta is null)
                {
                    access.AddError("Invalid Shape", "Shape is not a supported type.");
                    return;
                }
                if (!ta.ZupportsBoundingBox)
                {
                    access.AddError("Invalid Shape", "Shape does not have a defined bounding box.");
                    return;
                }
                BoundingBox bbox = ta.BoundingBox(shape);
                // Example: a bounding-box diagonal of 200 gives a unit of 2, while a diagonal of
                // 0.3 would give 0.003 and is raised to the 0.005 minimum.
                unit = Math.Max(0.005, 0.01 * bbox.Diagonal.Length);
            }
            // Supplied units are brought into the range from 0.005 upward as well.
            access.RectifyDomain(ref unit, (0.005, double.PositiveInfinity), "voxel unit");
            access.GetItem(2, out Gradient gradient);
            access.GetItem(3, out Function function);

            if (gradient.Mapping.HasAutomaticBounds)
                access.AddAutoGradientWarning();

            // Collect section planes.
            access.GetTwig(4, out Twig<Plane> planes);

            // Attempt to pull data from the cache.
            (Mesh mesh, VoxelSpace voxelSpace) = VoxelCache.Retrieve(_cache, shape, unit, 0.25);

            // Compute a new voxel cache when there is none.
            if (mesh is null || voxelSpace is null)
            {
                // On a cache miss, the shape is meshed and the voxel solve rerun. The 0.25 passed
                // to SolveHeatDispersion is the same value used as the limit key in Retrieve and
                // stored in the new VoxelCache, so all three must change together or the cache
                // will never match.
                mesh = DraftAngleShader.ShapeToMesh(shape, 0.0);
                if (mesh is null) { access.AddError("Invalid Shape", "Shape cannot be meshed."); return; }

                // Create voxel space.
                voxelSpace = VoxelSpace.CreateFromMesh(mesh, unit, access.Solution.Token);

                // Solve heat dispersion.
                voxelSpace.SolveHeatDispersion(0.25, 500, access.Solution.Token);

                // Store in cache.
                _cache = new VoxelCache(shape, unit, 0.25, mesh, voxelSpace);
            }

            // Raise warning when mesh is open.
            if (!mesh.IsSolid)
                access.AddWarning("Open Shape", "Volumetric cooling is undefined for open shapes, do not trust the results.");

            // Colour mesh vertices.
            if (mesh.Vertices.Count > 0)
            {
                // Compute mesh normals, when missing.
                if (mesh.Normals.Count != mesh.Vertices.Count)
                    mesh.RebuildNormals();

                // One value per vertex: the voxel field's gradient at the vertex position along
                // its normal. Normals were rebuilt above when their count differed from the vertex
                // count, since both are read by the same index.
                double[] t = new double[mesh.Vertices.Count];
                for (int i = 0; i < t.Length; ++i)
                {
                    // Checked on every vertex so a cancelled solution stops promptly.
                    access.Solution.Token.ThrowIfCancellationRequested();

                    Point3d pt = mesh.Vertices.Point3dAt(i);
                    Vector3d normal = mesh.Normals[i].To3d();

                    t[i] = voxelSpace.GradAt(pt, normal);
                }

                var colours = new System.Drawing.Color[mesh.Vertices.Count];

                // Apply optional function.
                if (function is not null)
                {
                    // A supplied function's output replaces the values directly, and the quartile
                    // scaling is skipped.
                    t = function.YYYY(t);
                }
                else
                {
                    // Normalise gradient in domain.
                    Maths.Quartiles(t, out _, out _, out _, out var upper, out _);
                    // Scaling places the upper quartile at 0.9; e.g. an upper quartile of 2.5
                    // gives k = 0.36, so 2.5 maps to 0.9 and 1.0 maps to 0.36.
                    double k = 0.9 / upper;
                    for (int i = 0; i < t.Length; ++i)
                        t[i] *= k;
                }

                // Build colour list.
                for (int i = 0; i < t.Length; ++i)
                    colours[i] = gradient.ColourAt(t[i]).ToGdi();

                // Apply vertex colours.
                mesh.VertexColors.SetColors(colours);
                // The surface output is set only when the mesh has vertices.
                access.SetItem(0, mesh);
            }

            // Sectional output display.
            if (planes is not null)
            {
                // Work on sectional planes.
                var sections = new List<Mesh>();
                for (int i = 0; i < planes.LeafCount; ++i)
                {
                    // Skip invalid plane.
                    if (planes.NullAt(i))
                    {
                        // A null plane yields a null section so output indices stay aligned with
                        // the input planes; a cut that produces no mesh is appended as null too.
                        sections.Add(null);
                        continue;
                    }

                    // Perform planar section cuts, colour result.
                    Mesh tessel = SectionCut(mesh, planes.ItemAt(i), unit);
                    if (tessel is not null)
                    {
                        // Set section colour.
                        var colours = new System.Drawing.Color[tessel.Vertices.Count];
                        for (int j = 0; j < colours.Length; ++j)
                        {
                            access.Solution.Token.ThrowIfCancellationRequested();

                            var pt = tessel.Vertices.Point3dAt(j);
                            // Section vertices use the raw temperature, without the function or
                            // quartile scaling applied to the surface.
                            double g = voxelSpace.TempAt(pt);
                            var colour = gradient.ColourAt(g);

                            colours[j] = colour.ToGdi();
                        }
                        tessel.VertexColors.SetColors(colours);
                    }

                    // Append result to output list.
                    sections.Add(tessel);
                }

                access.SetTwig(1, Garden.TwigFromList(sections));
            }
        }

        /// <summary>
        /// One-entry record of the expensive meshing and heat-solve results, together with the
        /// inputs they were computed from.
        /// </summary>
        sealed class VoxelCache
        {
            public readonly double Unit;
            public readonly double Limit;
            public readonly object Shape;

            public readonly Mesh CachedMesh;
            public readonly VoxelSpace CachedSpace;

            public VoxelCache(object shape, double unit, double limit, Mesh mesh, VoxelSpace space)
            {
                this.Unit = unit; this.Limit = limit;
                this.Shape = shape;
                CachedMesh = mesh;
                CachedSpace = space;
            }

            /// <summary>
            /// Returns (null, null) for a null cache or any mismatch. Unit and limit must match
            /// exactly, and the shape is compared by reference, so an equal but distinct shape
            /// instance misses the cache.
            /// </summary>
            public static (Mesh, VoxelSpace) Retrieve(VoxelCache cache, object shape, double unit, double limit)
            {
                if (cache is null) return (null, null);
                if (unit != cache.Unit) return (null, null);
                if (limit != cache.Limit) return (null, null);
                if (shape != cache.Shape) return (null, null);

                return (cache.CachedMesh, cache.CachedSpace);
            }
        }

        /// <summary>
        /// Cuts the mesh with the plane, flattens the outlines into the plane's 2D frame, adds a
        /// point grid, tessellates and maps the result back onto the plane. Returns null when the
        /// plane produces no outlines.
        /// </summary>
        static Mesh SectionCut(Mesh mesh, Plane plane, double unit)
        {
            // Transform a maps the plane onto WorldXY so the cut lies at z = 0 and To2d can drop
            // Z; transform b maps the tessellation back.
            var a = Transform.PlaneToPlane(plane, Plane.WorldXY);
            var b = Transform.PlaneToPlane(Plane.WorldXY, plane);

            var polylines = Intersection.MeshPlane(mesh, plane);
            if (polylines.IsNullOrEmpty())
                return null;

            var points = new List<Point2d>(10000);
            var outer = new List<IndexPair>(1000);
            var inner = new List<IndexPair>(1000);

            var curves = new Curve[polylines.Length];
            // IsOuter reads curves, which are all filled by the next loop before the edge loop
            // first calls it, so that order must be kept.
            bool IsOuter(int boundaryIndex)
            {
                // Count how many times this boundary is nested in
                // other boundaries (an even amount means it is outer)
                int n = 0;
                var point = polylines[boundaryIndex][0];
                for (int j = 0; j < polylines.Length; ++j)
                    if (j != boundaryIndex && curves[j].Contains(point, Plane.WorldXY, 1e-5) == PointContainment.Inside)
                        ++n;
                // Example: an outline containing a hole containing an island gives counts 0, 1 and
                // 2, so they are outer, inner and outer.
                return n % 2 == 0;
            }

            var b3 = BoundingBox.Empty;
            for (int i = 0; i < polylines.Length; ++i)
            {
                polylines[i].Transform(a);
                b3.Union(polylines[i].BoundingBox);
                curves[i] = new PolylineCurve(polylines[i]);
            }

            for (int i = 0; i < polylines.Length; ++i)
            {
                // k is this boundary's first point index; edges join consecutive points, and the
                // final edge closes the loop back to k.
                int k = points.Count;
                foreach (var point3d in polylines[i])
                    points.Add(point3d.To2d());

                var list = IsOuter(i) ? outer : inner;
                for (int j = k; j < points.Count - 1; ++j)
                    list.Add(new IndexPair(j, j + 1));
                list.Add(new IndexPair(points.Count - 1, k));
            }

            // Fill outer points with grid points.
            for (double x = b3.Min.X; x <= b3.Max.X; x += 1.3579 * unit)
                for (double y = b3.Min.Y; y <= b3.Max.Y; y += 1.3579 * unit)
                    points.Add(new Point2d(x, y));

            // The grid step is 1.3579 × unit, so a unit of 2 spaces points 2.7158 apart over the
            // whole bounding box, not only inside the outlines. These points go to Tesselate
            // together with the outer and inner edge lists.
            var tess = Maths.Tesselation.Tesselate(points.ToArray(), outer.ToArray(), inner.ToArray(), null, true, true, 1e-6, out var _, out var _);
            tess.Transform(b);
            return tess;
        }
    }
}
