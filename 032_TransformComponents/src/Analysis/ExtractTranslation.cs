/*
 * Outputs the translation column of a transform matrix as a vector. It then clears that column in
 * its local copy and warns when the rest of the matrix is not identity, because any linear or
 * projective part also moves points beyond this vector.
 */
namespace TransformComponents.Analysis
{
    using Grasshopper2;
    using Grasshopper2.Components;
    using Grasshopper2.UI;
    using GrasshopperIO;
    using Grasshopper2.Parameters;
    using Rhino.Geometry;

    /// <summary>
    /// Extract Translation component.
    /// </summary>
    [IoId("00000000-0225-4c1e-bc6a-06abf0286b5e")]
    [Author("SamT")]
    public sealed class ExtractTranslation : Component
    {
        public ExtractTranslation()
          : base(new Nomen(
              "Extract Translation",
              "Extract the translational aspect of a transformation.",
              Group.Transform,
              SubGroup.Analysis,
              9,
              Rank.Obscure))
        { }

        public ExtractTranslation(IReader reader) : base(reader) { }

        protected override void AddInputs(InputAdder inputs) => inputs.AddTransform("Translation", "Tr", "Transformation to operate on.");

        protected override void AddOutputs(OutputAdder outputs) => outputs.AddVector("Translation", "Tr", "Translation embedded in the given transformation.");

        protected override void Process(IDataAccess access)
        {
            // Input.
            _ = access.GetTransform(0, out var transform);

            // Analysis.
            var translation = new Vector3d(transform.M03, transform.M13, transform.M23);

            // Output.
            access.SetItem(0, translation);

            // Strip out translation.
            transform.M03 = 0;
            transform.M13 = 0;
            transform.M23 = 0;

            // These edits change only the local struct copy, after the output is set. For example,
            // a scale of 2 about (1,0,0) has M03 = 1 - 2·1 = -1, so the output is (-1,0,0). The
            // diagonal of 2 that remains makes the stripped matrix non-identity and raises the
            // warning.
            if (!transform.IsIdentity)
                access.AddWarning(
                    "Complex input transformation.",
                    $"The '{access.NameIn(0)}' input contains aspects other than translation which will nevertheless manifest as an additional translation when transforming points.");
        }
    }
}
