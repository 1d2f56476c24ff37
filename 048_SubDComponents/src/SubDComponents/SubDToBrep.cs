/*
 * A Grasshopper component that converts a SubD into a Brep of NURBS patches. Its inputs control
 * patch packing and how patches are treated around extraordinary vertices. The continuity integer
 * is converted to the SubDToBrepOptions enum and replaced by LocalG1 with a warning when it names
 * no defined member. Both settings go into one SubDToBrepOptions object passed to SubD.ToBrep. An
 * invalid SubD produces no output, and a null Brep produces an error.
 */
using System;

using Rhino;
using Rhino.Geometry;

using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Parameters;

namespace SubDComponents
{
    public class SubDToBrep : GH_Component
    {
        #region constructor

        public SubDToBrep()
          : base("SubD To Brep", 
                 "ToBrep",
                 "Convert a subdivision surface into an equivalent polysurface made from NURBS faces.",
                 "Surface",
                 "SubD"
                 )
        {
        }

        ///<inheritdoc/>
        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.primary | GH_Exposure.obscure; }
        }

        ///<inheritdoc/>
        public override Guid ComponentGuid
        {
            get {  return new Guid("{F7486A8B-A1ED-4460-AF15-1EDD89506EC7}"); }
        }

        ///<inheritdoc/>
        protected override System.Drawing.Bitmap Icon
        {
            get {  return XformComponents.Properties.Resources.SubDToNURBS_24x24; }
        }

        ///<inheritdoc/>
        protected override void RegisterInputParams (GH_InputParamManager pManager)
        {
            pManager.AddSubDParameter("SubD", "S", "SubD", GH_ParamAccess.item);
            // Packing defaults to true, so compatible adjacent patches are merged unless this
            // input is turned off.
            pManager.AddBooleanParameter("Packing", "P", "When true, adjacent compatible NURBS patches will be packed into one.", GH_ParamAccess.item, true);
            // Each help line prints the enum member with format D, which is its numeric value, so
            // the text shows the same numbers the input accepts.
            pManager.AddIntegerParameter("Continuity", "Gx", "Continuity handling at extraordinary vertices:\r\n" +
                string.Format("{0:D}) None - The NURBS patches are used as is.\r\n", SubDToBrepOptions.ExtraordinaryVertexProcessOption.None) +
                string.Format("{0:D}) G1 -  The NURBS patches are modified so they are G1 at the extraordinary vertex.\r\n", SubDToBrepOptions.ExtraordinaryVertexProcessOption.LocalG1) +
                string.Format("{0:D}) G2 -  The NURBS patches are modified so they are G2 at the extraordinary vertex.\r\n", SubDToBrepOptions.ExtraordinaryVertexProcessOption.LocalG2) +
                string.Format("{0:D}) G1x -  The NURBS patches are modified so they are G1 at the extraordinary vertex and tend to be closer to G1 along edges near the extraordinary vertex.\r\n", SubDToBrepOptions.ExtraordinaryVertexProcessOption.LocalG1x) +
                string.Format("{0:D}) G1xx -  The NURBS patches are modified so they are G1 at the extraordinary vertex and G1 along edges near the extraordinary vertex.\r\n", SubDToBrepOptions.ExtraordinaryVertexProcessOption.LocalG1xx), GH_ParamAccess.item, 1);

            // Index 2 is the continuity input. The named values use the enum's own numbers, so any
            // choice from the value list passes the IsDefined check in SolveInstance.
            var param = pManager[2] as Param_Integer;

            if (param != null)
            {
                param.AddNamedValue("None", (int)SubDToBrepOptions.ExtraordinaryVertexProcessOption.None);
                param.AddNamedValue("G1", (int)SubDToBrepOptions.ExtraordinaryVertexProcessOption.LocalG1);
                param.AddNamedValue("G2", (int)SubDToBrepOptions.ExtraordinaryVertexProcessOption.LocalG2);
                param.AddNamedValue("G1x", (int)SubDToBrepOptions.ExtraordinaryVertexProcessOption.LocalG1x);
                param.AddNamedValue("G1xx", (int)SubDToBrepOptions.ExtraordinaryVertexProcessOption.LocalG1xx);
            }
        }

        ///<inheritdoc/>
        protected override void RegisterOutputParams (GH_OutputParamManager pManager)
        {
            pManager.AddBrepParameter("Brep", "Br", "Polysurface made up from NURBS patches.", GH_ParamAccess.item );
        }

        #endregion

        #region solution

        ///<inheritdoc/>
        protected override void SolveInstance(IGH_DataAccess access)
        {
            SubD subD = null;
            bool packing = true;
            // This starting value is overwritten once GetData reads the input.
            int evp = (int)Rhino.Geometry.SubDToBrepOptions.ExtraordinaryVertexProcessOption.LocalG1;

            if (!access.GetData(0, ref subD)) return;
            if (!access.GetData(1, ref packing)) return;
            if (!access.GetData(2, ref evp)) return;

            // The integer is narrowed to byte and then cast to the enum. The cast alone does not
            // reject unknown numbers, so IsDefined checks membership next.
            Rhino.Geometry.SubDToBrepOptions.ExtraordinaryVertexProcessOption ev = (Rhino.Geometry.SubDToBrepOptions.ExtraordinaryVertexProcessOption)((byte)evp);
            // Any number that is not a declared member of the enum falls back to LocalG1 with a
            // warning.
            if (!Enum.IsDefined(typeof(SubDToBrepOptions.ExtraordinaryVertexProcessOption), ev))
            {
                ev = Rhino.Geometry.SubDToBrepOptions.ExtraordinaryVertexProcessOption.LocalG1;
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Invalid extraordinary vertex option, reverting to 'G1'.");
            }

            // An invalid SubD ends the solution with no output and no message.
            if (subD.IsValid)
            {
                // Both user settings reach ToBrep through this single options object.
                var options = new SubDToBrepOptions()
                {
                    PackFaces = packing,
                    ExtraordinaryVertexProcess = ev
                };

                Rhino.Geometry.Brep brep = subD.ToBrep(options);

                // A null result means the conversion failed, so the error is added and the output
                // stays empty.
                if (brep != null)
                {
                    access.SetData(0, brep);
                }
                else
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Failed to convert SubD to Brep.");
                }
            }
        }

        #endregion
    }
}
