/*
 * A hidden Grasshopper component takes one shape plus method, fineness, tolerance and symmetry
 * inputs, and outputs info text, a status code and solve data. Each solve run opens with
 * BeforeSolveInstance, which records the active document, clears the info list and the warning
 * flags, and adds a version line. For each item, HandleBrep and HandleMesh reject closed input
 * with code 1, pass open input to the native solver, and map a solver failure to code 3.
 * AfterSolveInstance turns the flags into runtime warnings and rewrites output 0 as a tree of info
 * and warnings.
 */
using System;
using System.Collections.Generic;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Text.RegularExpressions;
using Grasshopper;
using ShapeMap.Properties;
using Rhino.Geometry;
using System.Security.Cryptography;
using System.Drawing;

namespace ShapeMap.Components
{
    public partial class ShapeSolverComponent_OBSOLETE2 : GH_Component
    {
        /// <summary>
        /// Solve settings forwarded to Utility; _fineness reaches only the Brep path, and the
        /// defaults match the input defaults of 1 and 0.001.
        /// </summary>
        private int _mode;
        private double _fineness = 1.0;
        private double _tolerance = 0.001;

        /// <summary>
        /// Per-run flags: BeforeSolveInstance resets them and GenerateWarningInfo reads them, so a
        /// flag raised in one run never leaks into the next.
        /// </summary>
        private bool _existClosedGeo;
        private bool _existInvalidGeo;
        private bool _existSolveError;
        /// <summary>
        /// Set only by GenerateWarningInfo when any flag is raised; AfterSolveInstance reads it to
        /// decide whether to add a warning branch.
        /// </summary>
        private bool _needOutputWarn;

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        internal static Guid StaticId = new Guid("{BF9AC100-C58C-4ED4-86F0-6DF34D27F2A6}");
        public ShapeSolverComponent_OBSOLETE2() : base("ShapeSolver", "ShapeSolver", "ShapeSolver", "Transform", "ShapeMap")
        {
            InitData();
        }

        public override GH_Exposure Exposure => GH_Exposure.hidden;

        public override Guid ComponentGuid => StaticId;

        protected override System.Drawing.Bitmap Icon => Resources.m2;
        /// <summary>
        /// InitData sets this to an empty list and runs only from the constructor, so the list is
        /// kept across solve runs.
        /// </summary>
        internal List<Guid> UuidList { get; set; }

        private List<GH_String> ComponentInfo { get; set; }

        private List<GH_String> WarningInfo { get; set; }

        internal string Url => "https://www.food4rhino.com/app/shapemap";

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager input)
        {
            input.AddGeometryParameter("Shape", "Shape", "Input Nurbs, Brep, Mesh to geometric solution", GH_ParamAccess.item);
            input.AddIntegerParameter("Method", "Method", "The value of Method can only be 0 or 1. \r\n" +
                "0: Standard method, fast calculation speed.\r\n" +
                "1: New method. The calculation speed is slower, and the calculation results will be better for some shapes.", GH_ParamAccess.item, 0);
            input.AddNumberParameter("Fineness", "Fineness", "Solve Fineness, default is 1, the larger number is more accurate and slower.", GH_ParamAccess.item, 1);
            input.AddNumberParameter("Tolerance", "Tolerance", "Optional. If output data is error, try to set a value greater than the current value.", GH_ParamAccess.item, 0.001);
            input.AddPlaneParameter("Symmetry", "Symmetry", "Optional. Only available for Method = 0.", GH_ParamAccess.item);
            // Input indices 1 to 4 are optional, so only Shape is required; Symmetry has no
            // default and can arrive unset.
            input[1].Optional = true;
            input[2].Optional = true;
            input[3].Optional = true;
            input[4].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("Info", "Info", "Information", GH_ParamAccess.list);
            // Codes 1 to 3 match the error codes in the warning texts built by
            // GenerateWarningInfo.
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
        /// Returns the solver id with code 0, or null with code 1 or 3; for a closed box IsSolid is
        /// true, so it returns code 1 before the native solver is called.
        /// </summary>
        private string HandleBrep(Brep brep, Plane symmetry, out int code)
        {
            code = 0;
            if (brep.IsSolid)
            {
                code = 1;
                return null;
            }
            int errCode = 0;
            string uuid = Utility.HandleBrep(brep, symmetry, _mode, _fineness, _tolerance, ref errCode);
            // A nonzero error code and an empty id both count as failure, so a caller sees null
            // rather than "".
            if (errCode >= 1 || uuid == "")
            {
                code = 3;
                return null;
            }
            return uuid;
        }

        /// <summary>
        /// Same contract as HandleBrep, but it tests IsClosed and sends no fineness value to the
        /// solver.
        /// </summary>
        private string HandleMesh(Mesh inputMesh, Plane symmetry, out int code)
        {
            int errCode = 0;
            code = 0;
            if (inputMesh.IsClosed)
            {
                code = 1;
                return null;
            }
            string uuid = Utility.HandleMesh(inputMesh, symmetry, _mode, _tolerance, ref errCode);
            if (errCode >= 1 || uuid == "")
            {
                code = 3;
                return null;
            }
            return uuid;
        }

        protected override void BeforeSolveInstance()
        {
            base.BeforeSolveInstance();
            // Record document
            ShapeMapInfo.AddDocumentToHandledDocList(Instances.ActiveDocument);
            // A new list each run drops the previous run's info; it must exist before
            // GetAndSetCurrentVersion adds to it.
            ComponentInfo = new List<GH_String>();
            _existClosedGeo = false;
            _existInvalidGeo = false;
            _existSolveError = false;
            _needOutputWarn = false;
            GetAndSetCurrentVersion();
        }

        protected override void AfterSolveInstance()
        {
            base.AfterSolveInstance();
            // Must come before the _needOutputWarn check, because this call is what sets the flag.
            GenerateWarningInfo();
            GH_Structure<GH_String> normalInfo = new GH_Structure<GH_String>();
            // Path {0} holds the version and info lines, and path {1} is added only when there are
            // warnings.
            normalInfo.AppendRange(ComponentInfo, new GH_Path(0));
            if (_needOutputWarn == true)
            {
                normalInfo.AppendRange(WarningInfo, new GH_Path(1));
            }
            // Clearing first replaces whatever output 0 got during the run with the assembled
            // tree.
            this.Params.Output[0].ClearData();
            this.Params.Output[0].AddVolatileDataTree(normalInfo);
        }

        private void GetAndSetCurrentVersion()
        {
            string shapeMapVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            Regex regex = new Regex(@"\d+\.\d+\.\d+");
            Match match = regex.Match(shapeMapVersion);
            if (match.Success)
            {
                shapeMapVersion = match.Value;
            }
            ComponentInfo.Add(new GH_String("Version: " + shapeMapVersion));
        }

        private void GenerateWarningInfo()
        {
            // Rebuilt on every call; each raised flag adds the same text as a canvas warning and
            // as an Info line.
            WarningInfo = new List<GH_String>();
            if (_existClosedGeo == true)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Closed geometry cannot be processed. Please check. Error code 1.");
                WarningInfo.Add(new GH_String("Closed geometry cannot be processed. Please check. Error code 1."));
                _needOutputWarn = true;
            }
            if (_existInvalidGeo == true)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "There are one or more invalid geometries in the input that cannot be repaired. Please check, error code 2.");
                WarningInfo.Add(new GH_String("There are one or more invalid geometries in the input that cannot be repaired. Please check, error code 2."));
                _needOutputWarn = true;
            }
            if (_existSolveError == true)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "There are one or more geometries that cannot be correctly parsed. Please try to increase the value in Tolerance. Error code 3.");
                WarningInfo.Add(new GH_String("There are one or more geometries that cannot be correctly parsed. Please try to increase the value in Tolerance. Error code 3."));
                _needOutputWarn = true;
            }
        }
    }
}
