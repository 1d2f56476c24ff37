/*
 * Splits an affine transform into a translation and a linear part using RhinoCommon's
 * DecomposeAffine. The translation comes back as a vector and is rebuilt as a translation
 * transform, so both outputs are transforms. When the decomposition reports failure, the component
 * adds an error and sets neither output.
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
    /// Decompose Affine component.
    /// </summary>
    [IoId("00000000-536e-4f35-9fe2-116c733e6aae")]
    [Author("SamT")]
    public sealed class DecomposeAffine : Component
    {
        public DecomposeAffine()
          : base(new Nomen(
              "Decompose Affine",
              "Decompose an affine transformation into a linear and a translational aspect.",
              Group.Transform,
              SubGroup.Analysis,
              10,
              Rank.Hidden))
        { }

        public DecomposeAffine(IReader reader) : base(reader) { }

        protected override void AddInputs(InputAdder inputs) =>
            inputs.AddTransform("Affine", "Af", "Affine transformation to decompose.");

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddTransform("Translation", "Tr", "Translational aspect of the given transformation.");
            outputs.AddTransform("Linear", "Ln", "Linear aspect of the given transformation.");
        }

        protected override void Process(IDataAccess access)
        {
            // Input.
            _ = access.GetTransform(0, out var aff);

            // Calculation.
            if (aff.DecomposeAffine(out var translation, out var linear))
            {
                // Output.
                access.SetItem(0, Transform.Translation(translation));
                // Linear is the matrix left once the translation is removed. For example, a scale
                // of 2 about (1,0,0) has translation (1-2)·(1,0,0), so the outputs are a move by
                // (-1,0,0) and a scale of 2 about the world origin.
                access.SetItem(1, linear);
            }
            else
                access.AddError(
                    "Non-affine input.",
                    $"The '{access.NameIn(0)}' input was not an affine transformation.");
        }
    }
}
