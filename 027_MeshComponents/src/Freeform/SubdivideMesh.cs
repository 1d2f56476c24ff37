using Grasshopper2;
using Grasshopper2.UI;
using Grasshopper2.Components;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Parameters;
using Grasshopper2.Types.Numeric;
using Rhino.Geometry;

namespace MeshComponents.Freeform 
{ 
    /// <summary>Grasshopper2 component for computing a subdivision of a mesh.</summary>
    [GrasshopperIO.IoId("00000000-7821-40a8-a163-aedf27163144")]
    [Author("ObleDor")]
    public sealed class SubdivideMesh : Component
    {
        #region constructors

        /// <summary>Create a new instance of this component.</summary>
        public SubdivideMesh()
            : base(new Nomen("Subdivide Mesh", "Apply a subdivision scheme to an existing mesh.",
                             "Mesh", "Freeform", 2, Rank.Normal))
        { }

        /// <summary>Create an instance of this component from an IReader source.</summary>
        /// <param name="reader">
        /// Reader instance containing the storage which should be used to create the object.
        /// </param>
        public SubdivideMesh(GrasshopperIO.IReader reader) : base(reader) { }

        #endregion
        
        /// <inheritdoc/>
        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddMesh("Mesh", "Ms", "Mesh to subdivide.", Access.Item);
            inputs.AddInteger("Steps", "St", "Number of subdivision steps. Each additional step approximately quadruples the number of facets in a mesh.", new UiInteger(1, 1, 8));
            inputs.AddBoolean("Retain Creases", "Cr", "Retain the unwelded creases in the input mesh.",
                              ("Retain", "Retain unwelded creases during subdivision."),
                              ("Ignore", "Ignore unwelded creases during subdivision.")).Set(true);
            inputs.AddAngle("Retain Corners", "Co", "Specify the angle, above which convex corners of the input mesh boundary will be retained.").Set(Angle.FromDegrees(10.0));
        }

        /// <inheritdoc/>
        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddMesh("Mesh", "Ms", "Subdivided mesh.");
        }


        /// <inheritdoc/>
        protected override void Process(IDataAccess access)
        {
            access.GetItem(0, out Mesh mesh);
            access.GetItem(1, out int steps);
            access.GetItem(2, out bool retainCrease);
            access.GetItem(3, out Angle cornerAngle);

            // The domain allows 0..8, which shares the upper bound of the 1..8 UI hint, so wired
            // values cannot exceed the slider. Each step roughly quadruples the face count.
            access.RectifyDomain(ref steps, (0, 8), "subdivision steps");

            // Zero steps passes the input mesh through unchanged.
            if (steps == 0)
            {
                access.SetItem(0, mesh);
                return;
            }

            var smp = new SubDCreationOptions();
            smp.InteriorCreaseTest = retainCrease ? SubDCreationOptions.InteriorCreaseOption.AtMeshCrease : SubDCreationOptions.InteriorCreaseOption.None;
            // Any non-negative angle turns corner retention on. The angle then becomes the
            // threshold in radians.
            smp.ConvexCornerTest   = cornerAngle.Degrees >= 0.0 ? SubDCreationOptions.ConvexCornerOption.AtMeshCorner : SubDCreationOptions.ConvexCornerOption.None;
            // Only boundary vertices with at most two edges are considered for convex corners.
            smp.MaximumConvexCornerEdgeCount = 2;
            smp.MaximumConvexCornerAngleRadians = cornerAngle.Radians;
            
            var sub = SubD.CreateFromMesh(mesh, smp);
            if (!sub.Subdivide(steps))
            {
                access.AddError("Undividable mesh.", "Mesh could not be subdivided.");
                // On failure the unsubdivided input is still output alongside the error.
                access.SetItem(0, mesh);
                return;
            }
            
            // The subdivided control net is output, not a limit-surface mesh.
            mesh = Mesh.CreateFromSubDControlNet(sub);
            access.SetItem(0, mesh);
        }
    }    
}
