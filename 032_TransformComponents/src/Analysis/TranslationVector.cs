/*
 * Reads a transform and outputs the three numbers in its last column, M03, M13 and M23, as X, Y
 * and Z motion. These are the translation entries of a 4×4 affine matrix. A pure translation by
 * (5, -2, 1) therefore yields 5, -2 and 1, while the rotation and scaling entries are not read.
 * Process copies the values directly, with no validation or warnings.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Extensions;
using GrasshopperIO;
using Grasshopper2.UI;
using Rhino.Geometry;
using Grasshopper2.Types.Numeric;
using Rhino;
using Rhino.Collections;
using Grasshopper2.Parameters;
using Grasshopper2.Data;

namespace TransformComponents.Analysis
{
    [Author("ObleDor")]
    [IoId("00000000-138d-4dcc-8e86-4228a945ff74")]
    public sealed class TranslationVector : Component
    {
        public TranslationVector() : base(new Nomen
        (
        "Translation Vector",
        "Extract the translation vector of a transformation matrix. Note that rotation and dilation will manifest as a kind of translation too, but are not included in these outputs.",
        "Transform",
        "Analysis",
        1, Rank.Vital
        ))
        {

        }

        public TranslationVector(IReader reader) : base(reader)
        {

        }

        protected override void AddInputs(InputAdder inputs)
        {
            Parameter<Transform> transformation_in = inputs.AddTransform("Transformation", "Tr", "Transformation to operate on.");
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddNumber("X Motion", "X", "Translation motion in the X direction.");
            outputs.AddNumber("Y Motion", "Y", "Translation motion in the Y direction.");
            outputs.AddNumber("Z Motion", "Z", "Translation motion in the Z direction.");
        }

        protected override void Process(IDataAccess access)
        {
            access.GetTransform(0, out Transform transformation);

            // The row index comes first and the column second. M03 is row 0, column 3: the amount
            // added to a point's x after the other three terms of that row are applied.
            access.SetItem(0, transformation.M03);
            access.SetItem(1, transformation.M13);
            access.SetItem(2, transformation.M23);
        }
    }
}
