/*
 * Reads one transform and reports six independent boolean categories for it. Five of the flags
 * come from RhinoCommon's Transform properties and classification enums. The Translation flag is
 * computed here by matching matrix entries against 0 and 1. Because the checks do not exclude each
 * other, one input can set several flags at once.
 */
namespace TransformComponents.Analysis
{
    using Grasshopper2;
    using Grasshopper2.Components;
    using Grasshopper2.Extensions;
    using Grasshopper2.UI;
    using GrasshopperIO;
    using Grasshopper2.Parameters;
    using Rhino.Geometry;

    /// <summary>
    /// Classify Transform component.
    /// </summary>
    [IoId("00000000-f9f0-4e11-b44d-4f4b84591d13")]
    [Author("SamT")]
    public sealed class ClassifyTransform : Component
    {
        public ClassifyTransform()
          : base(new Nomen(
              "Classify Transform",
              "Classify a transformation based on its mathematical category.",
              Group.Transform,
              SubGroup.Analysis,
              1,
              Rank.Obscure))
        { }

        public ClassifyTransform(IReader reader) : base(reader) { }

        protected override void AddInputs(InputAdder inputs) =>
            inputs.AddTransform("Transformation", "Tr", "Transformation to classify.");

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddBoolean("Identity", "Id", "True if the transformation equals the identity matrix and does not affect shapes at all.");
            outputs.AddBoolean("Translation", "Mo", "True if the transformation contains only translations.");
            outputs.AddBoolean("Rotation", "Ro", "True if the transformation contains only rotations.");
            outputs.AddBoolean("Rigid", "Rd", "True if the transformation is made up of a combination of translations and rotations.");
            outputs.AddBoolean("Similarity", "Sm", "True if the transformation is made up of a combination of translations, rotations, dilations and reflections.");
            outputs.AddBoolean("Affine", "Af", "True if the transformation is affine, meaning it lacks perspective or tapering aspects.");
        }

        protected override void Process(IDataAccess access)
        {
            // Z and O test closeness to 0 and to 1 with a fixed absolute tolerance of 1e-8, not
            // scaled by magnitude, so an entry of 1e-9 counts as zero.
            static bool Z(double value) => System.Math.Abs(value) < 0.00000001;
            static bool O(double value) => System.Math.Abs(1 - value) < 0.00000001;

            // Input.
            _ = access.GetItem(0, out Transform transform);
            // The input passes through ToTransform before any entry is read, and every output
            // below uses the converted value.
            transform = transform.ToTransform();

            // Classification.
            bool translation =
                O(transform.M00) && Z(transform.M01) && Z(transform.M02) &&
                Z(transform.M10) && O(transform.M11) && Z(transform.M12) &&
                Z(transform.M20) && Z(transform.M21) && O(transform.M22) &&
                Z(transform.M30) && Z(transform.M31) && Z(transform.M32);

            // Translation first requires the upper-left 3x3 block to be identity and the first
            // three bottom-row entries to be zero; M33 is not tested. A zero translation column
            // then clears the flag. So the identity matrix reports Identity true but Translation
            // false, while a move by (0,0,5) has M23 = 5 and stays true.
            if (Z(transform.M03) && Z(transform.M13) && Z(transform.M23))
                translation = false;

            // Output.
            access.SetItem(0, transform.IsIdentity);
            access.SetItem(1, translation);
            access.SetItem(2, transform.IsRotation);
            // Only TransformRigidType.Rigid counts, so a rigid motion that reverses orientation,
            // such as a mirror, reports false here.
            access.SetItem(3, transform.RigidType == TransformRigidType.Rigid);
            // Any similarity type other than NotSimilarity counts, so orientation-reversing
            // similarities are included alongside proper ones.
            access.SetItem(4, transform.SimilarityType != TransformSimilarityType.NotSimilarity);
            access.SetItem(5, transform.IsAffine);
        }
    }
}
