/*
 * Three Grasshopper components map geometry lying on a 3D shape onto its flattened 2D target,
 * using a MapData item. Before each solution, BeforeSolveInstance checks the whole input trees and
 * sets two flags. SolveInstance reads those flags, reports errors and returns without mapping, and
 * AfterSolveInstance then clears the output. The visible component passes a whole geometry list to
 * MapToShape.ComputeList and merges the per-result flags into single warnings. The two hidden
 * variants take one geometry per iteration: in the pre-solve pass they queue a Task, collect its
 * result in the second pass, and compute synchronously when no queued result exists.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;

namespace ShapeMap.Components
{
    /// <summary>
    /// Maps 3D geometry to a flattened target using the saved MapData.
    /// </summary>
    public class MapToBorder : GH_Component
    {
        /// <summary>
        /// Fixed identity returned by ComponentGuid; Grasshopper resolves saved instances of this
        /// component by this GUID, so changing it stops existing definitions from loading it.
        /// </summary>
        internal static readonly Guid StaticId = new Guid("{6C84FB90-AF6F-41C1-9678-C9B7C7BA5D2A}");
        /// <summary>
        /// Reset to empty at the start of every solve and whenever an input check fails.
        /// </summary>
        internal List<Guid> UuidList { get; set; }

        /// <summary>
        /// Set by BeforeSolveInstance once per solution, then read by SolveInstance and
        /// AfterSolveInstance in that same solution.
        /// </summary>
        private bool IsInvalidDataPath { get; set; }
        private bool IsInvalidData { get; set; }

        public MapToBorder()
            : base("MapToBorder", "MapToBorder", "Map 3D surface geometry to the flattened plane.", "Transform", "ShapeMap")
        {
            UuidList = new List<Guid>();
        }

        public override Guid ComponentGuid => StaticId;
        protected override Bitmap Icon => Properties.Resources.MapToBorder;
        public override GH_Exposure Exposure => GH_Exposure.secondary;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // SolveInstance reads these inputs by index 0 to 4, so their registration order must
            // stay in step with the GetData calls.
            pManager.AddGenericParameter("Map Data", "MD", "Map data.", GH_ParamAccess.item);
            pManager.AddGeometryParameter("Geometry", "G", "Points, curves, meshes, or SubDs on the 3D shape.", GH_ParamAccess.list);
            pManager.AddNumberParameter("Sample Length", "SL", "Sampling length for curves.", GH_ParamAccess.item, 1.0);
            pManager.AddBooleanParameter("Pull", "P", "If the input shape is a Brep, Surface, or SubD, enabling this option provides accurate normal-distance mapping. This adds extra computation time.\nHas no effect when the input shape is a Mesh.", GH_ParamAccess.item, true);
            // T0 and T1 of this interval are later passed to the mapper as separate numbers; for
            // example [0,2] doubles each signed normal distance, as the description says.
            pManager.AddIntervalParameter("Normal Domain", "ND", "Normal offset domain. Maps signed distances from reference domain [0,1] to this domain.\n[0,0] = discard distance, [0,1] = preserve distance (default), [0,2] = double distance.", GH_ParamAccess.item, new Interval(0.0, 1.0));
            // Sample length, pull and normal domain may be left unwired and then use the defaults
            // registered above.
            pManager[2].Optional = true;
            pManager[3].Optional = true;
            pManager[4].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            // List access gives one output list per solve, built from the results in the order the
            // mapper returns them.
            pManager.AddGeometryParameter("Geometry", "G", "Points, curves, meshes, or SubDs on the 2D target.", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Each failed check adds its own error, so both can appear together; returning here
            // skips mapping, and AfterSolveInstance then empties the output.
            if (IsInvalidData || IsInvalidDataPath)
            {
                if (IsInvalidData)
                {
                    UuidList.Clear();
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Each MapData must be in a separate branch.");
                }

                if (IsInvalidDataPath)
                {
                    UuidList.Clear();
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Branch count mismatch: the Geometry and MapData inputs must have the same number of branches.");
                }

                return;
            }

            // Cleared at the start of every mapping solve so the list never carries entries over
            // from a previous solve.
            UuidList.Clear();

            MapData mapData = null;
            var geoObject = new List<IGH_Goo>();
            double length = 1.0;
            // These locals only hold values until GetData overwrites them; an unwired optional
            // input yields its registered default, such as Pull = true.
            bool pull = false;
            var normalDomain = new Interval(0.0, 1.0);

            // The GetData results are not checked, so mapData stays null when nothing usable
            // arrives and is passed on as is.
            DA.GetData(0, ref mapData);
            DA.GetDataList(1, geoObject);
            DA.GetData(2, ref length);
            DA.GetData(3, ref pull);
            DA.GetData(4, ref normalDomain);

            // The whole geometry list goes to the mapper in one call, together with the pull
            // option and both ends of the normal domain.
            var solveResults = MapToShape.ComputeList(mapData, geoObject, length, pull, true, normalDomain.T0, normalDomain.T1);
            // Sized to the result count; a null result is kept as a null entry so positions stay
            // aligned with solveResults.
            var outputList = new List<object>(solveResults.Count);
            bool hasInvalidData = false;
            bool hasInvalidGeo = false;
            bool hasMapError = false;

            foreach (var result in solveResults)
            {
                if (result == null)
                {
                    outputList.Add(null);
                    continue;
                }

                // The flags are OR-ed over all results, so each warning is added at most once per
                // solve, however many results raise it.
                if (result.IsInvalidData) hasInvalidData = true;
                if (result.IsInvalidGeo) hasInvalidGeo = true;
                if (result.IsError) hasMapError = true;

                outputList.Add(result.Geometry);
            }

            if (hasInvalidData)
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "The MapData input contains unrecognized data that cannot be processed.");

            if (hasInvalidGeo)
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Unsupported geometry types were ignored. Only points, curves, and meshes are supported.");

            if (hasMapError)
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "One or more geometries failed to map to the target.");

            DA.SetDataList(0, outputList);
        }

        /// <summary>
        /// Runs before all iterations of a solution, so both checks apply to the whole input trees
        /// rather than to one branch.
        /// </summary>
        protected override void BeforeSolveInstance()
        {
            base.BeforeSolveInstance();

            IsInvalidDataPath = false;
            IsInvalidData = false;

            // Example: MapData in branches {0} and {1} while Geometry has three branches gives
            // path counts 2 and 3, so the path flag is set.
            if (Params.Input[0].VolatileData.PathCount != Params.Input[1].VolatileData.PathCount)
                IsInvalidDataPath = true;

            // A single item cannot break the one-per-branch rule, so the scan runs only when more
            // than one MapData item is present. It stops at the first branch holding two or more
            // items; the path check has to come before it because that return leaves the method.
            if (Params.Input[0].VolatileDataCount > 1)
            {
                foreach (var path in Params.Input[0].VolatileData.Paths)
                {
                    if (Params.Input[0].VolatileData.get_Branch(path).Count > 1)
                    {
                        IsInvalidData = true;
                        return;
                    }
                }
            }
        }

        protected override void AfterSolveInstance()
        {
            base.AfterSolveInstance();
            // SolveInstance returned early for these cases, so clearing here leaves the output
            // with no data after a failed check.
            if (IsInvalidData || IsInvalidDataPath)
                Params.Output[0].ClearData();
        }
    }

    /// <summary>
    /// The obsolete legacy version.
    /// </summary>
    public class MapToBorder_OBSOLETE : GH_TaskCapableComponent<MapSolveResults>
    {
        /// <summary>
        /// A separate GUID lets definitions saved with this older component still load it.
        /// </summary>
        internal static readonly Guid StaticId = new Guid("{BA430A5C-7BF5-44EB-8229-FDE01DDB3E70}");
        internal List<Guid> UuidList { get; set; }

        private bool IsInvalidDataPath { get; set; }
        private bool IsInvalidData { get; set; }

        public MapToBorder_OBSOLETE()
             : base("MapToBorder", "MapToBorder", "Mapping Lines or points on 3D surfaces to plane for positioning.", "Transform", "ShapeMap")
        {
            UuidList = new List<Guid>();
        }

        public override Guid ComponentGuid => StaticId;
        protected override Bitmap Icon => Properties.Resources.toplane;
        /// <summary>
        /// Hidden exposure keeps the component off the toolbar while saved instances still work.
        /// </summary>
        public override GH_Exposure Exposure => GH_Exposure.hidden;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("MapData", "MapData", "Map data.", GH_ParamAccess.item);
            // Item access: each iteration maps a single geometry, unlike the list input of the
            // current component.
            pManager.AddGeometryParameter("Geometry", "Geometry", "Points or curves on 3D shape.", GH_ParamAccess.item);
            pManager.AddNumberParameter("Length", "Length", "Sampling length on curve.", GH_ParamAccess.item, 1.0);

            // Only the sample length is optional; there are no pull or normal-domain inputs here.
            pManager[2].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGeometryParameter("Geometry", "Geometry", "Points or curves on 2D target.", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            if (IsInvalidData || IsInvalidDataPath)
            {
                if (IsInvalidData)
                {
                    UuidList.Clear();
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Make sure that each MapData is in a separate branch.");
                }

                if (IsInvalidDataPath)
                {
                    UuidList.Clear();
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The number of branches in the Geometry port is not the same as MapData port, so it cannot be calculated.");
                }

                return;
            }

            // In the pre-solve pass the inputs of each iteration are read and a background task is
            // queued in place of a result.
            if (InPreSolve)
            {
                UuidList.Clear();
                MapData mapData = null;
                object geoObject = null;
                double length = 1.0;

                DA.GetData(0, ref mapData);
                DA.GetData(1, ref geoObject);
                DA.GetData(2, ref length);

                // The lambda captures locals declared inside this block, so each queued task keeps
                // the inputs of its own iteration. CancelToken lets a cancelled solution stop
                // tasks that have not started yet.
                var task = Task.Run(() => MapToShape_OBSOLETE.Compute(mapData, geoObject, length, false, true), CancelToken);
                TaskList.Add(task);
            }
            else
            {
                // GetSolveResults returns false when no queued result exists for this iteration;
                // the same inputs are then read again and computed on this thread.
                if (!GetSolveResults(DA, out MapSolveResults solveResults))
                {
                    // In this fallback the reset happens only on the first run, so UuidList is
                    // emptied once per solution, not once per item.
                    if (RunCount <= 1) UuidList.Clear();
                    MapData mapData = null;
                    object geoObject = null;
                    double length = 1.0;

                    DA.GetData(0, ref mapData);
                    DA.GetData(1, ref geoObject);
                    DA.GetData(2, ref length);
                    // The two trailing arguments are fixed as false and true here, as in the
                    // queued call above.
                    solveResults = MapToShape_OBSOLETE.Compute(mapData, geoObject, length, false, true);
                }

                // A null result still sets the output, to null, so each iteration fills its own
                // output slot.
                if (solveResults != null)
                {
                    if (solveResults.IsInvalidData)
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "MapData port contains other data that cannot be processed.");

                    if (solveResults.IsInvalidGeo)
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "There are geometries other than curves and points in the list, which have been ignored.");

                    if (solveResults.IsError)
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "One or more geometries failed to map to the target.");

                    DA.SetData(0, solveResults.Geometry);
                }
                else
                {
                    DA.SetData(0, null);
                }
            }
        }

        protected override void BeforeSolveInstance()
        {
            base.BeforeSolveInstance();

            IsInvalidDataPath = false;
            IsInvalidData = false;

            if (Params.Input[0].VolatileData.PathCount != Params.Input[1].VolatileData.PathCount)
                IsInvalidDataPath = true;

            if (Params.Input[0].VolatileDataCount > 1)
            {
                foreach (var path in Params.Input[0].VolatileData.Paths)
                {
                    if (Params.Input[0].VolatileData.get_Branch(path).Count > 1)
                    {
                        IsInvalidData = true;
                        return;
                    }
                }
            }
        }

        protected override void AfterSolveInstance()
        {
            base.AfterSolveInstance();
            if (IsInvalidData || IsInvalidDataPath)
                Params.Output[0].ClearData();
        }
    }

    /// <summary>
    /// The obsolete version.
    /// </summary>
    public class MapToBorder_OBSOLETE2 : GH_TaskCapableComponent<MapSolveResults>
    {
        /// <summary>
        /// Separate GUID for the second hidden variant, so saved definitions that use it still
        /// resolve.
        /// </summary>
        internal static readonly Guid StaticId = new Guid("{2E48C812-1F27-4756-9129-4DBA9D41EAFA}");
        internal List<Guid> UuidList { get; set; }

        private bool IsInvalidDataPath { get; set; }
        private bool IsInvalidData { get; set; }

        public MapToBorder_OBSOLETE2()
            : base("MapToBorder", "MapToBorder", "Map 3D surface geometry to the flattened plane.", "Transform", "ShapeMap")
        {
            UuidList = new List<Guid>();
        }

        public override Guid ComponentGuid => StaticId;
        protected override Bitmap Icon => Properties.Resources.MapToBorder;
        public override GH_Exposure Exposure => GH_Exposure.hidden;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("MapData", "MAB", "Map data.", GH_ParamAccess.item);
            pManager.AddGeometryParameter("Geometry", "GEO", "Points, curves, meshes, or SubDs on the 3D shape.", GH_ParamAccess.item);
            pManager.AddNumberParameter("SampleLength", "SMP", "Sampling length for curves.", GH_ParamAccess.item, 1.0);
            // Index 3 carries the normal domain; both solve paths below read it by that index.
            pManager.AddIntervalParameter("NormalDomain", "NMD", "Normal offset domain. Maps signed distances from reference domain [0,1] to this domain.\n[0,0] = discard distance, [0,1] = preserve distance (default), [0,2] = double distance.", GH_ParamAccess.item, new Interval(0.0, 1.0));

            pManager[2].Optional = true;
            pManager[3].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGeometryParameter("Geometry", "Geo", "Points, curves, meshes, or SubDs on the 2D target.", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            if (IsInvalidData || IsInvalidDataPath)
            {
                if (IsInvalidData)
                {
                    UuidList.Clear();
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Each MapData must be in a separate branch.");
                }

                if (IsInvalidDataPath)
                {
                    UuidList.Clear();
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Branch count mismatch: the Geometry and MapData inputs must have the same number of branches.");
                }

                return;
            }

            if (InPreSolve)
            {
                UuidList.Clear();
                MapData mapData = null;
                object geoObject = null;
                double length = 1.0;
                // Starts as [0,1], the same as the registered default for the normal domain.
                var nsDomain = new Interval(0.0, 1.0);

                DA.GetData(0, ref mapData);
                DA.GetData(1, ref geoObject);
                DA.GetData(2, ref length);
                DA.GetData(3, ref nsDomain);

                // Same queuing pattern as the legacy component, but the call goes to
                // MapToShape.Compute and adds both ends of the normal domain.
                var task = Task.Run(() => MapToShape.Compute(mapData, geoObject, length, false, true, nsDomain.T0, nsDomain.T1), CancelToken);
                TaskList.Add(task);
            }
            else
            {
                // Fallback for iterations with no queued result; it repeats the pre-solve reads,
                // including the normal domain, so the synchronous result uses the same arguments.
                if (!GetSolveResults(DA, out MapSolveResults solveResults))
                {
                    if (RunCount <= 1) UuidList.Clear();
                    MapData mapData = null;
                    object geoObject = null;
                    double length = 1.0;
                    var nsDomain = new Interval(0.0, 1.0);

                    DA.GetData(0, ref mapData);
                    DA.GetData(1, ref geoObject);
                    DA.GetData(2, ref length);
                    DA.GetData(3, ref nsDomain);
                    solveResults = MapToShape.Compute(mapData, geoObject, length, false, true, nsDomain.T0, nsDomain.T1);
                }

                // Warnings come from this one result only, so one iteration with several problems
                // adds each message once.
                if (solveResults != null)
                {
                    if (solveResults.IsInvalidData)
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "The MapData input contains unrecognized data that cannot be processed.");

                    if (solveResults.IsInvalidGeo)
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Unsupported geometry types were ignored. Only points, curves, and meshes are supported.");

                    if (solveResults.IsError)
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "One or more geometries failed to map to the target.");

                    DA.SetData(0, solveResults.Geometry);
                }
                else
                {
                    DA.SetData(0, null);
                }
            }
        }

        protected override void BeforeSolveInstance()
        {
            base.BeforeSolveInstance();

            IsInvalidDataPath = false;
            IsInvalidData = false;

            // The same whole-tree checks as the other two components, and the same early return
            // once an oversized branch is found.
            if (Params.Input[0].VolatileData.PathCount != Params.Input[1].VolatileData.PathCount)
                IsInvalidDataPath = true;

            if (Params.Input[0].VolatileDataCount > 1)
            {
                foreach (var path in Params.Input[0].VolatileData.Paths)
                {
                    if (Params.Input[0].VolatileData.get_Branch(path).Count > 1)
                    {
                        IsInvalidData = true;
                        return;
                    }
                }
            }
        }

        protected override void AfterSolveInstance()
        {
            base.AfterSolveInstance();
            // Empties the single output whenever either check failed, matching the early return in
            // SolveInstance.
            if (IsInvalidData || IsInvalidDataPath)
                Params.Output[0].ClearData();
        }
    }
}
