using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using System;

namespace ShapeMap.Components
{
    public partial class ShapeSolverComponent
    {
        /// <summary>
        /// Solves one shape and maps it from Shape Line to Target Line. Status 1 to 4 mark a closed,
        /// invalid, unsolved or unmapped shape; only a solved and mapped shape gives Map Data and a
        /// Border.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // The structure check ran once in BeforeSolveInstance; the mismatch is reported on the
            // first iteration only.
            if (IsInvalidInput)
            {
                if (RunCount <= 1)
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Data tree mismatch between Shape, Shape Line and Target Line. Ensure they have the same number of branches and items per branch.");
                return;
            }

            IGH_GeometricGoo shape = null;
            Line shapeLine = Line.Unset;
            Line targetLine = Line.Unset;
            bool keepArea = false;
            Plane symmetry = Plane.Unset;
            int method = 0;
            double quality = 1.0;
            double tolerance = 0.001;
            if (!DA.GetData(0, ref shape) || !DA.GetData(1, ref shapeLine) || !DA.GetData(2, ref targetLine))
                return;
            DA.GetData(3, ref keepArea);
            DA.GetData(4, ref symmetry);
            DA.GetData(5, ref method);
            DA.GetData(6, ref quality);
            DA.GetData(7, ref tolerance);

            if (method < 0 || method > 2)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Method must be 0, 1 or 2.");
                return;
            }

            _mode = method;
            // Quality is the solver's fineness, capped at MaxQuality.
            _fineness = Math.Min(Math.Max(quality, 0.0), MaxQuality);
            _tolerance = tolerance;
            // Symmetry only applies to Method 0.
            if (method != 0)
                symmetry = Plane.Unset;

            int status;
            string solveId = null;
            if (ToSolvable(shape, out Brep brep, out Mesh mesh))
                solveId = brep is null ? HandleMesh(mesh, symmetry, out status) : HandleBrep(brep, symmetry, out status);
            else
                status = 2;
            // A solver that returns no id at all failed as well.
            if (status == 0 && string.IsNullOrEmpty(solveId))
                status = 3;

            Curve[] border = null;
            if (status == 0)
            {
                UuidList.Add(new Guid(solveId));
                string mapId = Utility.GetShapeMapBorder2Lines(solveId, shapeLine, targetLine, keepArea, out border);
                if (mapId == null || border == null || border.Length == 0)
                    status = 4;
                else
                    DA.SetDataList(2, new[] { new MapData(mapId) });
            }

            switch (status)
            {
                case 1: _existClosedGeo = true; break;
                case 2: _existInvalidGeo = true; break;
                case 3: _existSolveError = true; break;
                case 4: _existMapError = true; break;
                default: DA.SetDataList(3, border); break;
            }
            DA.SetData(1, status);
        }

        /// <summary>
        /// Surfaces, breps, extrusions and SubDs are solved as breps, meshes as meshes. False for
        /// anything else or invalid geometry.
        /// </summary>
        internal static bool ToSolvable(IGH_GeometricGoo shape, out Brep brep, out Mesh mesh)
        {
            brep = null;
            mesh = null;
            switch (shape)
            {
                case GH_Mesh m: mesh = m.Value; break;
                case GH_Brep b: brep = b.Value; break;
                case GH_Surface s: brep = s.Value; break;
                case GH_Extrusion e: brep = e.Value?.ToBrep(); break;
                case GH_SubD d: brep = d.Value?.ToBrep(); break;
            }
            return brep != null ? brep.IsValid : mesh != null && mesh.IsValid;
        }
    }
}
