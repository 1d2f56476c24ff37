/*
 * Splits a similarity transform into translation, uniform dilation and rotation using
 * RhinoCommon's DecomposeSimilarity at tolerance 0.0001. Every type except NotSimilarity is
 * accepted, so orientation-reversing similarities are decomposed too. The scalar dilation becomes
 * a uniform scale about the world origin and the translation vector becomes a move, giving three
 * transform outputs. On failure an error is added and no output is set.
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
    /// Decompose Similarity component.
    /// </summary>
    [IoId("00000000-b207-41eb-95d2-1d8fa9024ff8")]
    [Author("SamT")]
    public sealed class DecomposeSimilarity : Component
    {
        public DecomposeSimilarity()
          : base(new Nomen(
              "Decompose Similarity",
              "Decompose a similarity transformation into a translation, a dilation and a rotational aspect.",
              Group.Transform,
              SubGroup.Analysis,
              10,
              Rank.Hidden))
        { }

        public DecomposeSimilarity(IReader reader) : base(reader) { }

        protected override void AddInputs(InputAdder inputs) =>
            inputs.AddTransform("Similarity", "Sm", "Similarity transformation to decompose.");

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddTransform("Translation", "Tr", "Translational aspect of the given transformation.");
            outputs.AddTransform("Dilation", "Di", "Dilational aspect of the given transformation.");
            outputs.AddTransform("Rotation", "Rt", "Rotational aspect of the given transformation.");
        }

        protected override void Process(IDataAccess access)
        {
            // Input.
            _ = access.GetTransform(0, out var sm);

            // Calculation.
            if (sm.DecomposeSimilarity(out var translation, out var dilation, out var rotation, 0.0001) != TransformSimilarityType.NotSimilarity)
            {
                // Output.
                access.SetItem(0, Transform.Translation(translation));
                // The dilation arrives as a single number, so this output is always a uniform
                // scale centred on the world origin; for instance a factor of 3 becomes
                // Scale(Origin, 3).
                access.SetItem(1, Transform.Scale(Point3d.Origin, dilation));
                access.SetItem(2, rotation);
            }
            else
                access.AddError(
                    "Non-similarity input.",
                    $"The '{access.NameIn(0)}' input was not a similarity transformation.");
        }
    }
}
