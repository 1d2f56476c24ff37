/*
 * Maps a previously solved shape onto a target line. Each SolveInstance call takes the string Id
 * carried by a SolveData item, passes it with two lines to Utility.GetShapeMapBorder2Lines, and
 * outputs a MapData wrapper plus the flattened border curves. BeforeSolveInstance runs once per
 * solution and checks that the inputs share one tree shape. AfterSolveInstance clears both outputs
 * if that check failed. UuidList and _existInvalidData are reset on the first SolveInstance call
 * of each solution and carry state across the later calls.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using System;
using System.Collections;
using System.Collections.Generic;

namespace ShapeMap.Components
{
    public class ShapeMapComponent_OBSOLETE : Grasshopper.Kernel.GH_Component
    {
        // Fields for store some global information.
        internal static Guid StaticId = new Guid("{84FDCA91-EB98-41B3-9C92-C774FA699AFC}");
        /// <summary>
        /// Collects the Guid of every mapping produced in the current solution: it is cleared on
        /// the first SolveInstance call, then gets one entry per successful item.
        /// </summary>
        internal List<Guid> UuidList { get; set; }
        /// <summary>
        /// Set when an item's SolveData is null; every remaining SolveInstance call of that
        /// solution then returns at once, until the next solution's first call clears it.
        /// </summary>
        private bool _existInvalidData;

        public ShapeMapComponent_OBSOLETE()
            : base("ShapeMap", "ShapeMap", "ShapeMap", "Transform", "ShapeMap")
        {
            UuidList = new List<Guid>();
        }

        public override Guid ComponentGuid => StaticId;
        /// <summary>
        /// Hidden exposure keeps the component off the toolbar while definitions that already
        /// contain it still load.
        /// </summary>
        public override GH_Exposure Exposure => GH_Exposure.hidden;

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Properties.Resources.m5;
            }
        }

        protected override void RegisterInputParams(GH_InputParamManager input)
        {
            input.AddGenericParameter("SolveData", "SolveData", "SolveData.", GH_ParamAccess.item);
            input.AddLineParameter("Line0", "Line0", "Basic line on shape.", GH_ParamAccess.item);
            input.AddLineParameter("Line1", "Line1", "Target line for position.", GH_ParamAccess.item);
            input.AddBooleanParameter("Area", "Area", "keep area.", GH_ParamAccess.item, false);
            // Index 3 is Area, the fourth parameter registered above, so isArea falls back to its
            // default false when nothing is connected.
            input[3].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("MapData", "MapData", "Map data.", GH_ParamAccess.list);
            pManager.AddCurveParameter("Border", "Border", "Flat border of shape.", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            #region In
            // Check data structure and input data.
            if (IsInvalidInput)
            {
                // RunCount is 1 on the first call of a solution, so the error is added once rather
                // than once per item; every call still returns without output.
                if (RunCount <= 1)
                {
                    UuidList.Clear();
                    _existInvalidData = false;
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Data tree mismatch between SolveData, Line0, and Line1. Ensure they have the same number of branches and items per branch.");
                }
                return;
            }
            // Initialize globals.
            if (RunCount <= 1)
            {
                // First call of a new solution: drop the previous solution's Guids and invalid
                // flag.
                UuidList.Clear();
                _existInvalidData = false;
            }
            // A null SolveData on an earlier item stops all later items of this solution, not just
            // the bad one.
            if (_existInvalidData)
            {
                return;
            }

            string id;
            SolveData solveData = null;
            Rhino.Geometry.Line line0 = Rhino.Geometry.Line.Unset;
            Rhino.Geometry.Line line1 = Rhino.Geometry.Line.Unset;
            bool isArea = false;

            #region Input data.
            // A missing SolveData is not reported as an error; both outputs are just set to null
            // for this item.
            if (!DA.GetData(0, ref solveData))
            {
                DA.SetDataList(0, null);
                DA.SetDataList(1, null);
                return;
            }
            if (!DA.GetData(1, ref line0))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Error retrieving line0.");
                return;
            }
            if (!DA.GetData(2, ref line1))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Error retrieving line1.");
                return;
            }
            // Area is optional with a default, so this is only a fallback; a failed read counts as
            // false.
            if (!DA.GetData(3, ref isArea))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Error retrieving bool value.");
                isArea = false;
            }
            #endregion

            #region Get current id.
            // A null item here sets _existInvalidData, which blocks the rest of this solution.
            if (solveData != null)
            {
                id = solveData.Id;
            }
            else
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "The input data must be SolveData.");
                _existInvalidData = true;
                DA.SetDataList(0, null);
                DA.SetDataList(1, null);
                return;
            }

            // An empty Id only skips this item; unlike a null SolveData it does not set
            // _existInvalidData.
            if (id == "")
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Error retrieving input SolveData.");
                DA.SetDataList(0, null);
                DA.SetDataList(1, null);
                return;
            }
            #endregion

            #endregion

            #region Out
            // Output data.

            #region Generate output mapData.
            string guidString = Utility.GetShapeMapBorder2Lines(id, line0, line1, isArea, out Rhino.Geometry.Curve[] polylineCrvs);

            // A null id or a border array with no curves counts as failure, and both outputs are
            // set to null for this item.
            if (guidString == null || polylineCrvs.Length == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "An error occurred.");
                DA.SetDataList(0, null);
                DA.SetDataList(1, null);
                return;
            }

            // guidString has to be in a format the Guid constructor accepts.
            UuidList.Add(new Guid(guidString));
            List<object> mapData = new List<object>();
            // The MapData output holds a single item per call, wrapping the same id string.
            mapData.Add(new MapData(guidString));
            #endregion

            #region SetData.
            DA.SetDataList(0, mapData);
            DA.SetDataList(1, polylineCrvs);
            #endregion

            #endregion
        }

        #region Data check and handle.

        private bool IsInvalidInput { get; set; }

        /// <summary>
        /// Runs once before the per-item calls and compares tree shapes so items line up by index.
        /// Example: SolveData and Line0 each have 2 branches of 3 items, but Line1 has 1 branch;
        /// the path counts differ and IsInvalidInput is set.
        /// </summary>
        protected override void BeforeSolveInstance()
        {
            base.BeforeSolveInstance();
            IsInvalidInput = false; // reset global value.

            // Registers the active document with ShapeMapInfo on every solution.
            ShapeMapInfo.AddDocumentToHandledDocList(Grasshopper.Instances.ActiveDocument);

            int pathCount = -1;
            IList<IList> val = null;
            int checkParaLength = 3;
            // Area joins the check only when it carries more than one item; a single value is
            // reused for every item and needs no matching shape.
            if (Params.Input[3].VolatileDataCount > 1)
            {
                checkParaLength = 4;
            }
            for (int i = 0; i < checkParaLength; i++)
            {
                var input = Params.Input[i];
                int pc = input.VolatileData.PathCount;
                if (pathCount < 0)
                {
                    pathCount = pc;
                }
                if (pathCount != pc)
                {
                    IsInvalidInput = true;
                    return;
                }
                // Branch item counts are compared by position against the first input's structure;
                // an index out of range is caught below and also treated as a mismatch.
                var structureProxy = input.VolatileData.StructureProxy;
                if (val == null)
                {
                    val = structureProxy;
                }
                else
                {
                    for (int j = 0; j < structureProxy.Count; j++)
                    {
                        try
                        {
                            if (val[j].Count != structureProxy[j].Count)
                            {
                                IsInvalidInput = true;
                                return;
                            }
                        }
                        catch (Exception)
                        {
                            IsInvalidInput = true;
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// If the shape check failed, both outputs are emptied once every per-item call has
        /// finished.
        /// </summary>
        protected override void AfterSolveInstance()
        {
            base.AfterSolveInstance();
            if (IsInvalidInput)
            {
                Params.Output[0].ClearData();
                Params.Output[1].ClearData();
            }
        }
        #endregion
    }
}
