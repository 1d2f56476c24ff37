using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using System;

namespace ShapeMap.Components
{
    public partial class ShapeSolverComponent_OBSOLETE2
    {
        /// <summary>
        /// Solves one shape (Method 0 or 1, with an optional symmetry plane for Method 0) into
        /// SolveData; Code 1 to 3 mark a closed, invalid or unsolved shape.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            IGH_GeometricGoo shape = null;
            int method = 0;
            double fineness = 1.0;
            double tolerance = 0.001;
            Plane symmetry = Plane.Unset;
            if (!DA.GetData(0, ref shape))
                return;
            DA.GetData(1, ref method);
            DA.GetData(2, ref fineness);
            DA.GetData(3, ref tolerance);
            DA.GetData(4, ref symmetry);
            // Symmetry only applies to Method 0.
            if (method != 0)
                symmetry = Plane.Unset;

            if (method != 0 && method != 1)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The value of Method can only be 0 or 1.");
                return;
            }

            _mode = method;
            _fineness = fineness;
            _tolerance = tolerance;

            int code;
            string solveId = null;
            if (ShapeSolverComponent.ToSolvable(shape, out Brep brep, out Mesh mesh))
                solveId = brep is null ? HandleMesh(mesh, symmetry, out code) : HandleBrep(brep, symmetry, out code);
            else
                code = 2;
            // A solver that returns no id at all failed as well.
            if (code == 0 && string.IsNullOrEmpty(solveId))
                code = 3;

            switch (code)
            {
                case 0:
                    UuidList.Add(new Guid(solveId));
                    DA.SetData(2, new SolveData(solveId));
                    break;
                case 1: _existClosedGeo = true; break;
                case 2: _existInvalidGeo = true; break;
                default: _existSolveError = true; break;
            }
            DA.SetData(1, code);
        }
    }
}
