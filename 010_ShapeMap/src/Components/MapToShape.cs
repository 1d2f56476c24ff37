/*
 * Maps points, curves, meshes and SubDs lying on a 2D shape onto the 3D target identified by the
 * MapData input's Id, and outputs the mapped geometry plus surface normals for points.
 * BeforeSolveInstance inspects the whole input trees once and sets two flags. SolveInstance and
 * AfterSolveInstance both read those flags: on bad structure they report errors and wipe the
 * outputs. Otherwise SolveInstance reads one branch of geometry and hands it to ComputeList.
 * ComputeList sends all points through one batched mapping call and passes every other item to
 * Compute, which dispatches by type to the curve, point, mesh or SubD routine.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using ShapeMap.Properties;

namespace ShapeMap.Components
{
    /// <summary>
    /// Grasshopper component for mapping 2D geometry onto a 3D surface.
    /// Supports Point, Curve, Mesh, and SubD inputs.
    /// Pull mode (P) gives accurate normal-distance mapping when the shape is not a mesh.
    /// </summary>
    public class MapToShape : GH_Component
    {
        /// <summary>
        /// Grasshopper identifies this component in saved documents by this GUID, so changing it
        /// stops existing definitions from loading it as the same component.
        /// </summary>
        internal static Guid StaticId = new Guid("{698C8D52-E480-494E-B199-AF2804A4799A}");
        public override Guid ComponentGuid => StaticId;
        /// <summary>
        /// Cleared at the start of each normal solve and whenever input validation fails.
        /// </summary>
        internal List<Guid> UuidList { get; set; }

        public override GH_Exposure Exposure => GH_Exposure.secondary;

        /// <summary>
        /// Set in BeforeSolveInstance when the MapData and Geometry trees have different branch
        /// counts; read by SolveInstance and AfterSolveInstance.
        /// </summary>
        private bool IsInvalidDataPath { get; set; }
        /// <summary>
        /// Set in BeforeSolveInstance when any MapData branch holds more than one item, while there
        /// are at least two MapData items in total.
        /// </summary>
        private bool IsInvalidData { get; set; }

        public MapToShape()
          : base("MapToShape", "MapToShape",
                "Map 2D geometry onto a 3D surface",
                "Transform", "ShapeMap")
        {
            UuidList = new List<Guid>();
        }

        protected override System.Drawing.Bitmap Icon => Resources.MapToShape;

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            // Item access means Grasshopper supplies one MapData per solve iteration, which is why
            // BeforeSolveInstance insists on one item per branch.
            pManager.AddGenericParameter("Map Data", "MD", "Map data.", GH_ParamAccess.item);
            // List access delivers a whole branch per iteration, which lets ComputeList map all of
            // its points in a single call.
            pManager.AddGeometryParameter("Geometry", "G",
                "Points, curves, meshes, or SubDs on the 2D shape.",
                GH_ParamAccess.list);
            pManager.AddNumberParameter("Sample Length", "SL",
                "Sampling length for curves.",
                GH_ParamAccess.item, 1.0);
            pManager.AddBooleanParameter("Pull", "P",
                "If the input shape is a Brep, Surface, or SubD, enabling this option provides accurate normal-distance mapping. This adds extra computation time." +
                "\nHas no effect when the input shape is a Mesh.",
                GH_ParamAccess.item, true);

            // The interval's T0 and T1 are passed down unchanged as nsDomainMin and nsDomainMax to
            // every mapping routine.
            pManager.AddIntervalParameter("Normal Domain", "ND",
                "Normal offset domain. Maps signed distances from reference domain [0,1] to this domain." +
                "\n[0,0] = discard distance, [0,1] = preserve distance (default), [0,2] = double distance.",
                GH_ParamAccess.item, new Interval(0.0, 1.0));

            // Only Map Data and Geometry are required; the other three fall back to their
            // registered defaults (1.0, true, [0,1]) when left unconnected.
            pManager[2].Optional = true;
            pManager[3].Optional = true;
            pManager[4].Optional = true;
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddGeometryParameter("Geometry", "G",
                "Points, curves, meshes, or SubDs on the 3D target.",
                GH_ParamAccess.list);
            pManager.AddVectorParameter("Normal", "N",
                "Surface normal at the mapped point.",
                GH_ParamAccess.list);
        }

        #region Entry methods

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // A structural problem found before solving stops every iteration here, so each
            // iteration re-adds the error and produces no output.
            if (IsInvalidData || IsInvalidDataPath)
            {
                if (IsInvalidData)
                {
                    UuidList.Clear();
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error,
                        "Each MapData must be in a separate branch.");
                }
                if (IsInvalidDataPath)
                {
                    UuidList.Clear();
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error,
                        "Branch count mismatch: the Geometry and MapData inputs must have the same number of branches.");
                }
                return;
            }

            UuidList.Clear();

            // Input
            MapData mapData = null;
            var geo = new List<IGH_Goo>();
            double length = 1.0;
            bool pull = false;
            Interval nsDomain = new Interval(0.0, 1.0);
            DA.GetData(0, ref mapData);
            DA.GetDataList(1, geo);
            DA.GetData(2, ref length);
            DA.GetData(3, ref pull);
            DA.GetData(4, ref nsDomain);

            // from3dTo2d is false because this component maps in the 2D-to-3D direction.
            var resultList = ComputeList(mapData, geo, length, pull, false, nsDomain.T0, nsDomain.T1);

            // Output
            var results = new List<object>(resultList.Count);
            // Both output lists stay index-aligned with the input geometry list, so the item at
            // index i in each list comes from input i.
            var normals = new List<object>(resultList.Count);
            bool hadInvalidData = false, hadInvalidGeo = false, hadError = false;
            // Flags are aggregated across the branch so each warning kind is added once per
            // iteration, however many items triggered it.
            foreach (var r in resultList)
            {
                // A null entry is kept as a null in both outputs so the list alignment with the
                // input holds.
                if (r == null) { results.Add(null); normals.Add(null); continue; }
                if (r.IsInvalidData) hadInvalidData = true; 
                if (r.IsInvalidGeo) hadInvalidGeo = true;
                if (r.IsError) hadError = true;
                results.Add(r.Geometry);
                normals.Add(r.Normal);
            }
            if (hadInvalidData)
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "The MapData input contains unrecognized data that cannot be processed.");
            if (hadInvalidGeo)
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Unsupported geometry types were ignored. Only points, curves, and meshes are supported.");
            if (hadError)
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "One or more geometries failed to map to the target.");

            DA.SetDataList(0, results);
            DA.SetDataList(1, normals);
        }

        /// <summary>
        /// Runs once before all iterations and sees the complete volatile trees, which a single
        /// SolveInstance call cannot.
        /// </summary>
        protected override void BeforeSolveInstance()
        {
            base.BeforeSolveInstance();

            IsInvalidDataPath = false;
            IsInvalidData = false;

            // Example: MapData with branches {0},{1} and Geometry with {0},{1},{2} gives 2 != 3,
            // so the whole solution is rejected.
            if (Params.Input[0].VolatileData.PathCount !=
                Params.Input[1].VolatileData.PathCount)
            {
                IsInvalidDataPath = true;
            }

            // With a single MapData item overall there is nothing to check. Example: one branch
            // {0} holding two MapData gives a total of 2, branch count 2 > 1, so IsInvalidData is
            // set.
            if (Params.Input[0].VolatileDataCount > 1)
            {
                foreach (GH_Path path in Params.Input[0].VolatileData.Paths)
                {
                    if (Params.Input[0].VolatileData.get_Branch(path).Count > 1)
                    {
                        IsInvalidData = true;
                        // One offending branch is enough, so the scan stops at the first.
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Clearing after all iterations ensures that nothing produced during a rejected solution
        /// reaches downstream components.
        /// </summary>
        protected override void AfterSolveInstance()
        {
            base.AfterSolveInstance();

            if (IsInvalidData || IsInvalidDataPath)
            {
                Params.Output[0].ClearData();
                Params.Output[1].ClearData();
            }
        }

        #endregion

        #region Compute methods

        /// <summary>
        /// Batch solve. Point inputs are mapped together in a single call.
        /// </summary>
        internal static List<MapSolveResults> ComputeList(MapData mapData, List<IGH_Goo> geoList,
            double length, bool pull, bool from3dTo2d,
            double nsDomainMin = 0.0, double nsDomainMax = 0.0)
        {
            // A null list is treated as empty and yields an empty result list.
            int count = geoList?.Count ?? 0;
            // Pre-filling with nulls lets point results be written back out of order, by their
            // original index, after the batched call.
            var results = new List<MapSolveResults>(count);
            for (int i = 0; i < count; i++)
                results.Add(null);

            // Without map data nothing can be mapped, so every slot is flagged as invalid data
            // rather than left null.
            if (mapData == null)
            {
                for (int i = 0; i < count; i++)
                    results[i] = new MapSolveResults { IsInvalidData = true };
                return results;
            }

            // Separate points from other geometry
            var pointIndices = new List<int>();
            var pointValues = new List<Point3d>();

            for (int i = 0; i < count; i++)
            {
                var goo = geoList[i];
                if (goo == null)
                {
                    results[i] = new MapSolveResults { IsInvalidGeo = true };
                    continue;
                }

                // Curves, meshes and SubDs are mapped one at a time through Compute; only points
                // are batched.
                if (goo is GH_Curve || goo is GH_Mesh || goo is GH_SubD)
                {
                    results[i] = Compute(mapData, goo, length, pull, from3dTo2d, nsDomainMin, nsDomainMax);
                    continue;
                }

                // Native points are batched directly. Any other goo that casts to a point also
                // joins the batch, and whatever does not goes to Compute's cast chain.
                if (goo is GH_Point ghPt)
                {
                    pointIndices.Add(i);
                    pointValues.Add(ghPt.Value);
                }
                else
                {
                    var pt = new GH_Point();
                    if (pt.CastFrom(goo))
                    {
                        pointIndices.Add(i);
                        pointValues.Add(pt.Value);
                    }
                    else
                    {
                        results[i] = Compute(mapData, goo, length, pull, from3dTo2d, nsDomainMin, nsDomainMax);
                    }
                }
            }

            // Map all points together
            if (pointValues.Count > 0)
            {
                // One call maps every collected point. A return value above zero counts as
                // success.
                bool ok = Utility.GetMappedPointsOnTarget(
                    mapData.Id, pointValues.ToArray(),
                    out var mapPts, out var vecs, pull, from3dTo2d, nsDomainMin, nsDomainMax) > 0;

                // The mapped array must match the input count one-to-one. Otherwise index k could
                // not be trusted, and every point in the batch is marked as an error with no
                // geometry.
                bool hasResults = ok && mapPts != null && mapPts.Length == pointValues.Count;

                for (int k = 0; k < pointIndices.Count; k++)
                {
                    var r = new MapSolveResults();
                    if (!hasResults)
                    {
                        r.IsError = true;
                    }
                    else
                    {
                        var p = mapPts[k];
                        // An invalid mapped point is still output as geometry but flagged as an
                        // error.
                        if (!p.IsValid) r.IsError = true;
                        r.Geometry = p;

                        // Normals are read only in pull mode; without pull this method leaves
                        // Normal unset.
                        if (pull)
                        {
                            // A null or too-short normal array is treated as Unset for the missing
                            // entries, which flags that point as an error.
                            var n = (vecs != null && k < vecs.Length) ? vecs[k] : Vector3d.Unset;
                            if (n.IsValid && n != Vector3d.Unset)
                            {
                                r.Normal = n;
                            }
                            else
                            {
                                r.IsError = true;
                            }
                        }
                    }

                    // pointIndices[k] is the point's position in the original geometry list, so
                    // each result lands back in its input slot.
                    results[pointIndices[k]] = r;
                }
            }

            return results;
        }
        
        /// <summary>
        /// Convert geometry to be mapped.
        /// </summary>
        /// <param name="mapData">Map data</param>
        /// <param name="geo">Geometry</param>
        /// <param name="length">Sampling length</param>
        /// <param name="pull">Pull to shape</param>
        /// <param name="from3dTo2d">Re-mapping 3d to 2d.</param>
        /// <param name="nsDomainMin">Normal offset domain min value</param>
        /// <param name="nsDomainMax">Normal offset domain max value</param>
        /// <returns>A structure containing the 3d object and normal data</returns>
        internal static MapSolveResults Compute(MapData mapData, object geo, double length,
            bool pull, bool from3dTo2d, double nsDomainMin = 0.0, double nsDomainMax = 0.0)
        {
            var results = new MapSolveResults();

            if (mapData == null)
            {
                results.IsInvalidData = true;
                return results;
            }
            if (geo == null)
            {
                results.IsInvalidGeo = true;
                return results;
            }

            // Native wrappers are checked first. After that, casts are tried in the order curve,
            // point, mesh, SubD, and the first cast that succeeds decides the routine.
            if (geo is GH_Curve ghCurve)
            {
                var curve = ghCurve.Value;
                results = ComputeCurve(mapData, curve, length, pull, from3dTo2d, nsDomainMin, nsDomainMax);
                return results;
            }
            if (geo is GH_Point ghPoint)
            {
                var point = ghPoint.Value;
                results = ComputePoint(mapData, point, length, pull, from3dTo2d, nsDomainMin, nsDomainMax);
                return results;
            }
            if (geo is GH_Mesh ghMesh)
            {
                var mesh = ghMesh.Value;
                results = ComputeMesh(mapData, mesh, pull, from3dTo2d, nsDomainMin, nsDomainMax);
                return results;
            }
            if (geo is GH_SubD ghSubd)
            {
                var subd = ghSubd.Value;
                results = ComputeSubD(mapData, subd, pull, from3dTo2d, nsDomainMin, nsDomainMax);
                return results;
            }

            // Unsupported geometry or unmapped Grasshopper goo
            var crv = new GH_Curve();
            // Curve is tried before point, so goo convertible to both is mapped as a curve.
            if (crv.CastFrom(geo))
            {
                results = ComputeCurve(mapData, crv.Value, length, pull, from3dTo2d, nsDomainMin, nsDomainMax);
                return results;
            }

            var pt = new GH_Point();
            if (pt.CastFrom(geo))
            {
                results = ComputePoint(mapData, pt.Value, length, pull, from3dTo2d, nsDomainMin, nsDomainMax);
                return results;
            }

            var mh = new GH_Mesh();
            if (mh.CastFrom(geo))
            {
                results = ComputeMesh(mapData, mh.Value, pull, from3dTo2d, nsDomainMin, nsDomainMax);
                return results;
            }

            var sd = new GH_SubD();
            if (sd.CastFrom(geo))
            {
                results = ComputeSubD(mapData, sd.Value, pull, from3dTo2d, nsDomainMin, nsDomainMax);
                return results;
            }

            // Goo that matches none of the four types is reported as unsupported, not as a mapping
            // error.
            results.IsInvalidGeo = true;
            return results;
        }

        /// <summary>
        /// Convert point to be mapped.
        /// </summary>
        /// <param name="mapData">Map data</param>
        /// <param name="point">Geometry</param>
        /// <param name="length">Sampling length</param>
        /// <param name="pull">Pull to shape</param>
        /// <param name="from3dTo2d">Re-mapping 3d to 2d.</param>
        /// <param name="nsDomainMin">Normal offset domain min value</param>
        /// <param name="nsDomainMax">Normal offset domain max value</param>
        /// <returns>A structure containing the 3d object and normal data</returns>
        internal static MapSolveResults ComputePoint(MapData mapData, Point3d point, double length,
            bool pull, bool from3dTo2d, double nsDomainMin = 0.0, double nsDomainMax = 0.0)
        {
            var results = new MapSolveResults();
            if (mapData == null) { results.IsInvalidData = true; return results; }
            if (!point.IsValid) { results.IsInvalidGeo = true; return results; }
            // A failed single-point mapping yields IsError with no geometry at all.
            if (!PointUtility.MapPointToTarget(point, out var pt, out var vecv, mapData.Id, pull, from3dTo2d, nsDomainMin, nsDomainMax))
            { results.IsError = true; return results; }
            // As in the batch path, an invalid result point is output but flagged.
            if (!pt.IsValid) results.IsError = true;
            results.Geometry = pt;

            // The normal is only meaningful when pulling; a missing or invalid vector flags an
            // error but keeps the mapped point.
            if (pull)
            {
                if (!vecv.IsValid) results.IsError = true;
                if (vecv != Vector3d.Unset) results.Normal = vecv;
                else results.IsError = true;
            }

            return results;
        }

        private static MapSolveResults ComputeMesh(MapData mapData, Mesh mesh, bool pull,
            bool from3dTo2d, double nsDomainMin = 0.0, double nsDomainMax = 0.0)
        {
            var results = new MapSolveResults();
            if (mapData == null) { results.IsInvalidData = true; return results; }
            // An empty, null or invalid mesh is reported as unsupported geometry rather than a
            // mapping failure.
            if (mesh == null || !mesh.IsValid || mesh.Vertices.Count == 0)
            { results.IsInvalidGeo = true; return results; }

            // Only vertex positions are mapped; faces are reused by index, so the topology is
            // unchanged. The mapper's normals are discarded, so meshes produce no Normal output.
            var pts = mesh.Vertices.ToPoint3dArray();
            // Requires exactly one mapped point per vertex, otherwise face indices would point at
            // the wrong vertices.
            if (Utility.GetMappedPointsOnTarget(mapData.Id, pts, out var mpArr, out var _, pull, from3dTo2d, nsDomainMin, nsDomainMax) == 0 || mpArr == null || mpArr.Length != pts.Length)
            { results.IsError = true; return results; }

            var newMesh = new Mesh();
            newMesh.Vertices.AddVertices(mpArr);
            // Faces are copied unchanged; they stay valid because the new vertex list has the same
            // order and count as the original.
            for (int i = 0; i < mesh.Faces.Count; i++)
                newMesh.Faces.AddFace(mesh.Faces[i]);
            // Normals are recomputed from the mapped positions instead of copying the flat input
            // normals.
            newMesh.Normals.ComputeNormals();

            // Colors and texture coordinates are copied only when there is exactly one per vertex,
            // so a partial set is dropped rather than misaligned.
            if (mesh.VertexColors.Count == pts.Length)
                for (int i = 0; i < mesh.VertexColors.Count; i++)
                    newMesh.VertexColors.Add(mesh.VertexColors[i]);
            if (mesh.TextureCoordinates.Count == pts.Length)
                for (int i = 0; i < mesh.TextureCoordinates.Count; i++)
                    newMesh.TextureCoordinates.Add(mesh.TextureCoordinates[i]);

            results.Geometry = newMesh;
            return results;
        }

        private static MapSolveResults ComputeSubD(MapData mapData, SubD subd, bool pull,
            bool from3dTo2d, double nsDomainMin = 0.0, double nsDomainMax = 0.0)
        {
            var results = new MapSolveResults();
            if (mapData == null) { results.IsInvalidData = true; return results; }
            if (subd == null || !subd.IsValid || subd.Vertices.Count == 0)
            { results.IsInvalidGeo = true; return results; }

            // Vertices are walked through the SubD's linked list from First. Each one contributes
            // its limit-surface point, not its control-net position.
            int count = subd.Vertices.Count;
            var surfPts = new Point3d[count];
            var v = subd.Vertices.First;
            // The loop stops at either the end of the list or count, so surfPts cannot overrun.
            for (int i = 0; v != null && i < count; v = v.Next, i++)
                surfPts[i] = v.SurfacePoint();

            // Mapping must return one point per vertex, in the same enumeration order, for the
            // interpolation below to line up.
            if (Utility.GetMappedPointsOnTarget(mapData.Id, surfPts, out var mpArr, out var _, pull, from3dTo2d, nsDomainMin, nsDomainMax) == 0 || mpArr == null || mpArr.Length != count)
            { results.IsError = true; return results; }

            // The input SubD is duplicated so the caller's geometry is not modified.
            var newSubD = (SubD)subd.Duplicate();
            if (newSubD == null || !newSubD.IsValid)
            { results.IsInvalidGeo = true; return results; }

            // Adjusts the duplicate's control net so its surface passes through the mapped points;
            // failure is reported as a mapping error.
            if (!newSubD.InterpolateSurfacePoints(mpArr))
            { results.IsError = true; return results; }

            // Refreshes the cached surface mesh so the duplicate's mesh reflects the moved control
            // net.
            newSubD.UpdateSurfaceMeshCache(false);
            results.Geometry = newSubD;
            return results;
        }

        private static MapSolveResults ComputeCurve(MapData mapData, Curve curve, double length,
            bool pull, bool from3dTo2d, double nsDomainMin = 0.0, double nsDomainMax = 0.0)
        {
            var results = new MapSolveResults();
            if (mapData == null) { results.IsInvalidData = true; return results; }

            // A curve is split into segments; each segment's periodicity and reversal flags guide
            // sampling and rebuilding. Points are taken about every length units, mapped, then
            // refit into a curve.
            var crvSeg = CurveUtility.BreakCurve(curve);
            CurveUtility.CurvePeriodicity(crvSeg, out List<bool> isPeriodic, out List<bool> isRev);

            var pp = CurveUtility.DivideCurveToPoints(crvSeg, isRev, length);
            var target = CurveUtility.CreateCurveFromPoints(
                CurveUtility.MapPointsOnCurveToTarget(pp, mapData.Id, pull, from3dTo2d, nsDomainMin, nsDomainMax),
                isPeriodic);
            // Only the first rebuilt curve is returned, even if several are produced.
            if (target != null && target.Length > 0)
                results.Geometry = target[0];
            else
                results.IsError = true;

            return results;
        }
        #endregion
    }
}
