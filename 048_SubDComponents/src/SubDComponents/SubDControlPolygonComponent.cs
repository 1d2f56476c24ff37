/*
 * A Grasshopper component that outputs the control net of a SubD as a mesh, without any
 * subdivision. It reads one SubD, hands it to Mesh.CreateFromSubDControlNet and writes the result
 * directly. This is the same conversion MeshFromSubDComponent uses for density 0.
 */
using System;

using Rhino;
using Rhino.Geometry;

using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;

namespace SubDComponents
{
  public class SubDControlPolygonComponent : GH_Component
  {
        #region constructor

        public SubDControlPolygonComponent()
          : base(
            "SubD Control Polygon", 
            "SubDPoly",
            "Extract the control polygon from a SubD.",
            "Surface",
            "SubD"
            )
        {
        }

        ///<inheritdoc/>
        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.tertiary | GH_Exposure.obscure; }
        }

        ///<inheritdoc/>
        public override Guid ComponentGuid
        {
          get { return new Guid("{C1A57C2A-11C5-4F77-851E-0A7DFFEF848E}"); }
        }

        ///<inheritdoc/>
        protected override System.Drawing.Bitmap Icon
        {
          get { return XformComponents.Properties.Resources.SubDControlPolygon_24x24; }
        }

        ///<inheritdoc/>
        protected override void RegisterInputParams (GH_InputParamManager pManager)
        {
            pManager.AddSubDParameter("SubD", "S", "SubD", GH_ParamAccess.item);
        }

        ///<inheritdoc/>
        protected override void RegisterOutputParams (GH_OutputParamManager pManager)
        {
            pManager.AddMeshParameter("Mesh", "M", "Control mesh", GH_ParamAccess.item );
        }

        #endregion

        #region solution

        ///<inheritdoc/>
        protected override void SolveInstance(IGH_DataAccess access)
        {
            SubD subd = null;
            // A missing input ends the solution with no output and no message.
            if (!access.GetData(0, ref subd))
                return;

            // The returned mesh goes straight to the output. No density or options take part in
            // this conversion.
            Mesh control = Mesh.CreateFromSubDControlNet(subd);

            access.SetData(0, control);
        }

        #endregion
    }
}
