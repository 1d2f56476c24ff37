/*
 * A Grasshopper component that builds a SubD from a control mesh. Integer inputs choose crease and
 * corner handling, and a boolean chooses whether mesh vertices are interpolated. Two switches map
 * the integers to SubDCreationOptions enum values, and unrecognised values fall back to None with
 * a warning. The mesh and the filled options go to SubD.CreateFromMesh, whose result is written to
 * the only output.
 */
using System;
using System.Windows.Forms;

using Rhino;
using Rhino.Geometry;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;

namespace SubDComponents
{
  public class SubDFromMeshComponent : GH_Component
  {
        public SubDFromMeshComponent()
          : base(
            "SubD from Mesh",
            "SubDMesh",
            "Create a SubD from a control mesh",
            "Surface",
            "SubD"
            )
        {
        }

        ///<inheritdoc/>
        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.primary; }
        }

        ///<inheritdoc/>
        public override Guid ComponentGuid
        {
          get { return new Guid("{855A2C73-31C0-41D2-B061-57D54229D11B}"); }
        }

        ///<inheritdoc/>
        protected override System.Drawing.Bitmap Icon
        {
          get { return XformComponents.Properties.Resources.SubDFromMesh_24x24; }
        }

        ///<inheritdoc/>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddMeshParameter("Mesh", "M", "Control Mesh", GH_ParamAccess.item);
            // The crease and corner inputs default to 1, which the switches in SolveInstance map
            // to None.
            pManager.AddIntegerParameter("Creases", "Cr", "Subdivision crease option", GH_ParamAccess.item, 1);
            pManager.AddIntegerParameter("Corners", "Co", "Subdivision corner option", GH_ParamAccess.item, 1);
            pManager.AddBooleanParameter("Interpolate", "I", "Interpolate mesh vertices", GH_ParamAccess.item, false);

            // Indices 1 and 2 are the crease and corner integers just added. Their named values
            // give them value lists whose numbers match the switch cases.
            Param_Integer creases = pManager[1] as Param_Integer;
            Param_Integer corners = pManager[2] as Param_Integer;

            creases.AddNamedValue("None", 1);
            creases.AddNamedValue("At Mesh Edges", 2);

            corners.AddNamedValue("None", 1);
            corners.AddNamedValue("At Mesh Corners", 2);
        }

        ///<inheritdoc/>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddSubDParameter("SubD", "S", "SubD", GH_ParamAccess.item);
        }

        ///<inheritdoc/>
        protected override void SolveInstance(IGH_DataAccess access)
        {
            Mesh mesh = null;
            int creases = 0, corners = 0;
            bool interpolate = false;
            // The nested ifs run the body only when all four inputs are read. If any input is
            // missing, nothing is output.
            if (true == access.GetData(0, ref mesh))
            if (true == access.GetData(1, ref creases))
            if (true == access.GetData(2, ref corners))
            if (true == access.GetData(3, ref interpolate))
            {
                SubDCreationOptions options = new SubDCreationOptions();

                // Case 2 maps to InteriorCreaseOption.AtMeshDoubleEdge. Any value other than 1 or
                // 2, for example 0, warns and uses None.
                switch (creases)
                {
                    case 1: // None
                        options.InteriorCreaseTest = SubDCreationOptions.InteriorCreaseOption.None;
                        break;
                    case 2: // Creases
                        options.InteriorCreaseTest = SubDCreationOptions.InteriorCreaseOption.AtMeshDoubleEdge;
                        break;
                    default:
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Invalid crease option, revering to 'none'.");
                        options.InteriorCreaseTest = SubDCreationOptions.InteriorCreaseOption.None;
                        break;
                }

                // Corners follow the same pattern: 2 selects ConvexCornerOption.AtMeshCorner, and
                // 1 or any other value gives None.
                switch(corners)
                {
                    case 1: // None
                        options.ConvexCornerTest = SubDCreationOptions.ConvexCornerOption.None;
                        break;
                    case 2: // AtVertex
                        options.ConvexCornerTest = SubDCreationOptions.ConvexCornerOption.AtMeshCorner;
                        break;
                    default:
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Invalid corner option, revering to 'none'.");
                        options.ConvexCornerTest = SubDCreationOptions.ConvexCornerOption.None;
                        break;
                }

                // When false, the SubD is not forced through the mesh vertices.
                options.InterpolateMeshVertices = interpolate;

                SubD subd = SubD.CreateFromMesh(mesh, options);
                access.SetData(0, subd);
            }
        }
    }
}
