/*
 * Builds a rotation about an origin point that turns one direction onto another, and outputs it.
 * When a shape is supplied, it is rotated by the same transform. Both directions are fields
 * evaluated at that single origin, and each is checked for zero length before the rotation is
 * made.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types;
using Grasshopper2.Types.Fields;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;

namespace TransformComponents.Rigid
{
    [IoId("00000000-1e0e-49d9-a053-98e4cc8dcd92")]
    [Author("ObleDor")]
    public sealed class RotateDirection : Component
    {
        #region Constructors

        public RotateDirection()
          : base(new Nomen("Rotate Direction", "Create a rotation from one direction to another. If an input shape is provided, it will be rotated accordingly.",
              "Transform", "Rigid", 2, Rank.Obscure))
        {
        }

        public RotateDirection(IReader reader)
          : base(reader)
        {
        }

        #endregion

        #region Component

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddGeneric("Shape", "Sh", "Optional shape to rotate.", Access.Item, Requirement.MayBeMissing);
            inputs.AddPoint("Origin", "Pt", "Rotation origin point.", Access.Item).Set(
                Point3d.Origin
            );
            // The defaults, X to Z, give a 90 degree turn about the negative Y axis through the
            // origin.
            inputs.AddField("Initial Direction", "Di", "Initial direction at origin point.", Access.Item).Set(
                Vector3d.XAxis
            );
            inputs.AddField("Final Direction", "Df", "Final direction at origin point.", Access.Item).Set(
                Vector3d.ZAxis
            );
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddGeneric("Shape", "Sh", "Rotated shape.", Access.Item);
            outputs.AddTransform("Transformation", "Tr", "Rotation transformation.", Access.Item);
        }

        #endregion

        protected override void Process(IDataAccess access)
        {
            // Grab shape input.
            bool hasShape = access.GetIPear(0, out IPear shape);

            // Access inputs.
            access.GetItem(1, out Point3d origin);
            // Both direction fields are sampled at the same origin point, unlike Orient Direction,
            // which samples each field at its own anchor.
            access.GetItem(2, out Field iVec);
            access.GetItem(3, out Field fVec);

            // Vectors at point
            var iv = iVec.VectorAt(origin);
            var fv = fVec.VectorAt(origin);

            // Verify vectors.
            access.VerifyNonZeroVector(iv, "initial direction");
            // Each direction goes through the shared zero-length check, and the label passed names
            // the input being reported.
            access.VerifyNonZeroVector(fv, "final direction");

            // Actually calculate something.
            Transform rotate = Transform.Rotation(iv, fv, origin);

            // Set output.
            access.SetItem(1, rotate);

            // Transform input.
            if (hasShape)
            {
                // The rotation has already been written to the transform output, so only the shape
                // output depends on a shape being present.
                IPear material = access.TryTransform(shape, rotate);
                access.SetPear(0, material);
            }
        }
    }
}
