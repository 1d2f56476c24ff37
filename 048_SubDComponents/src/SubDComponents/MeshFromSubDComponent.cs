/*
 * A Grasshopper component that turns a SubD into a mesh. Density 0 returns the control net as a
 * mesh. Any other density is clamped to the 1 to 5 range and passed to Mesh.CreateFromSubD.
 * Densities outside the range add a warning but still produce a mesh rather than failing the
 * solution.
 */
using System;

using Rhino;
using Rhino.Geometry;

using Grasshopper;
using Grasshopper.Kernel;

namespace SubDComponents
{
    public class MeshFromSubDComponent : GH_Component
    {
        #region constructor

        public MeshFromSubDComponent()
          : base("Mesh from SubD", 
                 "MeshSubD",
                 "Get the approximation mesh of a SubD.",
                 "Surface", 
                 "SubD"
                 )
        {
        }

        /// <summary>
        /// DefaultDensity is used when the input is left unconnected. MinDensity and MaxDensity
        /// bound the value that reaches Mesh.CreateFromSubD.
        /// </summary>
        private const int DefaultDensity = 4;
        private const int MinDensity = 1;
        private const int MaxDensity = 5;

        ///<inheritdoc/>
        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.primary;  }
        }

        ///<inheritdoc/>
        public override Guid ComponentGuid
        {
            get {  return new Guid("{C0B3C6E9-D05D-4C51-A0DF-1CE2678C7A33}"); }
        }

        ///<inheritdoc/>
        protected override System.Drawing.Bitmap Icon
        {
            get {  return XformComponents.Properties.Resources.MeshFromSubD_24x24; }
        }

        ///<inheritdoc/>
        protected override void RegisterInputParams (GH_InputParamManager pManager)
        {
            pManager.AddSubDParameter("SubD", "S", "SubD", GH_ParamAccess.item);
            // AddIntegerParameter returns the index of the new input. That index is used on the
            // next line to fetch the parameter object, so named values can be attached to it.
            var double_param = pManager.AddIntegerParameter("Density", "D", "Subdivision density [0-5]", GH_ParamAccess.item, DefaultDensity);
            var intParam = pManager[double_param]
              as Grasshopper.Kernel.Parameters.Param_Integer;
            // These names give the input a value list from 0 to 5. Choosing 0 takes the
            // control-net branch in SolveInstance, and 1 to 5 go to the limit mesh.
            intParam.AddNamedValue("Control Polygon", 0);
            intParam.AddNamedValue("Extra Coarse", 1);
            intParam.AddNamedValue("Coarse", 2);
            intParam.AddNamedValue("Medium", 3);
            intParam.AddNamedValue("Fine", 4);
            intParam.AddNamedValue("Extra Fine", 5);
        }

        ///<inheritdoc/>
        protected override void RegisterOutputParams (GH_OutputParamManager pManager)
        {
            pManager.AddMeshParameter("Mesh", "M", "Mesh approximation", GH_ParamAccess.item);
        }

        #endregion

        #region solution

        ///<inheritdoc/>
        protected override void SolveInstance(IGH_DataAccess access)
        {
            SubD subd = null;
            int density = 0;

            // If either input is missing, the solution ends with no output and no message.
            if (false == access.GetData(0, ref subd)) return;
            if (false == access.GetData(1, ref density)) return;
            
            // Check mesh density parameter.
            if (density < 0)
            {
                density = 0;
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Limit mesh density must be bigger than or equal to zero.");
            }

            // Density 0 bypasses the limit mesh and returns early, so the clamps below never see
            // it.
            if (density == 0)
            {
                access.SetData(0, Mesh.CreateFromSubDControlNet(subd));
                return;
            }

            if (density < MinDensity)
            {
                density = MinDensity;
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, string.Format("Limit mesh density must be bigger than or equal {0}.", MinDensity));
            }

            // Values above the cap are lowered and meshing continues. For example, 8 becomes 5
            // with a warning.
            if (density > MaxDensity)
            {
                density = MaxDensity;
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, string.Format("Limit mesh density is capped at a density of {0}.", MaxDensity));
            }

            access.SetData(0, Mesh.CreateFromSubD(subd, density));
        }

        #endregion
    }
}
