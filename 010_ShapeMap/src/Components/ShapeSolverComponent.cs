/*
 * Grasshopper component that flattens a Surface, Brep, SubD or Mesh and maps it onto a target
 * line, reporting a per-geometry Status and an Info tree. HandleBrep and HandleMesh reject closed
 * input with code 1. They pass the rest to the Utility solvers with the current _mode and
 * _tolerance, plus _fineness for Breps, and turn a failed solve into code 3. BeforeSolveInstance
 * resets the problem flags and checks that the three required inputs share one tree shape.
 * AfterSolveInstance turns the flags into runtime warnings and writes them, or a success line, as
 * the only content of the Info output.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using System;
using System.Collections;
using System.Collections.Generic;

namespace ShapeMap.Components
{
    public partial class ShapeSolverComponent : Grasshopper.Kernel.GH_Component
    {
        // Fields for store some global information.
        internal static Guid StaticId = new Guid("{BA037C65-74EF-4FB4-A26E-CA62A49016B6}");
        /// <summary>
        /// Created in InitData; BeforeSolveInstance does not clear it.
        /// </summary>
        internal List<Guid> UuidList { get; set; }
        /// <summary>
        /// Rebuilt by GenerateWarningInfo on every solution, with one entry per raised flag in
        /// status order 1 to 4.
        /// </summary>
        private List<GH_String> WarningInfo { get; set; }

        /// <summary>
        /// Solver method index (the Method input lists 0 LSCM, 1 ABF++, 2 ARAP), passed unchanged
        /// to Utility.HandleBrep and Utility.HandleMesh.
        /// </summary>
        private int _mode; // Method.
        /// <summary>
        /// Passed only to Utility.HandleBrep; the mesh path does not use it. The default of 1
        /// matches the Quality input's default.
        /// </summary>
        private double _fineness = 1; // Fineness.
        /// <summary>
        /// The default of 0.001 matches the Tolerance input's default; it is passed to both
        /// solvers.
        /// </summary>
        private double _tolerance = 0.001; // Tolerance.
        /// <summary>
        /// Each flag adds one warning in GenerateWarningInfo. InitData and every new solution reset them.
        /// </summary>
        private bool _existClosedGeo;
        private bool _existInvalidGeo;
        private bool _existSolveError;
        private bool _existMapError;
        /// <summary>
        /// Decides in AfterSolveInstance whether Info shows the warning list instead of the success
        /// line.
        /// </summary>
        private bool _needOutputWarn;
        private const double MaxQuality = 30.0;

        internal string Url
        {
            get { return "https://www.food4rhino.com/app/shapemap"; }
        }

        public ShapeSolverComponent()
            : base("ShapeSolver", "ShapeSolver", "ShapeSolver", "Transform", "ShapeMap")
        {
            InitData();
        }

        /// <summary>
        /// Secondary exposure places the component in the second group of its toolbar panel.
        /// </summary>
        public override GH_Exposure Exposure => GH_Exposure.secondary;
        public override Guid ComponentGuid => StaticId;

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Properties.Resources.ShapeSolver;
            }
        }

        protected override void RegisterInputParams(GH_InputParamManager input)
        {
            input.AddGeometryParameter("Shape", "S", "Surface, Brep, SubD, or Mesh geometry for shape solving.", GH_ParamAccess.item);
            input.AddLineParameter("Shape Line", "L0", "Reference line on the shape.", GH_ParamAccess.item);
            input.AddLineParameter("Target Line", "L1", "Target line for positioning.", GH_ParamAccess.item);
            input.AddBooleanParameter("Keep Area", "KA", "Preserve surface area when mapping.", GH_ParamAccess.item, false);
            input.AddPlaneParameter("Symmetry", "SY", "Optional. Only available for Method = 0.", GH_ParamAccess.item);
            input.AddIntegerParameter("Method", "M", "Solving method (0, 1 or 2).\r\n0: LSCM\r\n1: ABF++\r\n2: ARAP", GH_ParamAccess.item, 0);
            input.AddNumberParameter("Quality", "Q", "Solving quality. Higher values are more accurate but slower.", GH_ParamAccess.item, 1.0);
            input.AddNumberParameter("Tolerance", "T", "Error tolerance. If results contain errors, try increasing this value.", GH_ParamAccess.item, 0.001);
            // Indices 3 to 7 are Keep Area, Symmetry, Method, Quality and Tolerance, so only
            // Shape, Shape Line and Target Line are required.
            input[3].Optional = true;
            input[4].Optional = true;
            input[5].Optional = true;
            input[6].Optional = true;
            input[7].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            // Info uses tree access so AfterSolveInstance can replace its whole contents with one
            // branch {0} after all items have run.
            pManager.AddTextParameter("Info", "I", "Information", GH_ParamAccess.tree);
            pManager.AddIntegerParameter("Status", "S", "Per-geometry calculation status: 0 = successful, 1 = input geometry is closed, 2 = input geometry is invalid, 3 = an error occurred during solving, 4 = an error occurred during mapping.", GH_ParamAccess.item);
            pManager.AddGenericParameter("Map Data", "MD", "Map data.", GH_ParamAccess.list);
            pManager.AddCurveParameter("Border", "B", "Flattened boundary curves of the shape.", GH_ParamAccess.list);
        }

        /// <summary>
        /// Called from the constructor to allocate UuidList and clear the flags;
        /// BeforeSolveInstance clears the same flags but leaves UuidList alone.
        /// </summary>
        private void InitData()
        {
            UuidList = new List<Guid>();
            _existClosedGeo = false;
            _existInvalidGeo = false;
            _existSolveError = false;
            _existMapError = false;
            _needOutputWarn = false;
        }

        /// <summary>
        /// Handle Brep solving.
        /// </summary>
        private string HandleBrep(Brep brep, Plane symmetry, out int code)
        {
            // code follows the Status output: 0 success, 1 closed shape, 3 solve failure.
            code = 0;

            // A solid Brep is closed and cannot be flattened, so it is rejected before any
            // solving.
            if (brep.IsSolid)
            {
                code = 1;
                return null;
            }

            int currentParaLength = 0;

            string solveMguid = Utility.HandleBrep(brep, symmetry, _mode, _fineness, _tolerance, ref currentParaLength); // Solving.

            // Utility.HandleBrep reports trouble through currentParaLength, which starts at 0. A
            // count of 1 or more, or an empty id, gives code 3, and the caller gets null, never an
            // empty string.
            if (currentParaLength >= 1 || solveMguid == "")
            {
                code = 3;
                return null;
            }

            return solveMguid;
        }

        /// <summary>
        /// Handle Mesh solving.
        /// </summary>
        private string HandleMesh(Mesh inputMesh, Plane symmetry, out int code)
        {
            int currentParaLength = 0;
            code = 0;

            // Same rules as HandleBrep, but openness is tested with IsClosed and the mesh solver
            // gets no _fineness.
            if (inputMesh.IsClosed)
            {
                code = 1;
                return null;
            }

            // Solving.
            string solveMguid =
                Utility.HandleMesh(inputMesh, symmetry, _mode, _tolerance, ref currentParaLength);

            if (currentParaLength >= 1 || solveMguid == "")
            {
                code = 3;
                return null;
            }

            return solveMguid;
        }

        #region Data check and handle.
        private bool IsInvalidInput { get; set; }
        /// <summary>
        /// Runs once per solution before any item is solved. It clears IsInvalidInput and all
        /// problem flags so warnings from the previous solution don't carry over, then validates
        /// the tree shapes.
        /// </summary>
        protected override void BeforeSolveInstance()
        {
            base.BeforeSolveInstance();
            IsInvalidInput = false; // reset global value.
            _existClosedGeo = false;
            _existInvalidGeo = false;
            _existSolveError = false;
            _existMapError = false;
            _needOutputWarn = false;

            // Registers the active document with ShapeMapInfo on every solution.
            ShapeMapInfo.AddDocumentToHandledDocList(Grasshopper.Instances.ActiveDocument);
            ValidateInputStructure();
        }

        /// <summary>
        /// Validates that all data trees have consistent structure.
        /// Checks that path counts and branch item counts match across all input parameters.
        /// Sets IsInvalidInput to true if any mismatch is detected.
        /// </summary>
        private void ValidateInputStructure()
        {
            int pathCount = -1;
            IList<IList> val = null;
            // Only Shape, Shape Line and Target Line are compared, so the optional inputs may have
            // any shape. Example: Shape has branches of 3 and 2 items and Shape Line has branches
            // of 3 and 3; they fail on the second branch.
            int checkParaLength = 3;

            for (int i = 0; i < checkParaLength; i++)
            {
                var input = Params.Input[i];
                int pc = input.VolatileData.PathCount;

                if (pathCount < 0)
                {
                    pathCount = pc;
                }

                // Check if path count matches across all inputs
                if (pathCount != pc)
                {
                    IsInvalidInput = true;
                    return;
                }

                // Each later input is compared by branch position with the first input's
                // structure; index errors are caught and count as a mismatch.
                var structureProxy = input.VolatileData.StructureProxy;
                if (val == null)
                {
                    val = structureProxy;
                }
                else
                {
                    // Verify each branch has consistent item count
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
        /// Order matters here: GenerateWarningInfo must run before _needOutputWarn and WarningInfo
        /// are read below.
        /// </summary>
        protected override void AfterSolveInstance()
        {
            base.AfterSolveInstance();

            // Handle error output: clear all output data when input structure is invalid.
            if (IsInvalidInput)
            {
                // On an invalid structure, Info, Map Data and Border are cleared; Status, output
                // 1, is not touched here.
                Params.Output[0].ClearData();
                Params.Output[2].ClearData();
                Params.Output[3].ClearData();
            }

            GenerateWarningInfo();

            var warningPara = new GH_Structure<GH_String>();
            // Warnings go in branch {0}. The success line appears only when no flag is set and the
            // structure check passed, so an invalid structure with no flags leaves Info empty.
            if (_needOutputWarn)
            {
                warningPara.AppendRange(WarningInfo, new GH_Path(0));
            }
            else if (!IsInvalidInput)
            {
                warningPara.Append(new GH_String("All input geometries were solved and mapped successfully."), new GH_Path(0));
            }

            // Info is replaced as a whole, so anything written to output 0 during the per-item
            // calls is dropped.
            Params.Output[0].ClearData();
            Params.Output[0].AddVolatileDataTree(warningPara);
        }

        /// <summary>
        /// The list is rebuilt on every solution. _needOutputWarn is only ever switched on here;
        /// it is switched off again at the start of every solution.
        /// </summary>
        private void GenerateWarningInfo()
        {
            // Each raised flag adds both a warning balloon on the component and the same text to
            // WarningInfo.
            WarningInfo = new List<GH_String>();

            if (_existClosedGeo)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Closed geometry detected and cannot be processed. ShapeMap requires open surfaces. (Status 1)");
                WarningInfo.Add(new GH_String("Closed geometry detected and cannot be processed. ShapeMap requires open surfaces. (Status 1)"));
                _needOutputWarn = true;
            }

            if (_existInvalidGeo)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "One or more input geometries are invalid and could not be repaired. (Status 2)");
                WarningInfo.Add(new GH_String("One or more input geometries are invalid and could not be repaired. (Status 2)"));
                _needOutputWarn = true;
            }

            if (_existSolveError)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "One or more geometries could not be solved. Try increasing the Tolerance value. (Status 3)");
                WarningInfo.Add(new GH_String("One or more geometries could not be solved. Try increasing the Tolerance value. (Status 3)"));
                _needOutputWarn = true;
            }

            if (_existMapError)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "An error occurred during mapping. Check that Shape Line and Target Line inputs are valid. (Status 4)");
                WarningInfo.Add(new GH_String("An error occurred during mapping. Check that Shape Line and Target Line inputs are valid. (Status 4)"));
                _needOutputWarn = true;
            }
        }
        #endregion
    }
}
