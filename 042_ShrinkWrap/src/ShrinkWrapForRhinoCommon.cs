using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Runtime;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;

namespace ShrinkWrap
{
    /// <summary>
    /// Implements IShrinkWrapService on top of the voxel Volume class. Every overload returns null
    /// instead of throwing when a step fails or is cancelled.
    /// </summary>
    class ShrinkWrapForRhinoCommon : IShrinkWrapService
    {
        /// <summary>
        /// Performs a shrink wrap on a mesh using the provided parameters
        /// </summary>
        /// <param name="mesh"> mesh to be wrapped </param>
        /// <param name="parameters"> parameters that control the behavior of the wrapping </param>
        /// <returns>shrink wrapped mesh</returns>
        public Mesh ShrinkWrap(Mesh mesh, ShrinkWrapParameters parameters)
        {
            return DoShrinkWrap(mesh, parameters, CancellationToken.None);
        }

        /// <summary>
        /// Performs a shrink wrap on a mesh using the provided parameters
        /// </summary>
        /// <param name="mesh"> mesh to be wrapped </param>
        /// <param name="parameters"> parameters that control the behavior of the wrapping </param>
        /// <param name="token"> cancel token </param>
        /// <returns>shrink wrapped mesh</returns>
        public Mesh ShrinkWrap(Mesh mesh, ShrinkWrapParameters parameters, CancellationToken token)
        {
            return DoShrinkWrap(mesh, parameters, token);
        }

        /// <summary>
        /// Performs a shrink wrap on meshes using the provided parameters
        /// </summary>
        /// <param name="meshes"> meshes to be wrapped </param>
        /// <param name="parameters"> parameters that control the behavior of the wrapping </param>
        /// <returns>shrink wrapped mesh</returns>
        public Mesh ShrinkWrap(IEnumerable<Mesh> meshes, ShrinkWrapParameters parameters)
        {
            // An input with no vertices, including an empty sequence, yields null without touching
            // the native library.
            var mesh = MergeMeshes(meshes);
            if (!mesh.Vertices.Any())
                return null;
            return DoShrinkWrap(mesh, parameters, CancellationToken.None);
        }

        /// <summary>
        /// Performs a shrink wrap on meshes using the provided parameters
        /// </summary>
        /// <param name="meshes"> meshes to be wrapped </param>
        /// <param name="parameters"> parameters that control the behavior of the wrapping </param>
        /// <param name="token"> cancel token </param>
        /// <returns>shrink wrapped mesh</returns>
        public Mesh ShrinkWrap(IEnumerable<Mesh> meshes, ShrinkWrapParameters parameters, CancellationToken token)
        {
            var mesh = MergeMeshes(meshes);
            if (!mesh.Vertices.Any())
                return null;
            return DoShrinkWrap(mesh, parameters, token);
        }

        /// <summary>
        /// Performs a shrink wrap on a pointcloud using the provided parameters
        /// </summary>
        /// <param name="pointCloud"> pointcloud to be wrapped </param>
        /// <param name="parameters"> parameters that control the behavior of the wrapping </param>
        /// <returns>shrink wrapped mesh</returns>
        public Mesh ShrinkWrap(PointCloud pointCloud, ShrinkWrapParameters parameters)
        {
            return ShrinkWrap(pointCloud, parameters, CancellationToken.None);
        }

        /// <summary>
        /// Performs a shrink wrap on a pointcloud using the provided parameters
        /// </summary>
        /// <param name="pointCloud"> pointcloud to be wrapped </param>
        /// <param name="parameters"> parameters that control the behavior of the wrapping </param>
        /// <param name="token"> cancel token </param>
        /// <returns>shrink wrapped mesh</returns>
        public Mesh ShrinkWrap(PointCloud pointCloud, ShrinkWrapParameters parameters, CancellationToken token)
        {
            // The sphere radius is 1.6 times the target edge length, so with an edge length of 0.5
            // each point becomes a sphere of radius 0.8. Rounding to 5 decimals keeps float noise
            // out of the value passed to native code.
            double radius = Math.Round(parameters.TargetEdgeLength * 1.6, 5);
            var points = pointCloud.GetPoints();
            // One radius per point, so the radius count always equals the point count.
            var radii = Enumerable.Repeat(radius, points.Length).ToArray();

            Volume volume = Volume.CreateFromPoints(points, radii, parameters.TargetEdgeLength, 1.0, token);
            // The first pass only melts the spheres into a single surface. Adaptivity 0.001 keeps
            // that mesh close to the raw voxel surface before it is voxelised again.
            var mesh = volume?.ToMesh(0.0, 0.001, token);
            if (mesh == null)
                return null;

            // The spheres are rebuilt as a mesh-based volume so that offset and smoothing below
            // act on the same kind of grid as the mesh path in DoShrinkWrap.
            var newVolume = Volume.CreateFromMesh(mesh, parameters.PreserveColors, parameters.TargetEdgeLength, 3.0, 3.0, Volume.MeshToVolumeFlags.None, token);

            if (newVolume == null)
                return null;

            if (parameters.Offset != 0)
            {
                newVolume.Offset(parameters.Offset, token);
            }

            if (parameters.SmoothingIterations != 0)
            {
                // Convert.ToInt16 throws OverflowException outside -32768..32767. Any value
                // outside that range fails here before smoothing starts.
                newVolume.Smooth(Volume.SmoothType.Laplacian, Convert.ToInt16(parameters.SmoothingIterations), 1, token);
            }

            // Offset and Smooth report cancellation only through their return value, so the token
            // is checked again before the final meshing.
            if (token.IsCancellationRequested)
                return null;

            // PolygonOptimization is scaled into the adaptivity argument, so a value of 50 gives
            // 0.1. Zero keeps the full voxel resolution.
            return newVolume.ToMesh(0.0, parameters.PolygonOptimization * 0.002, token);
        }

        /// <summary>
        /// Performs a shrink wrap on geometry using the provided parameters
        /// </summary>
        /// <param name="geometryBases"> geometry to be wrapped </param>
        /// <param name="parameters"> parameters that control the behavior of the wrapping </param>
        /// <param name="meshingParameters"> mesh creation settings </param>
        /// <returns>shrink wrapped mesh</returns>
        public Mesh ShrinkWrap(IEnumerable<GeometryBase> geometryBases, ShrinkWrapParameters parameters, MeshingParameters meshingParameters)
        {
            PointCloud pointCloud = null;
            // When the input fails, ProcessInputGeometry returns null for both the mesh and the
            // point cloud, and null is returned without calling either overload.
            var mesh = ProcessInputGeometry(geometryBases, parameters, meshingParameters, out pointCloud);
            if (mesh == null)
                return null;
            // With inflation on, only the point cloud is wrapped. It already holds the meshed
            // parts' vertices, so the mesh itself is not used.
            return parameters.InflateVerticesAndPoints ? ShrinkWrap(pointCloud, parameters) : ShrinkWrap(mesh, parameters);
        }

        /// <summary>
        /// Performs a shrink wrap on geometry using the provided parameters
        /// </summary>
        /// <param name="geometryBases"> geometry to be wrapped </param>
        /// <param name="parameters"> parameters that control the behavior of the wrapping </param>
        /// <param name="meshingParameters"> mesh creation settings </param>
        /// <param name="token"> Cancel token</param>
        /// <returns>shrink wrapped mesh</returns>
        public Mesh ShrinkWrap(IEnumerable<GeometryBase> geometryBases, ShrinkWrapParameters parameters, MeshingParameters meshingParameters, CancellationToken token)
        {
            PointCloud pointCloud = null;
            var mesh = ProcessInputGeometry(geometryBases, parameters, meshingParameters, out pointCloud);
            if (mesh == null)
                return null;
            return parameters.InflateVerticesAndPoints ? ShrinkWrap(pointCloud, parameters, token) : ShrinkWrap(mesh, parameters, token);
        }

        /// <summary>
        /// Shared mesh pipeline: voxelise, then offset, then smooth, then remesh. The token is
        /// checked between steps because each native call can stop early without throwing. Any
        /// exception is swallowed and turned into null.
        /// </summary>
        private Mesh DoShrinkWrap(Mesh mesh, ShrinkWrapParameters parameters, CancellationToken token)
        {
            try
            {
                if (parameters.FillHolesInInputObjects)
                {
                    // This modifies the caller's mesh in place.
                    mesh.FillHoles();
                }
                var shrinkwrapVolume = Volume.CreateFromMesh(mesh, parameters.PreserveColors, parameters.TargetEdgeLength, 3.0, 3.0, Volume.MeshToVolumeFlags.None, token);

                if (shrinkwrapVolume == null)
                    return null;

                if (token.IsCancellationRequested)
                    return null;
                
                if (parameters.Offset != 0)
                {
                    shrinkwrapVolume.Offset(parameters.Offset, token);
                }

                if (token.IsCancellationRequested)
                    return null;
                
                // Only positive iteration counts smooth. A negative count is ignored here, unlike
                // the point-cloud path, which tests for nonzero.
                if (parameters.SmoothingIterations > 0)
                {
                    shrinkwrapVolume.Smooth(Volume.SmoothType.Laplacian, parameters.SmoothingIterations, 1, token);
                }
                if (token.IsCancellationRequested)
                    return null;

                // With PolygonOptimization at 50, for example, this gives 0.1. The value is passed
                // as adaptivity, not as the iso level. The iso level stays at 0.0.
                double isovalue = parameters.PolygonOptimization * 0.002;

                Mesh finalMesh = shrinkwrapVolume.ToMesh(0.0, isovalue, token);
                return finalMesh ?? null;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Appends copies into a new mesh, so the input meshes are left as they are.
        /// </summary>
        private Mesh MergeMeshes(IEnumerable<Mesh> meshes)
        {
            var mesh = new Mesh();
            foreach (var m in meshes)
            {
                mesh.Append(m);
            }
            return mesh;
        }

        /// <summary>
        /// Sorts the input into a single mesh and a point cloud. Points always go into the cloud.
        /// Other geometry goes into the mesh, and its vertices are added to the cloud only when
        /// InflateVerticesAndPoints is set. Types not listed are skipped.
        /// </summary>
        private Mesh ProcessInputGeometry(IEnumerable<GeometryBase> geometryBases, ShrinkWrapParameters parameters, MeshingParameters meshingParameters, out PointCloud pointCloud)
        {
            try
            {
                Mesh mesh = new Mesh();
                List<Point3d> verticesAndPoints = new List<Point3d>();
                pointCloud = new PointCloud();

                var bases = geometryBases.ToList();
                foreach (var geo in bases)
                {
                    var type = geo.ObjectType;
                    switch (type)
                    {
                        case ObjectType.Brep:
                            {
                                var temp = GetBrepMeshes(geo, parameters.FillHolesInInputObjects, meshingParameters);
                                if (temp != null)
                                {
                                    mesh.Append(temp);
                                }

                            }
                            break;
                        case ObjectType.Extrusion:
                            {
                                var temp = GetExtrusionMeshes(geo, parameters.FillHolesInInputObjects, meshingParameters);
                                if (temp != null)
                                {
                                    mesh.Append(temp);
                                }
                            }
                            break;
                        case ObjectType.SubD:
                            {
                                var temp = GetSubDMeshes(geo, parameters.FillHolesInInputObjects, meshingParameters);
                                if (temp != null)
                                {
                                    mesh.Append(temp);
                                }
                            }
                            break;
                        case ObjectType.PointSet:
                            {
                                if (!parameters.InflateVerticesAndPoints)
                                {
                                    var temp = GetPointCloudVertexMesh(geo);
                                    if (temp != null)
                                    {
                                        mesh.Append(temp);
                                    }
                                }
                                else //store for later 
                                {
                                    // These clouds are kept aside and sphere-inflated later
                                    // instead of becoming loose mesh vertices.
                                    if (geo is PointCloud pc)
                                        pointCloud.Merge(pc);
                                }
                            }
                            break;
                        case ObjectType.Point:
                            {
                                if (geo is Rhino.Geometry.Point pt)
                                {
                                    verticesAndPoints.Add(pt.Location);
                                    pointCloud.Add(pt.Location);
                                }
                            }
                            break;
                        case ObjectType.Mesh:
                            {
                                if (geo is Mesh m)
                                {
                                    // The shallow duplicate keeps the caller's mesh from being
                                    // modified by CleanUpMesh.
                                    var temp = CleanUpMesh(new[] { m.DuplicateShallow() as Mesh }, parameters.FillHolesInInputObjects);
                                    if (temp != null)
                                    {
                                        mesh.Append(temp);
                                    }
                                }
                            }
                            break;

                    }
                }

                // points are not inflated so we must create mesh vertices from them
                if (verticesAndPoints.Any() && !parameters.InflateVerticesAndPoints)
                {
                    var meshVertices = new Mesh();
                    meshVertices.Vertices.AddVertices(verticesAndPoints);
                    // Repeated points would otherwise become duplicate vertices.
                    meshVertices.Vertices.CombineIdentical(false, false);
                    mesh.Append(meshVertices);
                }

                // vertices of the meshed parts are inflated together with the points
                if (parameters.InflateVerticesAndPoints && mesh.Vertices.Any())
                {
                    // This runs after all meshing, so the cloud gets every meshed part's vertices
                    // in addition to the points.
                    pointCloud.AddRange(mesh.Vertices.ToPoint3dArray());
                }

                return mesh;
            }
            catch
            {
                // The out parameter has to be assigned on every path. Callers get null for both
                // outputs.
                pointCloud = null;
                return null;
            }
        }

        private Mesh GetBrepMeshes(GeometryBase geo, bool fillHoles, MeshingParameters meshingParameters)
        {
            if (!(geo is Brep brep))
                return null;

            if (!brep.IsValid)
                return null;

            var brepMeshes = Mesh.CreateFromBrep(brep, meshingParameters);
            return CleanUpMesh(brepMeshes, fillHoles);
        }

        private Mesh GetExtrusionMeshes(GeometryBase geo, bool fillHoles, MeshingParameters meshingParameters)
        {
            if (!(geo is Extrusion extrusion))
                return null;

            if (!extrusion.IsValid)
                return null;

            Mesh extrusionMesh = Mesh.CreateFromExtrusion(extrusion, meshingParameters);
            return CleanUpMesh(new[] { extrusionMesh }, fillHoles);
        }

        private Mesh GetSubDMeshes(GeometryBase geo, bool fillHoles, MeshingParameters meshingParameters)
        {
            if (!(geo is SubD subD))
                return null;

            if (!subD.IsValid)
                return null;

            // The SubD mesh density comes from the display density that the meshing parameters
            // choose for this SubD.
            Mesh subDMesh = Mesh.CreateFromSubD(subD, Convert.ToInt32(meshingParameters.SubDDisplayParameters().DisplayDensity(subD)));
            return CleanUpMesh(new[] { subDMesh }, fillHoles);
        }

        private Mesh GetPointCloudVertexMesh(GeometryBase geo)
        {
            if (!(geo is PointCloud pointCloud))
                return null;
            var mesh = new Mesh();
            mesh.Vertices.AddVertices(pointCloud.GetPoints());
            return mesh;
        }

        /// <summary>
        /// Normalises each part: holes are filled only on valid open meshes, inward-facing solids
        /// are flipped, and degenerate geometry is removed. The parts are then merged and the naked
        /// edges healed. The input meshes are modified in place.
        /// </summary>
        public static Mesh CleanUpMesh(IEnumerable<Mesh> meshes, bool fillHoles)
        {
            Mesh combined = new Mesh();
            foreach (Mesh m in meshes)
            {
                // fill holes, flip, unweld
                if (m.IsValid && !m.IsClosed && fillHoles)
                {
                    m.FillHoles();
                }

                if (m.SolidOrientation() == -1)
                {
                    m.Flip(true, true, true);
                }
                m.Vertices.CombineIdentical(false, false);

                m.Vertices.CullUnused();
                m.Faces.CullDegenerateFaces();
                int num = 0;
                m.Faces.RemoveZeroAreaFaces(ref num);
                combined.Append(m);
            }

            // Heals with 100 times the active document's absolute tolerance, so with a tolerance
            // of 0.001 the healing tolerance is 0.1. Needs an active document.
            double tol = RhinoDoc.ActiveDoc.ModelAbsoluteTolerance * 100;
            combined.HealNakedEdges(tol);
            // The merged result is all triangles.
            combined.Faces.ConvertQuadsToTriangles();

            return combined;
        }
    }
}
