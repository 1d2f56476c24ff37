/*
 * Builds a transform that carries a shape from a source anchor and direction to a target anchor
 * and direction. It scales about the source by the ratio of the direction lengths, rotates the
 * source direction onto the target one, then translates the source point onto the target point.
 * The direction inputs are fields, each sampled at its own anchor. An invalid point or a
 * zero-length direction produces an error, passes the shape through unchanged and outputs an
 * identity transform.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types;
using Grasshopper2.Types.Assistant;
using Grasshopper2.Types.Fields;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;

namespace TransformComponents.Rigid
{
    [IoId("00000000-89f3-421f-a9f0-b626d1ea090b")]
    [Author("ObleDor")]
    public sealed class OrientDirection : Component
    {
        #region Constructors

        public OrientDirection()
          : base(new Nomen("Orient Direction", "Create an orientation transformation from one direction to another in 3D space.", "Transform", "Rigid", 1, Rank.Obscure))
        {
        }

        public OrientDirection(IReader reader)
          : base(reader)
        {
        }

        #endregion

        #region Component

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddGeneric("Shape", "Sh", "Optional shape to orient.", Access.Item, Requirement.MayBeMissing);
            // Both anchors default to the origin, so with default inputs the translation is zero
            // and only the rotation from X to Y takes effect.
            inputs.AddPoint("Source Anchor", "P0", "Motion start point.", Access.Item, Requirement.MustExist).Set(
                Point3d.Origin
            );
            inputs.AddField("Source Direction", "D0", "Motion start direction and magnitude.", Access.Item, Requirement.MustExist).Set(
                Vector3d.XAxis
            );
            inputs.AddPoint("Target Anchor", "P1", "Motion end point.", Access.Item, Requirement.MustExist).Set(
                Point3d.Origin
            );
            inputs.AddField("Target Direction", "D1", "Motion end direction and magnitude.", Access.Item, Requirement.MustExist).Set(
                Vector3d.YAxis
            );
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddGeneric("Oriented Shape", "Sh", "Shape with applied orientation transformation.", Access.Item);
            outputs.AddTransform("Transformation", "Tr", "Orientation transformation.", Access.Item);
        }

        #endregion

        protected override void Process(IDataAccess access)
        {
            // Grab shape input.
            bool hasShape = access.GetIPear(0, out IPear shape);

            // Access inputs.
            access.GetItem(1, out Point3d source);
            // Read as fields rather than plain vectors, so the actual direction depends on where
            // each one is sampled below.
            access.GetItem(2, out Field sVec);
            access.GetItem(3, out Point3d target);
            access.GetItem(4, out Field tVec);

            // Verify points
            if (!source.IsValid)
            {
                access.AddError("Invalid Source", "The source point must be a valid point.");
                // On failure the incoming shape and an identity transform are still written, so
                // downstream receives untransformed data alongside the error.
                access.SetPear(0, shape);
                access.SetItem(1, Transform.Identity);
                return;
            }
            if (!target.IsValid)
            {
                access.AddError("Invalid Target", "The target point must be a valid point.");
                access.SetPear(0, shape);
                access.SetItem(1, Transform.Identity);
                return;
            }

            // Vectors at points
            var sv = sVec.VectorAt(source);
            // The target field is sampled at the target point, not at the source point, so a
            // varying field can give different directions at the two anchors.
            var tv = tVec.VectorAt(target);

            // Verify vectors.
            if (sv.IsTiny(1e-16) || !sv.IsValid)
            {
                // A direction shorter than 1e-16 or not valid is rejected. The scale factor
                // divides by the source length, and the rotation needs a defined direction.
                access.AddError("Invalid Source", "The source direction must be a valid, non-zero-length vector.");
                access.SetPear(0, shape);
                access.SetItem(1, Transform.Identity);
                return;
            }
            if (tv.IsTiny(1e-16) || !tv.IsValid)
            {
                access.AddError("Invalid Target", "The target direction must be a valid, non-zero-length vector.");
                access.SetPear(0, shape);
                access.SetItem(1, Transform.Identity);
                return;
            }

            // Scale factor.
            double factor = tv.Length / sv.Length;

            // Actually calculate something.
            Transform translate = Transform.Translation(target - source);
            // The factor is target length over source length. A source of length 2 and a target of
            // length 6 give 3, and scaling about the source anchor keeps that point fixed.
            Transform scale = Transform.Scale(source, factor);
            Transform rotate = Transform.Rotation(sv, tv, source);
            // Matrices apply right to left, so a point is scaled first, then rotated about the
            // source, then translated. Both of the first steps leave the source anchor in place,
            // so the final step moves it exactly onto the target.
            Transform transform = translate * rotate * scale;

            // Set output.
            access.SetItem(1, transform);

            // Transform input.
            if (hasShape)
            {
                // The shape is transformed with the same matrix that was written to the transform
                // output.
                IPear material = access.TryTransform(shape, transform);
                access.SetPear(0, material);
            }
        }
    }
}
