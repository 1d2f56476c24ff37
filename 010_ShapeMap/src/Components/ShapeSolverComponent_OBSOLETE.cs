/*
 * Grasshopper component that solves a Nurbs, Brep or Mesh shape and outputs a SolveData item, a
 * per-geometry Code and an Info tree. HandleBrep and HandleMesh reject closed input with code 1.
 * They call the Utility solvers with _mode and _tolerance, plus _fineness for Breps, and turn a
 * failed solve into code 3. BeforeSolveInstance resets the problem flags and starts a new
 * ComponentInfo list holding a version line. AfterSolveInstance converts the flags into runtime
 * warnings and writes Info: branch {0} holds that list, and branch {1} holds the warnings when any
 * exist.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using System;
using System.Collections.Generic;

namespace ShapeMap.Components
{
    public partial class ShapeSolverComponent_OBSOLETE : Grasshopper.Kernel.GH_Component
    {
        // Fields for store some global information.
        internal static Guid StaticId = new Guid("{683C3758-E94B-428F-84CE-B0552FBCCB02}");
        /// <summary>
        /// Created in InitData; BeforeSolveInstance does not clear it.
        /// </summary>
        internal List<Guid> UuidList { get; set; }
        /// <summary>
        /// Recreated in BeforeSolveInstance every solution and written to Info branch {0}.
        /// </summary>
        private List<GH_String> ComponentInfo { get; set; }
        private List<GH_String> WarningInfo { get; set; }

        /// <summary>
        /// The Method input allows 0 or 1 per its description; the value is passed unchanged to
        /// both Utility solvers.
        /// </summary>
        private int _mode; // Method.
        /// <summary>
        /// Only the Brep solver receives it; the default of 1 matches the Fineness input's default.
        /// </summary>
        private double _fineness = 1; // Fineness.
        private double _tolerance = 0.001; // Tolerance.
        /// <summary>
        /// These flags are reset in InitData and at the start of every solution.
        /// </summary>
        private bool _existClosedGeo;
        private bool _existInvalidGeo;
        private bool _existSolveError;
        /// <summary>
        /// Controls whether AfterSolveInstance adds the warnings branch {1}.
        /// </summary>
        private bool _needOutputWarn;

        internal string Url
        {
            get { return "https://www.food4rhino.com/app/shapemap"; }
        }

        public ShapeSolverComponent_OBSOLETE()
            : base("ShapeSolver", "ShapeSolver", "ShapeSolver", "Transform", "ShapeMap")
        {
            InitData();
        }

        /// <summary>
        /// Hidden exposure keeps the component off the toolbar while definitions that already
        /// contain it still load.
        /// </summary>
        public override GH_Exposure Exposure => GH_Exposure.hidden;
        public override Guid ComponentGuid => StaticId;

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Properties.Resources.m2;
            }
        }

        protected override void RegisterInputParams(GH_InputParamManager input)
        {
            input.AddGeometryParameter("Shape", "Shape", "Input Nurbs, Brep, Mesh to geometric solution", GH_ParamAccess.item);
            input.AddIntegerParameter("Method", "Method", "The value of Method can only be 0 or 1. \r\n0: Standard method, fast calculation speed.\r\n1: New method. The calculation speed is slower, and the calculation results will be better for some shapes.", GH_ParamAccess.item, 0);
            input.AddNumberParameter("Fineness", "Fineness", "Solve Fineness, default is 1, the larger number is more accurate and slower.", GH_ParamAccess.item, 1.0);
            input.AddNumberParameter("Tolerance", "Tolerance", "Optional: If output data is error, try to set a value greater than the current value.", GH_ParamAccess.item, 0.001);
            // Method, Fineness and Tolerance are optional with defaults, so only Shape is
            // required.
            input[1].Optional = true;
            input[2].Optional = true;
            input[3].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("Info", "Info", "Information", GH_ParamAccess.tree);
            pManager.AddIntegerParameter("Code", "Code", "Calculation status, 0 for normal calculation output, 1 indicates that the input Brep or Mesh is closed, 2 indicates that the input geometry is invalid, 3 indicates an error occurred during the calculation.", GH_ParamAccess.item);
            pManager.AddGenericParameter("SolveData", "SolveData", "Analyze data", GH_ParamAccess.item);
        }

        private void InitData()
        {
            UuidList = new List<Guid>();
            _existClosedGeo = false;
            _existInvalidGeo = false;
            _existSolveError = false;
            _needOutputWarn = false;
        }

        /// <summary>
        /// Handle Brep solving.
        /// </summary>
        private string HandleBrep(Rhino.Geometry.Brep brep, Rhino.Geometry.Plane symmetry, out int code)
        {
            // code values follow the Code output: 0 normal, 1 closed, 3 calculation error.
            code = 0;

            if (brep.IsSolid)
            {
                code = 1;
                return null;
            }

            int currentParaLength = 0;

            // The solver reports trouble through currentParaLength, which starts at 0. A count of
            // 1 or more, or an empty id, becomes code 3 with a null return.
            string solveMguid = Utility.HandleBrep(brep, symmetry, _mode, _fineness, _tolerance, ref currentParaLength); // Solving.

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
        private string HandleMesh(Rhino.Geometry.Mesh inputMesh, Rhino.Geometry.Plane symmetry, out int code)
        {
            int currentParaLength = 0;
            code = 0;

            // Meshes are tested with IsClosed, and the mesh solver takes no fineness.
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
        /// <summary>
        /// Clears the flags so one solution's problems do not reappear in the next. ComponentInfo
        /// must be allocated before GetAndSetCurrentVersion adds to it.
        /// </summary>
        protected override void BeforeSolveInstance()
        {
            base.BeforeSolveInstance();

            ShapeMapInfo.AddDocumentToHandledDocList(Grasshopper.Instances.ActiveDocument);
            ComponentInfo = new List<GH_String>();
            _existClosedGeo = false;
            _existInvalidGeo = false;
            _existSolveError = false;
            _needOutputWarn = false;
            GetAndSetCurrentVersion();
        }

        /// <summary>
        /// Info always has branch {0} with the version line; branch {1} appears only when
        /// GenerateWarningInfo raised a flag, so it must run first.
        /// </summary>
        protected override void AfterSolveInstance()
        {
            base.AfterSolveInstance();

            GenerateWarningInfo();

            var warningPara = new GH_Structure<GH_String>();
            warningPara.AppendRange(ComponentInfo, new GH_Path(0));
            if (_needOutputWarn)
            {
                warningPara.AppendRange(WarningInfo, new GH_Path(1));
            }

            // Replacing Info's tree drops anything written to output 0 during the per-item calls.
            Params.Output[0].ClearData();
            Params.Output[0].AddVolatileDataTree(warningPara);
        }

        // Record some information about component settings.
        private void GetAndSetCurrentVersion()
        {
            // Adds one Version line to ComponentInfo per solution, which becomes the first item of
            // Info.
            string currentVersion = "1.0.8";
            ComponentInfo.Add(new GH_String("Version: " + currentVersion));
        }

        /// <summary>
        /// This only turns _needOutputWarn on; it is turned off again at the start of every
        /// solution.
        /// </summary>
        private void GenerateWarningInfo()
        {
            // Each raised flag adds a warning balloon and the same text to WarningInfo, in code
            // order 1 to 3.
            WarningInfo = new List<GH_String>();

            if (_existClosedGeo)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Closed geometry cannot be processed. Please check. Error code 1.");
                WarningInfo.Add(new GH_String("Closed geometry cannot be processed. Please check. Error code 1."));
                _needOutputWarn = true;
            }

            if (_existInvalidGeo)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "There are one or more invalid geometries in the input that cannot be repaired. Please check, error code 2.");
                WarningInfo.Add(new GH_String("There are one or more invalid geometries in the input that cannot be repaired. Please check, error code 2."));
                _needOutputWarn = true;
            }

            if (_existSolveError)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "There are one or more geometries that cannot be correctly parsed. Please try to increase the value in Tolerance. Error code 3.");
                WarningInfo.Add(new GH_String("There are one or more geometries that cannot be correctly parsed. Please try to increase the value in Tolerance. Error code 3."));
                _needOutputWarn = true;
            }
        }
        #endregion
    }
}
