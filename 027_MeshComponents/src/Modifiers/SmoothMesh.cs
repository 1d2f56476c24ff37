using System;
using Grasshopper2;
using GrasshopperIO;
using Grasshopper2.Components;
using Grasshopper2.Doc;
using Grasshopper2.Parameters;
using Grasshopper2.Types;
using Grasshopper2.Types.Fields;
using Grasshopper2.Types.Fields.Standard;
using Grasshopper2.UI;
using Rhino.Geometry;

using System.Collections.Generic;
using Grasshopper2.Extensions;

namespace MeshComponents.Modifiers
{
    [IoId("00000000-eb39-4db9-958d-eb697ee66cf8")]
    [Author("ObleDor")]
    public sealed class SmoothMesh : Component
    {
        public SmoothMesh() : base(new Nomen("Smooth Mesh", "Smooth an existing mesh by moving vertices towards the averaged out locations of their neighbours.", "Mesh", "Modifiers", rank: Rank.Normal, slot: 40))
        {
        }
        public SmoothMesh(IReader reader) : base(reader)
        {
        }
        
        protected override void AddInputs(InputAdder inputs)
        {
            var mesh = (Parameter<Mesh>)inputs.AddMesh("Mesh", "Ms", "Mesh to smooth.");
            // Default input is a subdivided two-unit box centred on the origin.
            mesh.Set(Mesh.CreateFromBox(new BoundingBox(-1, -1, -1, 1, 1, 1), 10, 10, 10));

            inputs.AddField("Strength", "St", "Smoothing strength as a factor between zero for no smoothing, and one for full smoothing.", new UiNumber(2, 0.5m, 0m, 1m));

            var limit = inputs.AddField("Limit", "Lm", "Optional limit for how far vertices may move.", Access.Item, Requirement.MayBeMissing);

            limit.Hint = new UiNumber(2, 1m, 0.1m, 100m);

            var clampEdges = (Parameter<bool>)inputs.AddBoolean("Clamp Naked Edges", "Cn", "Clamp vertices on naked edges in place.", ("Fixed", "Fix naked edges in place during smoothing"), ("Free", "Allow naked edges to move during smoothing."));
            
            clampEdges.Set(true);
            var clampCreases = (Parameter<bool>)inputs.AddBoolean("Clamp Creases", "Cc", "Clamp vertices on unwelded edges in place.", ("Fixed", "Fix unwelded creases in place during smoothing"), ("Free", "Allow unwelded creases to move during smoothing."));
            
            clampCreases.Set(false);

            inputs.AddInteger("Iterations", "It", "Number of times to apply the smoothing process.", new UiInteger(1, 0, 100));

            ((IDocumentObject)inputs[0]).Display = ObjectDisplay.Hidden;
        }
        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddMesh("Mesh", "Ms", "Smoothed mesh.");
        }

        /// <summary>
        /// Input indices follow the order in AddInputs: mesh, strength, limit, edges, creases,
        /// iterations.
        /// </summary>
        protected override void Process(IDataAccess access)
        {
            access.GetItem<Mesh>(0, out var mesh);
            access.GetItem<Field>(1, out var strength);
            access.GetItem<Field>(2, out var limit);

            access.GetItem<bool>(3, out var edges);
            access.GetItem<bool>(4, out var creases);

            access.GetItem<int>(5, out var iterations);

            // Zero or negative iterations return the input mesh unchanged.
            if(iterations <= 0)
            {
                access.SetItem(0, mesh);
                return;
            }

            if(strength is ConstantScalarField constant_strength)
            {
                // early exit if all the strength is zero
                if(constant_strength.ScalarAt(Point3d.Origin).Equals(0)) 
                {
                    access.SetItem(0, mesh);
                    return;
                }
            }

            // A constant zero limit means no vertex may move, so the input is returned unchanged.
            if (limit is ConstantScalarField constant_limit)
            {
                // early exit if all the limit is zero
                if (constant_limit.ScalarAt(Point3d.Origin).Equals(0))
                {
                    access.SetItem(0, mesh);
                    return;
                }
            }

            var vertices = Vertices(mesh);
            var map = Map(mesh, edges, creases);
            // Limit spheres are built once from the original positions, so repeated iterations can
            // never carry a vertex further than its radius from where it started.
            var spheres = Lim(mesh, limit);

            // Collects vertices whose strength came out NaN or infinite; it is shared across
            // iterations so such a vertex stays frozen and is removed at the end.
            HashSet<int>? dead = null;
            for(int i=0; i<iterations; i++)
            {
                // Each pass reads only the previous pass's positions, so the order of vertices
                // within a pass does not affect the result.
                vertices = Smooth(vertices, map, strength, spheres, ref dead);
            }
            
            mesh = ApplyVertices(mesh, vertices, dead);
            // Normals are rebuilt because vertices moved and some may have been removed.
            mesh.RebuildNormals();

            access.SetItem(0, mesh); 
        }

        #region helpers

        // create a map that states the index of all the vertices that are 
        // neighbours of a given index vertex.
        private static int[][] Map(Mesh mesh, bool clampEdges, bool clampCreases)
        {
            // A null entry marks a clamped vertex; every other entry lists its topology
            // neighbours.
            var map = new int[mesh.TopologyVertices.Count][];
            for (int i = 0; i < map.Length; i++)
            {
                var edges = mesh.TopologyVertices.ConnectedEdges(i);

                // if we are supposed to clamp creases and this vertex 
                // lies on an unwelded edge, then we need to clamp it (fix it 
                // in a single location).
                if (clampCreases && IsUnweldedVertex(mesh, edges))
                {
                    map[i] = null!;
                    continue;
                }

                // if we are supposed to clamp edges and this vertex 
                // lies on a naked edge, then we need to clamp it (fix it 
                // in a single location).
                if(clampEdges && IsNakedVertex(mesh, edges))
                {
                    map[i] = null!;
                    continue;
                }

                // in all other cases we do not clamp this vertex (it lies 
                // in the interior of the mesh and can be smoothed freely).
                map[i] = mesh.TopologyVertices.ConnectedTopologyVertices(i);
            }

            return map;
        }

        // Does one of the given topology edges lie on an unwelded edge?
        private static bool IsUnweldedVertex(Mesh mesh, int[] edges)
        {
            foreach(var i in edges)
            {
                if (mesh.TopologyEdges.IsEdgeUnwelded(i)) return true;
            }

            return false;
        }

        // Does one of the given topology edges lie on a naked edge?
        private static bool IsNakedVertex(Mesh mesh, int[] edges)
        {
            foreach(var i in edges)
            {
                // the topology edge has only one connected face so it is "naked"
                if (mesh.TopologyEdges.GetConnectedFaces(i).Length == 1) return true;
            }

            return false;
        }

        // Extract only the vertices from the mesh.
        // Turns out there is no easy way to do this, 
        // so we iterate as follows: topology -> mesh" vertex -> 3d point.
        private static Point3d[] Vertices(Mesh mesh)
        {
            var array = new Point3d[mesh.TopologyVertices.Count];
            for (int i = 0; i < array.Length; i++)
            {
                // Any mesh vertex of a topology vertex serves, since all coincide in space; the
                // first is taken.
                var mesh_index = mesh.TopologyVertices.MeshVertexIndices(i)[0]; 
                array[i] = mesh.Vertices.Point3dAt(mesh_index);
            }

            return array;
        }


        private static Sphere[] Lim(Mesh mesh, Field limit)
        {
            // Null means no limit is applied in Smooth.
            if (limit is null) return null!;

            var array = new Sphere[mesh.TopologyVertices.Count];
            for(int i=0; i<array.Length; i++)
            {
                var point = mesh.TopologyVertices[i].To3d();
                var radius = limit.ScalarAt(point);
                // Negative limits are raised to zero, so such a vertex cannot move; for example a
                // limit of -2 gives radius 0.
                array[i] = new( point, Math.Max(radius, 0));
            }

            return array;
        }

        private static Point3d[] Smooth(Point3d[] vs, int[][] map, Field strength, Sphere[] limits, ref HashSet<int>? dead)
        {
            var array = new Point3d[vs.Length];
            for(int i=0; i<vs.Length; i++)
            {
                array[i] = vs[i];

                // Clamped vertices keep their previous position, so repeated iterations never move
                // them.
                if (map[i] == null) continue; // skip locked vertices
                if (dead != null && dead.Contains(i)) continue; // skip dead (NaN) vertices

                var f = strength.ScalarAt(vs[i]);
                // Zero strength keeps the vertex; strength is not clamped, so values outside zero
                // to one overshoot or move away from the average.
                if (f.Equals(0)) continue; // skip zero strength vertices
                if(double.IsNaN(f) || double.IsInfinity(f))
                {
                    dead ??= new();
                    dead.Add(i);
                    continue;
                }
                // Dividing each neighbour by the count sums to the mean; for example neighbours at
                // x=0, 2 and 4 give x=2.
                var p = Point3d.Origin;

                foreach (var k in map[i])
                {
                    p += vs[k] / map[i].Length;
                }

                // deform towards new point by f
                array[i] = ((1 - f) * vs[i]) + (f * p);
            }
            
            // Limits are applied after all vertices are smoothed, projecting any vertex outside
            // its sphere onto the sphere surface.
            if(limits is not null)
            {
                for (int i = 0; i < vs.Length; i++)
                {
                    if (map[i] == null) continue; // skip locked vertices

                    var sphere = limits[i];
                    if (array[i].DistanceTo(sphere.Center) <= sphere.Radius) continue;
                    array[i] = sphere.ClosestPoint(array[i]);
                }
            }

            return array;
        }

        /// <summary>
        /// Writes topology vertex positions back to every coincident mesh vertex of a copy, so
        /// unwelded seams stay coincident; the input mesh is never changed.
        /// </summary>
        private static Mesh ApplyVertices(Mesh mesh, Point3d[] vertices, HashSet<int>? dead)
        {
            // 1. duplicate the original clean geometry  
            var m = mesh.DuplicateMesh();
            List<int>? remove = null;

            for(int i=0; i < vertices.Length; i++)
            {


                // existing base mesh indices of vertex
                var array = mesh.TopologyVertices.MeshVertexIndices(i);

                // Dead vertices are not positioned but gathered for removal together with all
                // their coincident mesh vertices.
                if(dead is not null && dead.Contains(i))
                {
                    remove ??= new();
                    remove.AddRange(array);
                }
                else
                {
                    foreach (var j in array)
                    {
                        m.Vertices.SetVertex(j, vertices[i]);
                    }
                }


            }

            if(remove is not null)
            {
                // Removal is done once after the loop so mesh vertex indices read from the
                // original topology stay valid while setting positions.
                m.Vertices.Remove(remove, true);
            }

            return m;
        }
        #endregion
    }
}
