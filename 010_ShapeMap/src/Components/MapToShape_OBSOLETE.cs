using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using System.Drawing;
using Grasshopper;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Geometry;
using Rhino.Geometry;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using System.Linq;
using ShapeMap.Properties;
using System.Threading.Tasks;

namespace ShapeMap.Components
{
    /// <summary>
    /// Hidden older variant kept so existing definitions still load; it handles one item per
    /// iteration and computes results on background tasks.
    /// </summary>
    public class MapToShape_OBSOLETE : GH_TaskCapableComponent<MapSolveResults>
    {
        /// <summary>
        /// Distinct identity from MapToShape so saved definitions keep opening with this variant.
        /// </summary>
        internal static Guid StaticId = new Guid("{BBFF7BBB-49AF-4D93-BC92-A34E165DC956}");
        public override Guid ComponentGuid => StaticId;
        internal List<Guid> UuidList { get; set; }

        public override GH_Exposure Exposure => GH_Exposure.hidden;

        // The path count of the input parameter is invalid
        private bool IsInvalidDataPath { get; set; }
        // The data structure of the input parameters is invalid
        private bool IsInvalidData { get; set; }

        public MapToShape_OBSOLETE()
          : base("MapToShape", "MapToShape", "Mapping pattern to 3D surface", "Transform", "ShapeMap")
        {
            UuidList = new List<Guid>();
        }

        /// <summary>
        /// Provides an Icon for every component that will be visible in the User Interface.
        /// </summary>
        protected override Bitmap Icon => Resources.toshape;

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            // Use the pManager object to register your input parameters.
            // You can often supply default values when creating parameters.
            // All parameters must have the correct access type. If you want 
            // to import lists or trees of values, modify the ParamAccess flag.
            pManager.AddGenericParameter("MapData", "MapData", "Map data.", GH_ParamAccess.item);
            pManager.AddGeometryParameter("Geometry", "Geometry", "Points or curves on 2D shape.", GH_ParamAccess.item);
            pManager.AddNumberParameter("Length", "Length", $"Sampling length on curve.", GH_ParamAccess.item, 1.0);
            // Here Pull defaults to false, unlike the newer component.
            pManager.AddBooleanParameter("Pull", "Pull", "Pull to shape", GH_ParamAccess.item, false);

            pManager[2].Optional = true;
            pManager[3].Optional = true;
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddGeometryParameter("Geometry", "Geometry", "Points or curves on 3D target.", GH_ParamAccess.item);
            pManager.AddVectorParameter("Normal", "Normal", "Normal of points on shape.", GH_ParamAccess.item);
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object is used to retrieve from inputs and store in outputs.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            if (IsInvalidData || IsInvalidDataPath)
            {
                if (IsInvalidData)
                {
                    UuidList.Clear();
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Make sure that each MapData is in a separate branch.");
                }
                if (IsInvalidDataPath)
                {
                    UuidList.Clear();
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"The number of branches in the Geometry port is not the same as MapData port, so it cannot be calculated.");
                }
                return;
            }

            // Input 
            MapData mapData = null;
            object geo = null;
            double length = 1.0;
            var pull = false;

            // In the pre-solve pass inputs are collected and work is queued as a task; results are
            // collected in a later pass through GetSolveResults.
            if (InPreSolve)
            {
                UuidList.Clear();

                // Sort out the parameters for multi-threading multi-threaded work here
                DA.GetData(0, ref mapData);
                DA.GetData(1, ref geo);
                DA.GetData(2, ref length);
                DA.GetData(3, ref pull);

                // Values are captured by the lambda, so each task uses this iteration's inputs; no
                // normal domain is passed, so the distance scale stays 0.
                var task = Task.Run(() => Compute(mapData, geo, length, pull, false), CancelToken);
                TaskList.Add(task);
                return;
            }

            // When no task result is available, as in a non-threaded run, the work is done here
            // directly.
            if (!GetSolveResults(DA, out MapSolveResults result))
            {
                // Use this notation to determine whether the component needs to be cleared each time it is run
                if (RunCount <= 1)
                {
                    UuidList.Clear();
                }

                DA.GetData(0, ref mapData);
                DA.GetData(1, ref geo);
                DA.GetData(2, ref length);
                DA.GetData(3, ref pull);

                result = Compute(mapData, geo, length, pull, false);
            }

            // Output
            if (result != null)
            {
                if (result.IsInvalidData) AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"MapData port contains other data that cannot be processed.");
                if (result.IsInvalidGeo) AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"There are geometries other than curves and points in the list, which have been ignored.");
                if (result.IsError) AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"One or more geometries failed to map to the target.");
                DA.SetData(0, result.Geometry);
                DA.SetData(1, result.Normal);
            }
            else
            {
                // This branch runs only when result is null; the outputs are set to null.
                DA.SetData(0, null);
                DA.SetData(1, null);
            }
        }

        // All of the (UV) input ports are Trees. At this point the data has not yet been derived from these ports.
        protected override void BeforeSolveInstance()
        {
            base.BeforeSolveInstance();

            IsInvalidDataPath = false;
            IsInvalidData = false;

            // All parameter ports must have the same number of data paths; otherwise, the calculation cannot proceed.
            if (Params.Input[0].VolatileData.PathCount != Params.Input[1].VolatileData.PathCount)
            {
                IsInvalidDataPath = true;
            }

            // The "mappedData" input must be in the following format:
            // case 1: {A}
            // case 2: {A;0}, {A;1}, ..., {A;n}
            if (Params.Input[0].VolatileDataCount > 1)
            {
                foreach (GH_Path path in Params.Input[0].VolatileData.Paths)
                {
                    if (Params.Input[0].VolatileData.get_Branch(path).Count > 1)
                    {
                        IsInvalidData = true;
                        // One branch with several items is enough to fail the check.
                        return;
                    }
                }
            }
        }

        protected override void AfterSolveInstance()
        {
            base.AfterSolveInstance();

            // Check whether the input data are valid first.
            if (IsInvalidData || IsInvalidDataPath)
            {
                Params.Output[0].ClearData();
                Params.Output[1].ClearData();
            }
        }

        internal static MapSolveResults Compute(MapData mapData, object geo, double length, bool pull, bool from3dTo2d)
        {
            var results = new MapSolveResults();

            // Success judgment.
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

            // Reduce casting frequency
            if (geo is GH_Curve ghCurve)
            {
                Curve curve = ghCurve.Value;
                results = ComputeCurve(mapData, curve, length, pull,  from3dTo2d);
                return results;
            }
            if (geo is GH_Point ghPoint)
            {
                Point3d point = ghPoint.Value;
                results = ComputePoint(mapData, point, length, pull, from3dTo2d);
                return results;
            }

            // Try casting other types
            var crv = new GH_Curve();
            if (crv.CastFrom(geo))
            {
                results = ComputeCurve(mapData, crv.Value, length, pull, from3dTo2d);
                return results;
            }

            var pt = new GH_Point();
            if (pt.CastFrom(geo))
            {
                results = ComputePoint(mapData, pt.Value, length, pull, from3dTo2d);
                return results;
            }

            // Unsupported geometry.
            results.IsInvalidGeo = true;
            return results;
        }
        internal static MapSolveResults ComputePoint(MapData mapData, Point3d point, double length, bool pull, bool from3dTo2d)
        {
            var results = new MapSolveResults();

            if (mapData == null)
            {
                results.IsInvalidData = true;
                return results;
            }
            if (!point.IsValid)
            {
                results.IsInvalidGeo = true;
                return results;
            }

            // Both distance-domain values are zero, so the signed normal distance is collapsed to
            // zero.
            if (!PointUtility.MapPointToTarget(point, out var pt, out var vecv, mapData.Id, pull, from3dTo2d, 0.0, 0.0))
            {
                results.IsError = true;
                return results;
            }
            if (!pt.IsValid) results.IsError = true;
            results.Geometry = pt;

            if (pull)
            {
                if (!vecv.IsValid) results.IsError = true;
                if (vecv != Vector3d.Unset) results.Normal = vecv;
                else results.IsError = true;
            }

            return results;
        }

        private static MapSolveResults ComputeCurve(MapData mapData, Curve curve, double length, bool pull, bool from3dTo2d)
        {
            var results = new MapSolveResults();

            if (mapData == null)
            {
                results.IsInvalidData = true;
                return results;
            }

            List<Curve> crvSeg = CurveUtility.BreakCurve(curve);
            CurveUtility.CurvePeriodicity(crvSeg, out List<bool> isPeriodic, out List<bool> isRev);

            var pp = CurveUtility.DivideCurveToPoints(crvSeg, isRev, length);

            // Mapping points.
            var target = CurveUtility.CreateCurveFromPoints(
                CurveUtility.MapPointsOnCurveToTarget(pp, mapData.Id, pull, from3dTo2d, 0.0, 0.0), 
                isPeriodic);
            if (target != null && target.Length > 0)
                results.Geometry = target[0];
            else
                results.IsError = true;

            return results;
        }
    }
}
