/*
 * A Grasshopper component that lists every edge of a SubD as four parallel lists: control-net
 * line, NURBS curve, tag text and edge identifier. All lists are filled at the same index during
 * one pass over the edges, so item i of every output describes the same edge. A serialized flag
 * picks the tag text: either the raw tag enum name, or a combined crease/smooth and
 * naked/interior/non-manifold string. Read sets the flag to true when a saved file lacks the key.
 */
using System;

using Rhino;
using Rhino.Geometry;

using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;

namespace SubDComponents
{
    public class SubDEdges : GH_Component
    {
        #region ctors

        public SubDEdges()
          : base("SubD Edges", 
                 "SubDEdges",
                 "Extract all edge data from a SubD.",
                 "Surface",
                 "SubD"
                 )
        {
        }

        /// <summary>
        /// When true, the tag output holds edge.Tag.ToString(). When false, it holds the combined
        /// tag and face-count text. Only Read assigns this field, so components that never run Read
        /// keep the default false.
        /// </summary>
        private bool _oldStyleTagFormatting;

        #endregion

        #region methods

        ///<inheritdoc/>
        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.tertiary | GH_Exposure.obscure; }
        }

        ///<inheritdoc/>
        public override Guid ComponentGuid
        {
            get {  return new Guid("{2183C4C6-B5B3-45D2-9261-2096C9357F92}"); }
        }

        ///<inheritdoc/>
        protected override System.Drawing.Bitmap Icon
        {
            get {  return XformComponents.Properties.Resources.SubDEdges_24x24; }
        }

        ///<inheritdoc/>
        protected override void RegisterInputParams (GH_InputParamManager pManager)
        {
            pManager.AddSubDParameter("SubD", "S", "SubD", GH_ParamAccess.item);
        }

        ///<inheritdoc/>
        protected override void RegisterOutputParams (GH_OutputParamManager pManager)
        {
            pManager.AddLineParameter ("Lines", "L", "Edge lines", GH_ParamAccess.list );
            pManager.AddCurveParameter("Edges", "E", "Edge curves", GH_ParamAccess.list );
            pManager.AddTextParameter ("Tags", "T", "Edge tags", GH_ParamAccess.list );
            pManager.AddTextParameter ("Ids", "Ei", "Edge identifiers", GH_ParamAccess.list);
        }

        /// <summary>
        /// The actual function of this component. Here we pull stuff
        /// out of the DA, do some work on it, and push it back in.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess access)
        {
            GH_SubD goo = null;
            // The Grasshopper wrapper is read rather than the SubD itself, and its Value is
            // checked for null on the next line.
            if (!access.GetData(0, ref goo)) return;
            if (goo.Value == null) return;

            // The arrays are sized from the edge count up front and indexed by the loop counter i,
            // so all four output lists have the same length.
            int count = goo.Value.Edges.Count;

            GH_String[] ids = new GH_String[count];
            GH_String[] tags = new GH_String[count];
            GH_Line[] lines = new GH_Line[count];
            GH_Curve[] edges = new GH_Curve[count];

            goo.Value.UpdateSurfaceMeshCache(true);

            int i = 0;
            foreach (var edge in goo.Value.Edges)
            {
                // Any tag other than Crease is reported as smooth.
                string tag = (edge.Tag == SubDEdgeTag.Crease) ? "crease" : "smooth";
                // Face count decides the second part: 2 gives interior, more than 2 gives
                // non-manifold, and 0 or 1 stays naked. For example, a smooth edge with one face
                // reads "smooth, naked".
                string faces = "naked";
                if (edge.FaceCount == 2) faces = "interior";
                else if (edge.FaceCount > 2) faces = "non-manifold";

                lines[i] = new GH_Line(edge.ControlNetLine);
                edges[i] = new GH_Curve(edge.ToNurbsCurve(true));
                // Identifiers are output as text, not as integers.
                ids[i] = new GH_String(edge.Id.ToString());

                if (_oldStyleTagFormatting)
                {
                    tags[i] = new GH_String(edge.Tag.ToString());
                }
                else
                {
                    tags[i] = new GH_String(tag + ", " + faces);
                }

                i += 1;
            }

            access.SetDataList(0, lines);
            access.SetDataList(1, edges);
            access.SetDataList(2, tags);
            access.SetDataList(3, ids);
        }

        #endregion

        #region io

        public override bool Write (GH_IO.Serialization.GH_IWriter writer)
        {
            // Read looks up the same key, so the flag value survives saving and reloading.
            writer.SetBoolean("NewFormatting", _oldStyleTagFormatting);
            return base.Write(writer);
        }

        public override bool Read (GH_IO.Serialization.GH_IReader reader)
        {
            // This fallback applies to files saved without the key, which then show the raw enum
            // tag text. The flag is replaced by the stored value on the next lines when the key
            // exists.
            _oldStyleTagFormatting = true; // legacy default (if item is missing)

            if (reader.ItemExists("NewFormatting"))
            {
                _oldStyleTagFormatting = reader.GetBoolean("NewFormatting");
            }

            return base.Read(reader);
        }

        #endregion
    }
}
